using System;
using System.Management;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    /// <summary>
    /// Properties of this machine shared by the framework's programs
    /// </summary>
    public static class SharedCommon
    {
        private static string _uuid;

        /// <summary>
        /// The machine UUID (Win32_ComputerSystemProduct)
        /// </summary>
        public static string UUID
        {
            get
            {
                if (_uuid == null)
                {
                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                        {
                            foreach (ManagementObject product in searcher.Get())
                            {
                                _uuid = Convert.ToString(product["UUID"]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Utilities.DebugLog.IsDebug)
                        {
                            Utilities.DebugLog.LogDebugMessage("SharedCommon::UUID: error: " + ex.Message);
                        }
                    }
                }
                return _uuid ?? string.Empty;
            }
        }

        /// <summary>
        /// Is this a 64-bit OS
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        /// <summary>
        /// Helper method to build path and key in registry for 32-bit/64-bit systems
        /// </summary>
        /// <returns>Wow6432Node or empty</returns>
        public static string Set64BitPath()
        {
            return Is64BitSystem ? "Wow6432Node\\" : string.Empty;
        }
    }
}
