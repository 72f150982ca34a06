/*
 * Collects machine state for the current user, keeps guide-session identifiers in a per-user
 * registry key and sends the state to a server. Callers first store a dcsession id and a title in
 * static fields through SaveDCSession and SaveGuideTitle. SaveGuideSession then advances a
 * registry counter and writes all three values under names ending in the new number.
 * UploadStateData reads values from a PCStateData instance, puts them in the query string of one
 * GET request and returns whether the request succeeded. GetOSVersion and GetNanoHealVersion build
 * version strings on their own and return an empty string when they fail.
 */
using System;
using System.Net;
using System.IO;
using Microsoft.Win32;
using System.Management;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace DorroNo
{
    class StateData
    {
        /// <summary>
        /// We need a lock because _guideSession is a shared object so can break
        /// if multiple threads use it at the same time
        /// </summary>

        static private Object LockObj = new Object();

        #region private members
        private ContactTechnicalSupport.Model.PCStateData _pcData;
        /// <summary>
        /// These static fields hold values between calls so that SaveGuideSession can write them
        /// next to the session it is given; they stay null until SaveDCSession and SaveGuideTitle
        /// run.
        /// </summary>
        static private string _dcSession;
        static private string _guideTitle;
        static private string _guideSession;
        #endregion

        #region internal members
        internal StateData()
        {
            _pcData = new ContactTechnicalSupport.Model.PCStateData();
        }

        internal string ProductNumber
        {
            get
            {
                return _pcData.ProductNumber;
            }
        }

        internal static String GuideSession
        {
            get
            {
                lock (LockObj)
                {
                    return _guideSession;
                }
            }
            set
            {
                lock (LockObj)
                {
                    _guideSession = value;
                }
            }
        }

        internal string SerialNumber
        {
            get
            {
                return CurrentDevice.Instance.SN;
            }
        }
        #endregion

        #region static methods

        /// <summary>
        /// Save the guide session
        /// </summary>
        static internal bool SaveGuideSession(string dguidesession)
        {
            try
            {
                // A null or empty session is rejected before the counter moves, so no number is
                // used up.
                if (string.IsNullOrEmpty(dguidesession))
                {
                    return false;
                }

                // The counter advances before anything else is written and is not rolled back, so
                // each accepted call uses a new number even if a later write fails. Example: a
                // stored value of 3 gives the keys guidetitle4, dcsession4 and dguidesession4;
                // with no stored counter the getter yields -1, so the first set is numbered 0.
                int sessionNumb = SessionNumber;
                sessionNumb++;
                SessionNumber = sessionNumb;

                // Writes whatever title and dcsession were saved last. If one is still null,
                // RegistryKey.SetValue throws inside SetDezideRegistryValue, which swallows the
                // exception, so that entry is skipped while this method still returns true.
                SetDezideRegistryValue("guidetitle" + sessionNumb, _guideTitle);
                SetDezideRegistryValue("dcsession" + sessionNumb, _dcSession);
                SetDezideRegistryValue("dguidesession" + sessionNumb, dguidesession);

                GuideSession = dguidesession;

                return true;
            }
            catch
            {
                return false;
            }
        }

        static internal void SaveDCSession(string dcsession)
        {
            _dcSession = dcsession;
        }

        static internal void SaveGuideTitle(string title)
        {
            _guideTitle = title;
        }

        static internal int SessionNumber
        {
            get
            {
                try
                {
                    // The key is opened read-only. A missing key, a missing value or a value that
                    // is not a 32-bit integer (the cast throws) all yield -1.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide"))
                    {
                        if (key != null)
                        {
                            return (int)key.GetValue("sessionnumber", -1);
                        }
                    }

                    return -1;
                }
                catch
                {
                    return -1;
                }
            }
            set
            {
                SetDezideRegistryValue("sessionnumber", value);
            }
        }

        #endregion

        /// <summary>
        /// Upload the common state data
        /// </summary>
        internal bool UploadStateData()
        {
            try
            {
                // Wraps the builder so that exceptions raised while reading state values or the
                // session id become false instead of propagating.
                return UploadStataData();
            }
            catch
            {
                return false;
            }
        }

        #region private methods

        static private void SetDezideRegistryValue(string key, object value)
        {
            try
            {
                // Opened writable. If the key does not exist, it is created, the handle is closed
                // and the key is reopened, so SetValue below writes through a writable handle.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide", true);

                if (regKey == null)
                {
                    Registry.CurrentUser.CreateSubKey(@"Software\MellaDor\HPSF\Dezide").Close();
                    regKey = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide", true);
                }

                // Any failure here is swallowed, including a null value passed to SetValue, so
                // callers get no signal that a write did not happen.
                regKey.SetValue(key, value);
                regKey.Close();
            }
            catch { }
        }

        private bool UploadStataData()
        {
            // The dcsession id is read from the WPF Application.Current.Properties bag, so that
            // entry must be set before upload; the cast throws if it holds a non-string, and
            // UploadStateData turns that into false.
            string url = csSettings.DezideServerUrl + "/internal/api/dcsession/addparameters.xml?dcsession=" + (string)System.Windows.Application.Current.Properties["dezideDCSessionID"];
            url += "&HpsaVersion=" + System.Web.HttpUtility.UrlEncode(_pcData.HpsaVersion);
            url += "&HpsaUpdateMode=" + System.Web.HttpUtility.UrlEncode(_pcData.HpsaUpdateMode);
            url += "&HpsaLastRun=" + System.Web.HttpUtility.UrlEncode(_pcData.HpsaLastRun);
            url += "&HpsaUpdateNb=" + System.Web.HttpUtility.UrlEncode(_pcData.HpsaUpdateNb);
            url += "&PL=" + System.Web.HttpUtility.UrlEncode(_pcData.PL);
            url += "&Memory=" + System.Web.HttpUtility.UrlEncode(_pcData.Memory);
            url += "&ProductNumber=" + System.Web.HttpUtility.UrlEncode(_pcData.GetProductNumber(SerialNumber));
            url += "&ProductName=" + System.Web.HttpUtility.UrlEncode(_pcData.GetProductName(SerialNumber));
            url += "&ProductNameOID=" + System.Web.HttpUtility.UrlEncode(_pcData.GetProductNameOID(SerialNumber));

            // When a serial number is present, the same three product lookups run again with an
            // empty serial and are sent under the HostPC_ names; with no serial these parameters
            // are left out entirely.
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                url += "&HostPC_Pn=" + System.Web.HttpUtility.UrlEncode(_pcData.GetProductNumber(""));
                url += "&HostPC_Pname=" + System.Web.HttpUtility.UrlEncode(_pcData.GetProductName(""));
                url += "&HostPC_OID=" + System.Web.HttpUtility.UrlEncode(_pcData.GetProductNameOID(""));
            }

            url += "&LC=" + System.Web.HttpUtility.UrlEncode(_pcData.LC);
            url += "&CC=" + System.Web.HttpUtility.UrlEncode(_pcData.CC);
            url += "&WSD=" + System.Web.HttpUtility.UrlEncode(_pcData.GetWSD(SerialNumber));
            url += "&WED=" + System.Web.HttpUtility.UrlEncode(_pcData.GetValue("WED", SerialNumber));
            url += "&CED=" + System.Web.HttpUtility.UrlEncode(_pcData.GetValue("CED", SerialNumber));
            url += "&OS=" + System.Web.HttpUtility.UrlEncode(_pcData.OS);
            url += "&OSUpdateMode=" + System.Web.HttpUtility.UrlEncode(_pcData.OSUpdateMode);
            url += "&UAC=" + System.Web.HttpUtility.UrlEncode(_pcData.UAC);
            url += "&WifiStatus=" + System.Web.HttpUtility.UrlEncode(_pcData.WifiStatus);
            url += "&WifiStrength=" + System.Web.HttpUtility.UrlEncode(_pcData.WifiStrength);
            url += "&BluetoothStatus=" + System.Web.HttpUtility.UrlEncode(_pcData.BluetoothStatus);
            url += "&HDUsage=" + System.Web.HttpUtility.UrlEncode(_pcData.HDUsage);
            url += "&HDSmartStatus=" + System.Web.HttpUtility.UrlEncode(_pcData.HDSmartStatus);

            url += "&RcvrMedia=" + System.Web.HttpUtility.UrlEncode(_pcData.RcvrMedia);
            url += "&RcvrPart=" + System.Web.HttpUtility.UrlEncode(_pcData.RcvrPart);

            return UploadParameter(url);
        }

        internal bool UploadParameter(string url)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "GET";
                webRequest.AllowAutoRedirect = false;
                webRequest.Timeout = 10000;

                using (webRequest.GetResponse())
                {
                }
                // True means GetResponse returned without throwing. With redirects turned off, a
                // 3xx reply counts as success, while 4xx and 5xx replies throw WebException and
                // are reported as false.
                return true;
            }
            catch { }

            return false;
        }

        internal string GetOSVersion()
        {
            string ver = string.Empty;
            try
            {
                string osVersion = System.Environment.OSVersion.Version.Major.ToString() + "." + System.Environment.OSVersion.Version.Minor.ToString() + ".";
                string skuStr = "";
                string arch = "";

                using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection results = search.Get())
                {
                    // If the query returns several rows, the last one wins; if it returns none,
                    // the SKU and architecture parts are empty and the result ends after
                    // "Major.Minor.".
                    foreach (ManagementObject obj in results)
                    {
                        skuStr = obj["OperatingSystemSKU"].ToString() + ".";
                        arch = obj["OSArchitecture"].ToString();
                        obj.Dispose();
                    }
                }

                osVersion += skuStr;

                // Keeps only the first two characters of the architecture text, for example 64
                // from "64-bit".
                if (arch != null && arch.Length > 2)
                {
                    arch = arch.Substring(0, 2);
                }

                osVersion += arch;
                ver = osVersion;

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("The OS version is: " + ver, DebugLog.IndentType.Level0);

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error in GetOSVersion: " + ex.Message, DebugLog.IndentType.Level0);
            }

            return ver;
        }

        /// <summary>
        /// Get the product version of cust.exe in the application's Resources\HPSureHeal folder
        /// </summary>
        /// <returns></returns>
        internal string GetNanoHealVersion()
        {
            string version = string.Empty;
            try
            {
                String path = String.Format(@"{0}Resources\HPSureHeal\cust.exe", SupportAssistantCommon.MainAppPath);

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("GetNanoHealVersion: Get file version of file: " + path, DebugLog.IndentType.Level0);

                if (File.Exists(path))
                {
                    System.Diagnostics.FileVersionInfo vinfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
                    if (vinfo != null)
                    {
                        // ProductVersion can be null when the file has no version resource, and
                        // then null is returned rather than the empty string; a missing file
                        // returns the empty string.
                        version = vinfo.ProductVersion;
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("GetNanoHealVersion: The version of cust.exe is: " + version, DebugLog.IndentType.Level0);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error in GetNanoHealVersion: " + ex.Message, DebugLog.IndentType.Level0);
            }

            return version;
        }

        #endregion

    }
}
