/*
 * Works out install and resource paths, finds solution images on disk, starts customer feedback
 * with a context tag, and holds a server URL read from the registry. The static constructor reads
 * that URL once and derives its last path segment, so both static properties are set before any
 * other static member is used. Every instance path method builds on getMainAppPath, which falls
 * back to a fixed folder when the shared property throws.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using Handler = System.EventHandler;
using IOPath = System.IO.Path;
using IXVEVO.SupportFramework;
using IXVEVO.SupportFramework.Common.AppProperties;
using AppProperties = IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.UI;


namespace DorroNo
{
    class csSettings
    {
        /// <summary>
        /// Starts as true, and only the FileFound setter changes it.
        /// </summary>
        private static bool filefound = true;
        internal static bool FileFound
        {
            get
            {
                return filefound;
            }
            set
            {
                filefound = value;
            }
        }
        static csSettings()
        {
            DezideServerUrl = GetDezideServerURL();

            int slashIndex = DezideServerUrl.LastIndexOf('/');

            if (slashIndex >= 0 && DezideServerUrl.Length > slashIndex + 1)
            {
                DezideServeWithoutProtocol = DezideServerUrl.Substring(slashIndex + 1);
            }
            else
            {
                DezideServeWithoutProtocol = DezideServerUrl;
            }
        }
        internal string getMainAppPath()
        {
            try
            {
                return AppProperties.SupportAssistantCommon.MainAppPath;
            }
            catch
            {
                // The fallback path ends with a backslash, so callers can append names straight
                // onto it.
                string sMainAppPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                // On 64-bit systems this uses the system drive root plus the x86 Program Files
                // folder instead of the special-folder result.
                if (AppProperties.SharedCommon.Is64BitSystem)
                {
                    sMainAppPath = IOPath.GetPathRoot(Environment.SystemDirectory) + "Program Files (x86)";
                }
                return sMainAppPath + @"\MellaDor\HP Support Framework\";
            }
        }
        internal string getAppPath()
        {
            // No separator is added here, so this depends on the main path ending in a backslash.
            return getMainAppPath() + "Resources";
        }
		
        public string getImagePath7(string sImage)
        {
            sImage = sImage.ToLower().Replace(@"mshelp://oem/?id=", "");

            if (System.IO.File.Exists(getMainAppPath() + @"Solutions\" + sImage + @"_HPSA7.png")) { return getMainAppPath() + @"Solutions\" + sImage + @"_HPSA7.png"; }
            if (System.IO.File.Exists(getMainAppPath() + @"Solutions\" + sImage + @"_HPSA7.gif")) { return getMainAppPath() + @"Solutions\" + sImage + @"_HPSA7.gif"; }
            if (System.IO.File.Exists(getMainAppPath() + @"Solutions\" + sImage + @"_HPSA7.jpg")) { return getMainAppPath() + @"Solutions\" + sImage + @"_HPSA7.jpg"; }
			
			return sImage;
        }
        internal void loadHPCustomerFeedback(string context)
        {
            // Any failure, including a guideID that is not a string, is swallowed, so calling this
            // never throws.
            try
            {
                IXVEVO.SupportFramework.CustomerFeedback customerFeedback = new IXVEVO.SupportFramework.CustomerFeedback();
                if (context == "dezide")
                {
                    string dezideId = (string)App.Current.Properties["guideID"];
                    if (!string.IsNullOrEmpty(dezideId))
                    {
                        var slashIndex = dezideId.LastIndexOf('/');
                        // Trims only ids that have a slash and end in ".net": "x/y/guide1.net"
                        // becomes "guide1". A null id produces "dezide_".
                        if (slashIndex >= 0 
                            && dezideId.EndsWith(".net"))
                        {
                            dezideId = dezideId.Substring(slashIndex + 1); // removing previx
                            dezideId = dezideId.Substring(0, dezideId.Length - 4); // removing sufix
                        }
                    }
                    customerFeedback.LaunchCustomerFeedback(context + "_" + dezideId);
                }
                else
                {
                    if (string.IsNullOrEmpty(context))
                    {
                        context = "NotAvailable";
                    }
                    customerFeedback.LaunchCustomerFeedback(context);
                }
            }
            catch
            {
            }
        }
        internal static string DezideServerUrl { get; private set; }
        internal static string DezideServeWithoutProtocol { get; private set; }

        private static string GetDezideServerURL()
        {
            string defaultProtocol = "https://";
            string defaultDomain = "hp.dezide.com";
            string url = defaultProtocol + defaultDomain;

            try
            {
                // If the key is missing, OpenSubKey returns null and GetValue then throws, so the
                // catch returns the default URL.
                Object objServerurl = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + AppProperties.SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSATest").GetValue("DezideServer");
                if (objServerurl == null)
                {
                    return url;
                }
                // A stored value is returned as text, exactly as it is.
                return Convert.ToString(objServerurl);
            }
            catch
            {
                return url;
            }
        }
    }
}
