using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    /// <summary>
    /// Properties of the installed support framework and its user interface
    /// </summary>
    public static class SupportAssistantCommon
    {
        /// <summary>
        /// The folder, ending in a separator, that holds the framework (Resources\, Solutions\, HPSF.exe)
        /// </summary>
        public static string MainAppPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// The UI language, i.e. en-US
        /// </summary>
        public static string UILanguage
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return string.IsNullOrEmpty(name) ? "en-US" : name;
            }
        }

        /// <summary>
        /// Two letter code of the country set for this user
        /// </summary>
        public static string HPSFCountry
        {
            get
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
        }

        /// <summary>
        /// Is this PC made by HP (Win32_ComputerSystem manufacturer)
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer FROM Win32_ComputerSystem"))
                    {
                        foreach (ManagementObject system in searcher.Get())
                        {
                            string manufacturer = Convert.ToString(system["Manufacturer"]).ToUpperInvariant();
                            if (manufacturer == "HP" || manufacturer.Contains("HEWLETT-PACKARD"))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("SupportAssistantCommon::IsHPMachine: error: " + ex.Message);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Is the UI language written from right to left (Hebrew, Arabic)
        /// </summary>
        public static bool IsBidirectionalLanguage
        {
            get
            {
                return UILanguage.StartsWith("he") || UILanguage.StartsWith("ar");
            }
        }

        /// <summary>
        /// File version of the framework's HPSF.exe, i.e. 8.2.1.0; empty when it is not there
        /// </summary>
        public static string ApplicationVersion
        {
            get
            {
                string hpsf = MainAppPath + "HPSF.exe";
                return File.Exists(hpsf) ? FileVersionInfo.GetVersionInfo(hpsf).FileVersion : string.Empty;
            }
        }
    }
}
