using System;
using System.IO;
using System.Resources;
using System.Security;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Install paths and product version flags, computed once in the static constructor.
    /// </summary>
    public static class HPSACommon
    {
        /// <summary>
        /// Indicates if we are on HPSA8
        /// </summary>
        private static bool m_IsHPSA8 = false;

        /// <summary>
        /// Indicates if we are on HPSA9/ Probably IXVEVO(c) Support Solution
        /// </summary>
        private static bool m_IsHPSA9OrHigher = false;

        /// <summary>
        /// Any exception while reading the registry is swallowed, which leaves both version flags
        /// false.
        /// </summary>
        static HPSACommon()
        {
            // Requires an entry assembly; without one this throws and the type fails to
            // initialise. The path is not normalised: "C:\App\bin" gives "C:\App\bin\..\".
            HPSACommon.ParentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\..\\";

            // Set64BitPath picks the Wow6432Node branch on 64-bit systems.
            string regPath = "Software\\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\";
            try
            {
                string defaultVersionNumber = "";
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, false);
                Microsoft.Win32.RegistryKey subRegKey = regKey;
                // The first key is used only when it exists and ParentPath contains the same
                // vendor folder name. Otherwise the second key is tried.
                if (null == regKey || !HPSACommon.ParentPath.Contains("Velvito-Calmelix"))
                {
                    regPath = "Software\\" + Set64BitPath() + "IXVEVO\\HPActiveSupport\\";
                    subRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, false);
                    // If only the first key exists, it is used with a default of 8.7.0.0.
                    if (null == subRegKey && null != regKey)
                    {
                        defaultVersionNumber = "8.7.0.0";
                        subRegKey = regKey;
                    }
                    else
                    {
                        defaultVersionNumber = "9.2.0.0";
                    }
                }
                else
                {
                    defaultVersionNumber = "8.7.0.0";
                }

                // IsMyHP equal to "1", compared case-insensitively, means 9 or higher whatever
                // Version holds.
                if (null != subRegKey && string.Compare(subRegKey.GetValue("IsMyHP", "0").ToString(), "1", true) == 0)
                {
                    m_IsHPSA9OrHigher = true;
                    m_IsHPSA8 = false;
                }
                else
                {
                    // The cast throws if Version is not stored as a string, and the catch then
                    // leaves both flags false.
                    string strVersionNumber = subRegKey != null ? (string)subRegKey.GetValue("Version", defaultVersionNumber) : defaultVersionNumber;

                    m_IsHPSA9OrHigher = new Version(strVersionNumber) >= new Version("9.0.0.0");
                    m_IsHPSA8 = !m_IsHPSA9OrHigher && new Version(strVersionNumber) >= new Version("8.0.0.0");
                }

                if (null != subRegKey)
                {
                    subRegKey.Close();
                }
                if (null != regKey)
                {
                    regKey.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Is HPSA8 installed and set properly from registry lookup
        /// </summary>
        public static bool IsHPSA8
        {
            get { return m_IsHPSA8; }
            set { m_IsHPSA8 = value; }
        }

        /// <summary>
        /// Flag to indicate if HPSA9/ Probably IXVEVO Support Solution
        /// </summary>
        public static bool IsHPSA9OrHigher
        {
            get { return m_IsHPSA9OrHigher; }
            set
            {
                m_IsHPSA9OrHigher = value;
                // Setting true clears IsHPSA8. Setting false leaves IsHPSA8 unchanged.
                if (m_IsHPSA9OrHigher)
                {
                    IsHPSA8 = false;
                }
            }
        }

        /// <summary>
        /// Helper method to build path and key in registry for 32-bit/64-bit systems
        /// </summary>
        /// <returns>Wow6432Node or empty</returns>
        public static string Set64BitPath()
        {
            if (!Is64BitSystem)
            {
                return string.Empty;
            }

            return "Wow6432Node\\";
        }

        /// <summary>
        /// Is this a 32-bit or 64-bit OS
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                // A 64-bit Windows is detected by the presence of notepad.exe in syswow64.
                return System.IO.File.Exists(System.IO.Path.GetPathRoot(System.Environment.SystemDirectory) + "Windows\\syswow64\\notepad.exe");
            }
        }

        /// <summary>
        /// Get the parent path of the directory of the entry assembly, ex: HPSAUI.dll or DorroNo.exe
        /// </summary>
        public static string ParentPath { get; set; }

        /// <summary>
        /// Flag to indicate if current process is a 64-bit application
        /// </summary>
        public static bool Is64BitProcess
        {
            get
            {
                bool is64BitProcess = false;
                // Pointer size gives the process bitness: 8 bytes for 64-bit and 4 bytes for
                // 32-bit.
                if (IntPtr.Size == 8)
                {
                    is64BitProcess = true;
                }
                else if (IntPtr.Size == 4)
                {
                    is64BitProcess = false;
                }
                return is64BitProcess;
            }
        }

        /// <summary>
        /// Returns the path to the current version of DorroNo.exe
        /// </summary>
        public static string DorroNoPath
        {
            get
            {
                // Lies in the parent of the entry assembly's directory, since ParentPath already
                // ends in "..\".
                return Path.Combine(ParentPath, "DorroNo.exe");
            }
        }
    }
}
