/*
 * Collects a snapshot of this machine and of tracked devices and flattens it into delimited
 * strings. The State property reads every public string property of a fresh instance and joins
 * them as name+value pairs separated by '|', followed by recent guide sessions. The getters behind
 * it query the registry, WMI, files, network adapters or the main application through
 * DynamicInvoke.Invoke. Helpers that take a serial number treat an empty serial, or one equal to
 * GetLocalPCSn, as the local machine; any other serial is read through GetValue's chain of
 * registry fallbacks. GetAlldiags merges Getdiags for the local machine and each tracked device
 * into one de-duplicated comma list.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Only the three product fields are cached. Every other value is read fresh from the system on
    /// each property access, so repeated reads can differ, and each read costs a registry, WMI or
    /// file query.
    /// </summary>
    public class PCStateData
    {
        /// <summary>
        /// _serialNumber, _productNumber and _productName form a cache that LoadProductInfo fills
        /// together. An empty string means not loaded yet, so a value that is still empty after
        /// loading is fetched again on every access.
        /// </summary>
        private string _serialNumber = "";
        private string _productNumber = "";
        private string _productName = "";
        /// <summary>
        /// Path fragment placed right after Software\ in HKLM paths. It is obtained once from the
        /// shared common assembly when the type is first used and is shared by all instances.
        /// Several other members fill the same position with the instance method Set64BitPath
        /// instead, which decides by checking the file system.
        /// </summary>
        public static string Wow6432Node = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "Set64BitPath").ToString();
        /// <summary>
        /// Wide-character import of the Win32 INI reader. It copies the value of lpKeyName in
        /// section lpAppName of lpFilename into the lpReturnString buffer of nSize characters, or
        /// copies lpDefault when the entry is absent, and returns the number of characters copied.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true,
               CharSet = CharSet.Unicode, ExactSpelling = true,
               CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            string lpReturnString,
            int nSize,
            string lpFilename
            );
        /// <summary>
        /// PCStateData string
        /// </summary>
        public string State
        {
            // Example: with SerialNumber AB+1 and LC en-US, the result reads
            // SerialNumber+AB#1|LC+en-US. A '+' inside a value becomes '#' so that '+' remains the
            // name/value separator. Any exception while building the string is logged and yields
            // an empty string.
            get
            {
                try
                {


                    // A new instance is read instead of this one, so the product-info cache of the
                    // current object is neither used nor filled.
                    PCStateData data = new PCStateData();

                    // GetProperties returns every public instance property, and reflection does
                    // not promise an order, so the order of the pairs is not fixed. The string
                    // cast below depends on every public property of this class being a string.
                    PropertyInfo[] ps = data.GetType().GetProperties();
                    StringBuilder sb = new StringBuilder();

                    foreach (PropertyInfo p in ps)
                    {
                        // State is skipped so the getter does not call itself. The two guide
                        // properties are skipped because GetGuideSessions appends them later,
                        // renumbered and together with older sessions.
                        if(p.Name == "State" || p.Name == "dguidesession" || p.Name == "guidetitle") continue;

                        // Each GetValue runs that property's getter, so this loop sets off every
                        // registry, WMI, network and file query in the class.
                        string t = (string)p.GetValue(data, null);
                        // Null or empty values are dropped entirely, so a missing field leaves no
                        // name in the output.
                        if (string.IsNullOrEmpty(t)) continue;
                        // A property named UEFIDiagResult is passed through untouched: its '+'
                        // characters are kept, and below it is appended without a name prefix, so
                        // its text goes in as it stands.
                        if(p.Name != "UEFIDiagResult") t = t.Replace('+', '#');

                        // Checks whether anything has been appended yet, so that '|' separates
                        // pairs but never starts the string.
                        if (!string.IsNullOrEmpty(sb.ToString()))
                            if(p.Name != "UEFIDiagResult")
                                sb.Append("|" + p.Name + "+" + t);
                            else
                                sb.Append("|" + t);
                        else
                            if (p.Name != "UEFIDiagResult")
                                sb.Append(p.Name + "+" + t);
                            else
                                sb.Append(t);

                    }
                    // Guide sessions go last and follow the same '|' rule; GetGuideSessions has
                    // already turned their '+' into '#'.
                    string gsessions = GetGuideSessions();
                    if (!string.IsNullOrEmpty(gsessions))
                    {
                        if (!string.IsNullOrEmpty(sb.ToString()))
                            sb.Append("|" + gsessions);
                        else
                            sb.Append(gsessions);
                    }


                    return sb.ToString();
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, Get State with error: " + e.ToString());
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// For an empty or local serial, the UUID comes from the shared common assembly. For any
        /// other serial it is the stored UUID value found by GetValue. Any exception is logged and
        /// the UUID stays empty.
        /// </summary>
        internal string GetUUID(string serialNumber)
        {
            string uuid = "";
            try
            {
                if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
                {
                    uuid=IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "UUID").ToString();
                }
                else
                {
                    uuid = this.GetValue("UUID", serialNumber);
                }

            }
            catch(Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get UUID with error: " + e.ToString());
                }
            }
            return uuid;
        }

        internal bool IsUserLoggedIn()
        {
            bool isUserLogged = false;
            // The user counts as signed in when the profile JSON file exists in the user's local
            // application data folder; the file's contents are never read.
            string profileJSONFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\HP Support Framework\\Profile\\Profile.json";
            if (System.IO.File.Exists(profileJSONFile))
            {
                isUserLogged = true;
            }
            return isUserLogged;
        }
        internal bool IsHPSAHasNickProfile()
        {
            bool hasNick = false;
            try
            {
                int major = 0;
                int minor = 0;
                string ver = FileVersionInfo.GetVersionInfo(IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + "HPSF.exe").FileVersion;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + ver);
                }

                var arrs = ver.Split('.');
                if (arrs.Length >= 2)
                {
                    // A non-numeric first part falls back to 8 and a non-numeric second part to 5,
                    // so a version like x.y counts as 8.5 and passes the check.
                    if (!int.TryParse(arrs[0], out major))
                    {
                        major = 8;
                    }
                    if (!int.TryParse(arrs[1], out minor))
                    {
                        minor = 5;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, The Major version of HPSA is " + major.ToString() + ", The Minor version of HPSA is " + minor.ToString());
                    }
                }

                // The threshold here is minor 5, while Getdiags uses minor 4. An 8.4 version
                // therefore loads tools through the newer engine call but is not treated as having
                // nick profiles.
                if (major > 8 || (major == 8 && minor >= 5))
                {
                    hasNick = true;
                }
            }
            catch
            {

            }
            return hasNick;
        }
        /// <summary>
        /// Get All Diags
        /// </summary>
        /// <returns></returns>
        internal string GetAlldiags()
        {
            // Builds one comma list of tool entries for the local machine and every selected
            // tracked device, then removes repeats and blanks.
            StringBuilder sb = new StringBuilder();

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Get all diags, current: Local machine. Time: " + DateTime.Now.ToLongTimeString());
            }

            // When the user is not signed in or the version check fails, local tools are always
            // included. Otherwise they are included only if the machine Devices key holds a
            // NickProfile value, so a missing key means no local entry in that case.
            if (!IsUserLoggedIn() || !IsHPSAHasNickProfile())
            {
                sb.Append(Getdiags(""));

            }
            else
            {
                // On 64-bit systems Set64BitPath inserts Wow6432Node\, which points the path at
                // the 32-bit registry view.
                string registryPath = @"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\Devices";
                RegistryKey registryKeyType = Registry.LocalMachine.OpenSubKey(registryPath);
                if (registryKeyType != null)
                {
                    if (registryKeyType.GetValue("NickProfile", null) != null)
                    {
                        sb.Append(Getdiags(""));
                    }
                    // This key only decides whether the local entry is added; it is closed before
                    // the device scans start.
                    registryKeyType.Close();
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In Get all diags, current: Local machine. Time: " + DateTime.Now.ToLongTimeString());
            }

            // Per-user list of tracked devices: each subkey name is passed to Getdiags as a device
            // serial number.
            string userDevicesPath = @"Software\MellaDor\HPSF\Devices\";


            RegistryKey devicesKey = null;
            try
            {
                //get all subkeys from HKCU
                devicesKey = Registry.CurrentUser.OpenSubKey(userDevicesPath);

                if (devicesKey != null)
                {
                    var subkeys = devicesKey.GetSubKeyNames();

                    if (subkeys != null && subkeys.Length > 0)
                    {
                        // Only subkeys that carry a NickName value contribute. Each result gets a
                        // leading comma, which separates it from earlier entries; a stray leading
                        // comma is removed by the clean-up at the end.
                        for (int i = 0; i < subkeys.Length; i++)
                        {
                            RegistryKey userDeviceKey = Registry.CurrentUser.OpenSubKey(userDevicesPath + "\\" + subkeys[i]);
                            if (userDeviceKey != null && userDeviceKey.GetValue("NickName", null) != null)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subkeys[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                }
                                sb.Append("," + this.Getdiags(subkeys[i]));
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("In Get all diags, current: " + subkeys[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                }
                            }
                            // Every opened device key is closed inside the loop, including those
                            // skipped for lacking NickName.
                            if (userDeviceKey != null)
                            {
                                userDeviceKey.Close();
                            }
                        }
                    }
                }
                // The machine-wide device list is scanned next with the same one-subkey-per-serial
                // layout. Which subkeys are selected depends on the signed-in state.
                string machineDevicesPath = @"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\Devices";

                // The per-user key is closed here because devicesKey is reused for the machine
                // key; the finally block closes whichever key is held last.
                if (devicesKey != null)
                {
                    devicesKey.Close();
                }
                devicesKey = Registry.LocalMachine.OpenSubKey(machineDevicesPath);

                if (devicesKey != null)
                {
                    var subkeys = devicesKey.GetSubKeyNames();

                    if (subkeys != null && subkeys.Length > 0)
                    {
                        for (int i = 0; i < subkeys.Length; i++)
                        {
                            // IsUserLoggedIn and IsHPSAHasNickProfile are evaluated again for
                            // every subkey, so each iteration checks the profile file and reads
                            // the executable's version again.
                            RegistryKey machineDeviceKey = Registry.LocalMachine.OpenSubKey(machineDevicesPath + "\\" + subkeys[i]);
                            //if not logged in tracking, add all devices
                            if (!IsUserLoggedIn() || !IsHPSAHasNickProfile())
                            {
                                // When not signed in, every machine device with a NickName is
                                // listed, the same rule as for per-user devices.
                                if (machineDeviceKey != null && machineDeviceKey.GetValue("NickName", null) != null)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subkeys[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                    }
                                    sb.Append("," + Getdiags(subkeys[i]));
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subkeys[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                    }
                                }
                            }
                            else //if logged in tracking, added the nick profile devices
                            {
                                // When signed in with a new enough version, only machine devices
                                // marked with NickProfile are listed.
                                if (machineDeviceKey != null && machineDeviceKey.GetValue("NickProfile", null) != null)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subkeys[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                    }
                                    sb.Append("," + Getdiags(subkeys[i]));
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("In Get all diags, current: " + subkeys[i] + " Time: " + DateTime.Now.ToLongTimeString());
                                    }
                                }
                            }
                            if (machineDeviceKey != null)
                            {
                                machineDeviceKey.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A registry failure stops the scan but keeps whatever entries were already
                // gathered in sb.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get ProductType of device:" + Environment.NewLine + e.ToString());
                }
            }
            finally
            {
                if (devicesKey != null)
                {
                    devicesKey.Close();
                }
            }



            // Returns empty when nothing was appended for any device.
            if (string.IsNullOrEmpty(sb.ToString())) return string.Empty;

            // Splits all collected entries, removes repeats and blank or whitespace-only pieces,
            // and joins the rest again. Example: A,B followed by ,B,C and a lone comma gives
            // A,B,B,C, and then A,B,C. The same tool reported for two devices therefore appears
            // once, and entries are no longer grouped by device.
            string tmp = string.Join(",", sb.ToString().Split(',').Distinct().Where(e => !string.IsNullOrEmpty(e.Trim())));

            // Guarantees that the result never ends with a comma.
            while (tmp.Length > 0 && tmp[tmp.Length - 1] == ',')
            {
                tmp = tmp.Substring(0, tmp.Length - 1);
            }

            return tmp;
        }
        /// <summary>
        /// Get Diags
        /// </summary>
        /// <param name="SerialNumber">device serial number</param>
        /// <returns></returns>
        internal string Getdiags(string SerialNumber)
        {
            // Lists the diagnostic tools that the engine assembly reports for one device, each
            // optionally followed by a status suffix, as a comma list. An empty serial stands for
            // the local machine.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In PCStateData, get diags for :" + SerialNumber);
            }
            string list = string.Empty;

            try
            {

                // Path of the engine assembly in the main application folder. The object returned
                // by its static Instance member is the target of every later engine call in this
                // method.
                string engine = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + "\\" + "HP.SupportAssistant.Engine.dll";
                string typename = "HP.SupportAssistant.Engine.Resources.ResourceMgr";
                int major = 0;
                int minor = 0;
                object instance = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(engine, typename, "Instance", null, null, false, false);
                // The main executable's version decides which engine call is used. It is parsed
                // the same way as in IsHPSAHasNickProfile, with 8 and 5 as fallbacks for
                // non-numeric parts.
                string ver = FileVersionInfo.GetVersionInfo(IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString() + "HPSF.exe").FileVersion;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, The HPSA version is " + ver);
                }
                var arrs = ver.Split('.');
                if (arrs.Length >= 2)
                {
                    if (!int.TryParse(arrs[0], out major))
                    {
                        major = 8;
                    }
                    if (!int.TryParse(arrs[1], out minor))
                    {
                        minor = 5;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData's Getdiags, The Major version of HPSA is " + major.ToString() + ", The Minor version of HPSA is " + minor.ToString());
                    }
                }
                System.Collections.IList diags = null;
                if (major > 8 || (major == 8 && minor >= 4))
                {
                    //get the productType by serialnumber
                    var productType = this.GetProductType(SerialNumber);
                    bool isRemote=this.IsDeviceRemote(SerialNumber);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags,The ProductType is " + productType + ", the IsRemote is "+ isRemote.ToString());
                    }
                   
                    diags = (System.Collections.IList)IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(engine, typename, "LoadDiagnosticTools", new object[] { SerialNumber, productType, isRemote }, instance, true, false);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags 8.4+, diags count is " + diags.Count);
                    }
                }
                else
                {
                    // On the older path the serial is first set on the engine instance, and tools
                    // are then loaded with only a local-or-not flag. The two calls must stay in
                    // this order.
                    bool isLocalPC = string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags, IsLocalPC is " + isLocalPC.ToString());
                    }

                    IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(engine, typename, "set_CurrentDeviceSN", new object[] { SerialNumber}, instance, true, false);
                    diags = (System.Collections.IList)IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(engine, typename, "LoadDiagnosticTools", new object[] { isLocalPC }, instance, true, false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData Getdiags 8.3-, diags count is " + diags.Count);
                    }
                }
                // A null list leaves the result empty. Otherwise each item's Name property, read
                // by reflection, names the tool.
                if (diags != null)
                {
                    StringBuilder sb = new StringBuilder();
                    string isHPMachine = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "IsHPMachine").ToString();
                    foreach (object o in diags)
                    {
                        string resourceName = "";
                        PropertyInfo pi = o.GetType().GetProperty("Name");
                        if (pi != null && pi.GetValue(o) != null)
                        {
                            resourceName = pi.GetValue(o).ToString();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("In PCStateData, the Resource name is " + resourceName);
                            }
                        }
                        // Items with no Name, or a blank one, are skipped.
                        if (!string.IsNullOrEmpty(resourceName.Trim()))
                        {
                            // Builds a suffix from the tool's registry key. It starts as _, gains
                            // SD when StateDataSupport is true in any case, then the URL-encoded
                            // LastRun value, then OverallResult as an integer. Example:
                            // StateDataSupport True, LastRun a b and OverallResult 2 give _SDa+b2,
                            // so the entry reads Tool_SDa+b2.
                            var ss = new StringBuilder("_");
                            using (Microsoft.Win32.RegistryKey resourceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\Resources\" + resourceName.Trim()))
                            {
                                if (resourceKey != null)
                                {
                                    try
                                    {
                                        // These casts need string registry values. A value of
                                        // another type throws into the catch just below, and the
                                        // suffix keeps whatever was built before the failure.
                                        var sdd = (string)resourceKey.GetValue("StateDataSupport", "");
                                        DebugLog.LogDebugMessage("The StateDataSupport=" + sdd);
                                        if (sdd.ToLower() == "true")
                                        {
                                            ss.Append("SD");
                                        }
                                        var ldt = (string)resourceKey.GetValue("LastRun", "");
                                        DebugLog.LogDebugMessage("The LastRun=" + ldt);
                                        if (!string.IsNullOrEmpty(ldt))
                                        {
                                            ss.Append(System.Web.HttpUtility.UrlEncode(ldt));
                                        }
                                        var or = resourceKey.GetValue("OverallResult", null);
                                        if(or == null)
                                            DebugLog.LogDebugMessage("The OverallResult is null");
                                        else
                                        {
                                            DebugLog.LogDebugMessage("The OverallResult=" + or.ToString());
                                            // Convert.ToInt32 accepts a DWORD or a numeric string;
                                            // anything else throws into the same catch.
                                            ss.Append(Convert.ToInt32(or));
                                        }
                                        DebugLog.LogDebugMessage("s1=" + ss);
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLog.LogDebugMessage("Exception when get the SDDTx: " + ex.ToString());
                                    }
                                }
                                else DebugLog.LogDebugMessage("HKEY_LOCAL_MACHINE\\Software\\" + Set64BitPath() + "MellaDor\\HPActiveSupport\\Resources\\" + resourceName.Trim() + " does not exist");
                            }
                            // When nothing was added the bare name is used, so a tool without
                            // registry data has no trailing underscore.
                            if (ss.ToString() == "_")
                            {
                                sb.Append("," + resourceName);
                            }
                            else
                            {
                                sb.Append("," + resourceName + ss.ToString());
                            }
                        }
                    }

                    string rlist = sb.ToString();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCStateData, the Resource name list is: " + rlist);
                    }
                    if (!string.IsNullOrEmpty(rlist))
                    {
                        // Drops the leading comma that every entry carries.
                        list = rlist.Substring(1);
                    }
                }
            }
            catch (Exception e)
            {
                // list is assigned only after the whole loop, so any failure, such as a missing
                // engine assembly or a null version string, leaves an empty list for this device
                // instead of a partial one.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get diags of device:" + Environment.NewLine + e.ToString());
                }
            }

            return list;
        }
        /// <summary>
        /// Check if device added into tracking list of HPSF
        /// </summary>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        internal bool IsDeviceRemote(string SerialNumber)
        {
            
            // An empty serial, or the local machine's own serial, is never remote. The comparison
            // with GetLocalPCSn is exact and case-sensitive.
            if (string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
            {
                return false;
            }
            // A device is remote when any per-user tracked-device subkey name equals the serial,
            // ignoring case.
            bool isRemote = false;
            string registryPath = @"Software\MellaDor\HPSF\Devices\";
            RegistryKey registryKey = null;
            try
            {
                registryKey = Registry.CurrentUser.OpenSubKey(registryPath);

                if (registryKey != null)
                {
                    var subkeys = registryKey.GetSubKeyNames();
                    if (subkeys != null && subkeys.Length > 0)
                    {
                        foreach (var t in subkeys)
                        {
                            if (t.ToLower() == SerialNumber.ToLower())
                            {
                                isRemote = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After a registry error the device is reported as not remote.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when check if device is remote:" + Environment.NewLine + e.ToString());
                }
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
            return isRemote;
        }
        /// <summary>
        /// get the device type from HPSF's registry
        /// </summary>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        internal string GetProductType(string SerialNumber)
        {
            //if no serial number or is local device, return 2
            if (string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
            {
                // An empty or local serial gives 2 without touching the registry.
                return "2";
            }
            // Lookup order: first the per-user tracked-device subkey (ProductType, 1 when the
            // value is missing), then the machine Devices key itself if its SerialNumber matches
            // (default 2), then a machine Devices subkey (default 1). An empty result means the
            // serial was found nowhere or an error occurred.
            string productType = "";
            string registryPath = @"Software\MellaDor\HPSF\Devices\";
            RegistryKey registryKey = null;
            try
            {
                registryKey = Registry.CurrentUser.OpenSubKey(registryPath);

                if (registryKey != null)
                {
                    var subkeys = registryKey.GetSubKeyNames();
                    if (subkeys != null && subkeys.Length > 0)
                    {
                        foreach (var t in subkeys)
                        {
                            // Subkey names are matched ignoring case, and OpenSubKey is then given
                            // the exact name that was found.
                            if (t.ToLower() == SerialNumber.ToLower())
                            {
                                using (RegistryKey deviceKey = registryKey.OpenSubKey(t))
                                {
                                    productType = deviceKey.GetValue("ProductType", "1").ToString().Trim();
                                }
                            }
                        }
                    }
                }

                //if remote device do not exist, check local device
                if (string.IsNullOrEmpty(productType))
                {
                    registryPath = @"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\Devices";
                    if (registryKey != null)
                    {
                        registryKey.Close();
                    }
                    registryKey = Registry.LocalMachine.OpenSubKey(registryPath);
                    if (registryKey != null)
                    {
                        var sn = registryKey.GetValue("SerialNumber", "").ToString();
                        // Comparing with the root SerialNumber ignoring case also catches a local
                        // serial that differs only in case from GetLocalPCSn, which the early
                        // return compares exactly.
                        if (SerialNumber.ToLower() == sn.ToLower())
                        {
                            productType = registryKey.GetValue("ProductType", "2").ToString();
                        }
                        else
                        {
                            var subkeys = registryKey.GetSubKeyNames();
                            if (subkeys != null && subkeys.Length > 0)
                            {
                                foreach (var t in subkeys)
                                {
                                    if (t.ToLower() == SerialNumber.ToLower())
                                    {
                                        using (RegistryKey deviceKey = registryKey.OpenSubKey(t))
                                        {
                                            productType = deviceKey.GetValue("ProductType", "1").ToString().Trim();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Exception when get ProductType of device:" + Environment.NewLine + e.ToString());
                }
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
            return productType;
        }


        /// <summary>
        /// HPSF version string, i.e. 8.2.1.0
        /// </summary>
        public string HpsaVersion
        {
            get
            {
                // Version string of the main application as supplied by the shared common
                // assembly. An exception here is not caught locally, so it would empty the whole
                // State string.
                return IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "ApplicationVersion").ToString();
            }
        }

        /// <summary>
        /// HPCF version string, i.e. 8.2.1.0
        /// </summary>
        public string HpcfVersion
        {
            get
            {
                try
                {
                    // File version of an executable in the Resources subfolder of the main
                    // application folder. A missing file or any other failure gives an empty
                    // string.
                    return FileVersionInfo.GetVersionInfo(Path.Combine(Path.Combine(IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "MainAppPath").ToString(), "Resources"), "HPCF.exe")).FileVersion;
                }
                catch (Exception)
                { }
                return string.Empty;
            }
        }
        /// <summary>
        /// Walks the payload/element nodes from the last one backwards and returns up to
        /// ResultNumber matching elements, newest first. The window starts
        /// DayRangeBeforeLastCheckDate days before the last element's p0 time. Example with the
        /// defaults: if the last element is dated day X, the first element older than X minus 100
        /// days ends the walk, and at most 5 elements are returned.
        /// </summary>
        public List<XmlNode> GetEligibleElements(string originalXml, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
        {
            List<XmlNode> ReturnNode = new List<XmlNode>();
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, the loaded XML cannot pull in external entities or DTDs.
            xdoc.XmlResolver = null;
            try
            {
                xdoc.LoadXml(originalXml);

                XmlNodeList nodes = xdoc.SelectNodes("payload/element");
                // With no elements, nodes[-1] is null and the time lookup throws, so the catch
                // returns an empty list.
                DateTime earliestday = GetTestStartTimeForNode(nodes[nodes.Count - 1]).AddDays(-1 * DayRangeBeforeLastCheckDate);
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    XmlNode xn = nodes[i];
                    // The break assumes the elements are in ascending time order: the first older
                    // element ends the walk even if newer ones come before it in the file.
                    if (GetTestStartTimeForNode(xn) < earliestday)
                        break;
                    // An element qualifies on its first matching attribute: d0 equal to 3, any
                    // d-prefixed attribute ending in 3, or one ending in 7 when the element's a0
                    // value mentions HardDrive or ACAdapter. The inner break adds each element at
                    // most once.
                    foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
                    {
                        // An attribute without a name or value makes the indexer return null and
                        // throw. That ends the scan in the catch, and the elements collected so
                        // far are still returned.
                        if (xn2.Attributes["name"].Value == "d0" && xn2.Attributes["value"].Value == "3")
                        {
                            ReturnNode.Add(xn);
                            break;
                        }
                        if (xn2.Attributes["name"].Value.StartsWith("d") && xn2.Attributes["value"].Value.EndsWith("3"))
                        {
                            ReturnNode.Add(xn);
                            break;
                        }
                        if (xn2.Attributes["name"].Value.StartsWith("d") && xn2.Attributes["value"].Value.EndsWith("7") && IsElementHDOrAC(xn))
                        {
                            ReturnNode.Add(xn);
                            break;
                        }
                    }
                    // The count is checked after each element. With a ResultNumber of 0 or less,
                    // the walk stops after the newest element and returns it only if it matched.
                    if (ReturnNode.Count >= ResultNumber)
                        break;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Throw error when Try to get the elements from  the log files, The details is like following:" + Environment.NewLine + e.ToString());
                }
            }


            return ReturnNode;
        }
        /// <summary>
        /// Returns the time parsed from the element's p0 attribute, or one month before now when
        /// there is none; if there are several p0 attributes, the last one wins. DateTime.Parse
        /// uses the current culture and throws on text it cannot read.
        /// </summary>
        private static DateTime GetTestStartTimeForNode(XmlNode xn)
        {
            DateTime dt = DateTime.Now.AddMonths(-1);
            foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
            {
                if (xn2.Attributes["name"].Value == "p0")
                {
                    dt = DateTime.Parse(xn2.Attributes["value"].Value);
                }
            }
            return dt;
        }
        /// <summary>
        /// to check if the element is hard drive or AC adapter
        /// </summary>
        /// <param name="xn"></param>
        /// <returns></returns>
        public static bool IsElementHDOrAC(XmlNode xn)
        {
            // True when the a0 value contains HardDrive or ACAdapter, matched case-sensitively; an
            // element without a0 gives false.
            foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
            {
                if (xn2.Attributes["name"].Value == "a0")
                {
                    if (xn2.Attributes["value"].Value.Contains("HardDrive") || xn2.Attributes["value"].Value.Contains("ACAdapter"))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Get the DiagTest xml nodes from the original xml
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="ResultNumber"></param>
        /// <param name="DayRangeBeforeLastCheckDate"></param>
        /// <returns></returns>
        private static List<XmlNode> GetEligibleNodes(XmlDocument xdoc, int ResultNumber = 5, int DayRangeBeforeLastCheckDate = 100)
        {
            // Same selection as GetEligibleElements on a document that is already loaded, but with
            // no try block: an empty element list, a missing name or value attribute, or an
            // unreadable p0 throws to the caller.
            List<XmlNode> ReturnNode = new List<XmlNode>();

            XmlNodeList nodes = xdoc.SelectNodes("payload/element");
            DateTime earliestday = GetTestStartTimeForNode(nodes[nodes.Count - 1]).AddDays(-1 * DayRangeBeforeLastCheckDate);
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                XmlNode xn = nodes[i];
                if (GetTestStartTimeForNode(xn) < earliestday)
                    break;
                foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
                {
                    if (xn2.Attributes["name"].Value == "d0" && xn2.Attributes["value"].Value == "3")
                    {
                        ReturnNode.Add(xn);
                        break;
                    }
                    if (xn2.Attributes["name"].Value.StartsWith("d") && xn2.Attributes["value"].Value.EndsWith("3"))
                    {
                        ReturnNode.Add(xn);
                        break;
                    }
                    if (xn2.Attributes["name"].Value.StartsWith("d") && xn2.Attributes["value"].Value.EndsWith("7") && IsElementHDOrAC(xn))
                    {
                        ReturnNode.Add(xn);
                        break;
                    }
                }
                if (ReturnNode.Count >= ResultNumber)
                    break;
            }

            return ReturnNode;
        }
        /// <summary>
        /// Get the DiagTest xml node value from the node
        /// </summary>
        /// <param name="xn"></param>
        /// <returns></returns>
        private static string GetTestNameForNode(XmlNode xn)
        {
            // Returns the first a0 value, or an empty string when the element has none.
            foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
            {
                if (xn2.Attributes["name"].Value == "a0")
                {
                    return xn2.Attributes["value"].Value;

                }
            }
            return "";
        }



        /// <summary>
        /// Get the attributes value of battery's node
        /// </summary>
        /// <param name="xn"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetBatteryProperties(XmlNode xn, int index)
        {
            // Emits one |index-name+value segment per kept attribute, in document order: a0, a1,
            // p0, p12, z0, z70, z105 and every d-prefixed attribute. The index lets several
            // elements share one flat string without their names clashing.
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
            {

                if (xn2.Attributes["name"].Value == "a0")
                {
                    sb.Append(PCStateData.GetSeparateValue("a0", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "a1")
                {

                    sb.Append(PCStateData.GetSeparateValue("a1", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "p0")
                {
                    sb.Append(PCStateData.GetSeparateValue("p0", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "p12")
                {
                    sb.Append(PCStateData.GetSeparateValue("p12", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z0")
                {
                    sb.Append(PCStateData.GetSeparateValue("z0", index, xn2));


                }
                if (xn2.Attributes["name"].Value == "z70")
                {
                    sb.Append(PCStateData.GetSeparateValue("z70", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z105")
                {
                    sb.Append(PCStateData.GetSeparateValue("z105", index, xn2));

                }
                if (xn2.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(PCStateData.GetSeparateValue(xn2.Attributes["name"].Value, index, xn2));

                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Get value lines for combine 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="index"></param>
        /// <param name="xn"></param>
        /// <returns></returns>
        private static string GetSeparateValue(string name, int index, XmlNode xn)
        {
            // Example: index 2, name z0 and value a+b give |2-z0+a#b. '+' in the value becomes
            // '#', the same escaping State uses, so the '+' after the name stays the separator.
            return "|" + index.ToString() + "-" + name + "+" + xn.Attributes["value"].Value.Replace('+', '#');
        }


        /// <summary>
        /// Get the attributes value of hard drive's node
        /// </summary>
        /// <param name="xn"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetHardDriveProperties(XmlNode xn, int index)
        {
            // Same segment format as the battery variant, keeping a0, a1, p0, p12, z0, z30 through
            // z34 and all d-prefixed attributes.
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
            {

                if (xn2.Attributes["name"].Value == "a0")
                {
                    sb.Append(PCStateData.GetSeparateValue("a0", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "a1")
                {

                    sb.Append(PCStateData.GetSeparateValue("a1", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "p0")
                {
                    sb.Append(PCStateData.GetSeparateValue("p0", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "p12")
                {
                    sb.Append(PCStateData.GetSeparateValue("p12", index, xn2));


                }
                if (xn2.Attributes["name"].Value == "z0")
                {
                    sb.Append(PCStateData.GetSeparateValue("z0", index, xn2));


                }
                if (xn2.Attributes["name"].Value == "z30")
                {
                    sb.Append(PCStateData.GetSeparateValue("z30", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z31")
                {
                    sb.Append(PCStateData.GetSeparateValue("z31", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z32")
                {
                    sb.Append(PCStateData.GetSeparateValue("z32", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z33")
                {
                    sb.Append(PCStateData.GetSeparateValue("z33", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z34")
                {
                    sb.Append(PCStateData.GetSeparateValue("z34", index, xn2));

                }
                if (xn2.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(PCStateData.GetSeparateValue(xn2.Attributes["name"].Value, index, xn2));

                }

            }
            return sb.ToString();
        }


        /// <summary>
        /// Get the attributes value of normal(other) diag's node
        /// </summary>
        /// <param name="xn"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetNormalProperties(XmlNode xn, int index)
        {
            // Keeps only the common set: a0, a1, p0, p12, z0 and d-prefixed attributes.
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode xn2 in xn.SelectNodes("attribute"))
            {

                if (xn2.Attributes["name"].Value == "a0")
                {
                    sb.Append(PCStateData.GetSeparateValue("a0", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "a1")
                {
                    sb.Append(PCStateData.GetSeparateValue("a1", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "p0")
                {
                    sb.Append(PCStateData.GetSeparateValue("p0", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "p12")
                {
                    sb.Append(PCStateData.GetSeparateValue("p12", index, xn2));

                }
                if (xn2.Attributes["name"].Value == "z0")
                {
                    sb.Append(PCStateData.GetSeparateValue("z0", index, xn2));

                }
                if (xn2.Attributes["name"].Value.StartsWith("d"))
                {
                    sb.Append(PCStateData.GetSeparateValue(xn2.Attributes["name"].Value, index, xn2));


                }

            }
            return sb.ToString();

        }





        /// <summary>
        /// HPSA update mode
        /// </summary>
        public string HpsaUpdateMode
        {
            get
            {
                // Reads the Install value of the update key under the 64-bit-aware HKLM path. The
                // cast needs a string value and is not guarded here.
                string updateMode = string.Empty;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\HPHC"))
                {
                    if (key != null)
                    {
                        string install = (string)key.GetValue("Install", "");
                        // The regex admits digits only, so an empty or mixed value leaves
                        // updateMode empty.
                        if (Regex.IsMatch(install, @"^[0-9]+$"))
                        {
                            updateMode = install;
                        }
                    }
                }

                return updateMode;
            }
        }
        /// <summary>
        /// HPSA last run HpsaLastRun
        /// </summary>
        public string HpsaLastRun
        {
            get
            {
                // Turns a LastRun value of the form month+day+year into a yyyyMMdd string: month
                // and day are zero-padded to two digits, and the year is the four characters after
                // the second '+'.
                string hLastrun = string.Empty;

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\HPHC"))
                {
                    if (key != null)
                    {
                        string lastrun = (string)key.GetValue("LastRun", "");
                        // Only digits and '+' pass the regex. A value with fewer than two '+'
                        // signs, or a year shorter than four digits, makes a Substring call throw,
                        // and the result stays empty.
                        if (!string.IsNullOrEmpty(lastrun) && Regex.IsMatch(lastrun, @"^[0-9+]+$"))
                        {
                            try
                            {
                                int index1 = lastrun.IndexOf('+');
                                int index2 = lastrun.IndexOf('+', index1 + 1);
                                var month = Convert.ToInt32(lastrun.Substring(0, index1));
                                var day = Convert.ToInt32(lastrun.Substring(index1 + 1, index2 - index1 - 1));
                                var year = Convert.ToInt32(lastrun.Substring(index2 + 1, 4));

                                hLastrun = string.Format("{0:D4}{1:D2}{2:D2}", year, month, day);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return hLastrun;
            }
        }

        /// <summary>
        /// HPSA update number
        /// </summary>
        public string HpsaUpdateNb
        {
            get
            {
                try
                {
                    // Returns whatever ActionItemHelper.GetActiveCheckCount gives; any exception
                    // becomes an empty string.
                    return ActionItemHelper.GetActiveCheckCount();
                }
                catch
                {
                }
                return "";
            }
        }





        /// <summary>
        /// Product line code
        /// </summary>
        public string PL
        {
            get
            {
                // The product line code is the two characters at positions 9 and 10 of the
                // ProductLine value from the shared common assembly; shorter values give empty.
                // Example: ABCDEFGHIJK gives JK.
                var sn = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "ProductLine").ToString();
                if (!string.IsNullOrEmpty(sn) && sn.Length >= 11)
                {
                    return sn.Substring(9, 2);
                }
                return "";
            }
        }

        internal string GetProductLineCode(string serialNumber = "")
        {
            // For an empty or local serial this uses the same two-character slice as PL. A remote
            // serial reads the stored ProductLineCode through GetValue. Exceptions are logged and
            // leave the code empty.
            string productLineCode = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
                {
                    var sn = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "ProductLine").ToString();
                    if (!string.IsNullOrEmpty(sn) && sn.Length >= 11)
                    {
                        productLineCode = sn.Substring(9, 2);
                    }
                }
                else
                {
                    productLineCode = GetValue("ProductLineCode", serialNumber);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when getting Productlinecode for " + serialNumber + ", The details is:" + e.ToString());
                }
            }
            return productLineCode;
        }
        /// <summary>
        /// Memory
        /// </summary>
        public string Memory
        {
            get
            {
                // Sums the Capacity of every physical memory module in bytes, then divides by 1024
                // while the amount is at least 1024. Example: 8589934592 bytes passes through
                // 8388608 KB and 8192 MB to 8, printed as 8GB with {0:0} rounding. Any WMI error
                // returns empty.
                try
                {
                    ManagementObjectSearcher win32Mem = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory");
                    double memSizeSum = 0;
                    foreach (ManagementObject obj in win32Mem.Get())
                    {
                        memSizeSum += Convert.ToDouble(obj.Properties["Capacity"].Value);
                    }

                    string[] suffix = { "B", "KB", "MB", "GB", "TB" };
                    double res = memSizeSum;
                    int i = 0;
                    for (; i < suffix.Length && memSizeSum >= 1024; i++, memSizeSum /= 1024)
                    {
                        res = memSizeSum / 1024.0;
                    }
                    win32Mem.Dispose();

                    return string.Format("{0:0}{1}", res, suffix[i]);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get
            {

                // Loads on first use, and again on every access while the cached value is still
                // empty; each load also refreshes the product number and name.
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    LoadProductInfo();
                }
                return _serialNumber;
            }
        }

        /// <summary>
        /// Product number
        /// </summary>
        public string ProductNumber
        {
            get
            {
                // Shares the LoadProductInfo cache with SerialNumber and ProductName, so whichever
                // of the three is read first fills all of them.
                if (string.IsNullOrEmpty(_productNumber))
                {
                    LoadProductInfo();
                }
                return _productNumber;
            }
        }

        internal string GetProductNumber(string serialNumber = "")
        {
            // For an empty or local serial this uses the cached WMI product number; a remote
            // serial reads the stored ProductNumber. Text from a '#' onward is cut only when '#'
            // is not the first character. Example: X1Y2#ABA gives X1Y2, while #ABA is kept whole.
            string value = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                if (string.IsNullOrEmpty(_productNumber))
                {
                    LoadProductInfo();
                }
                value = _productNumber;
            }
            else
            {
                value = GetValue("ProductNumber", serialNumber);
            }

            int index = value.IndexOf("#");
            if (index > 0)
            {
                value = value.Substring(0, index);
            }
            return value;
        }

        /// <summary>
        /// Reads a named string value for a device from the registry. For an empty or local serial
        /// only the machine warranty key is read. For a remote serial, further locations are tried
        /// only while the value is still empty. WSD, WED and CED also try a full-serial redirect
        /// first: when a device key's UseFullSerial is true, its FullSerialNumber names the
        /// warranty subkey to read.
        /// </summary>
        internal string GetValue(string type, string serialNumber)
        {
            string value = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == GetLocalPCSn())
            {
                // The local lookup applies no redirects and reads straight from the warranty key
                // itself.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\HPSF\Warranty"))
                {
                    if (key != null)
                    {
                        value = (string)key.GetValue(type, "");
                    }
                }
            }
            else
            {
                RegistryKey key = null;
                try
                {
                    // For these three names the warranty subkey is first looked up under
                    // FullSerialNumber, taken from the machine device key and then from the
                    // per-user device key, before the plain lookups run.
                    if (type == "WSD" || type == "WED" || type == "CED")
                    {
                        string UseFullSerial = string.Empty;
                        string FullSerialNumber = string.Empty;
                        key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\Devices\" + serialNumber);
                        if (key != null)
                        {
                            UseFullSerial = (string)key.GetValue("UseFullSerial", "");
                        }
                        // UseFullSerial is compared with true ignoring case; any other content
                        // skips the redirect.
                        if (UseFullSerial.ToLowerInvariant() == "True".ToLowerInvariant())
                        {
                            FullSerialNumber = (string)key.GetValue("FullSerialNumber", "");

                        }
                        if (!string.IsNullOrEmpty(FullSerialNumber))
                        {
                            key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\HPSF\Warranty\" + FullSerialNumber);
                            if (key != null)
                            {
                                value = (string)key.GetValue(type, "");
                            }
                        }
                        // The per-user redirect runs only when the machine redirect found nothing.
                        if (string.IsNullOrEmpty(value))
                        {
                            key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + serialNumber);
                            if (key != null)
                            {
                                UseFullSerial = (string)key.GetValue("UseFullSerial", "");
                            }
                            if (UseFullSerial.ToLowerInvariant() == "True".ToLowerInvariant())
                            {
                                FullSerialNumber = (string)key.GetValue("FullSerialNumber", "");

                            }
                            if (!string.IsNullOrEmpty(FullSerialNumber))
                            {
                                key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\HPSF\Warranty\" + FullSerialNumber);
                                if (key != null)
                                {
                                    value = (string)key.GetValue(type, "");

                                }
                            }

                        }
                        // If the redirects found nothing, the plain order follows: machine
                        // warranty subkey, machine device subkey, then per-user device subkey.
                        if (string.IsNullOrEmpty(value))
                        {
                            key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\HPSF\Warranty\" + serialNumber);
                            if (key != null)
                            {
                                value = (string)key.GetValue(type, "");
                            }
                            if (string.IsNullOrEmpty(value))
                            {
                                key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\Devices\" + serialNumber);
                                if (key != null)
                                {
                                    value = (string)key.GetValue(type, "");
                                }
                            }
                            if (string.IsNullOrEmpty(value))
                            {
                                key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + serialNumber);
                                if (key != null)
                                {
                                    value = (string)key.GetValue(type, "");
                                }
                            }
                        }
                    }
                    else
                    {
                        // For all other names the same order applies: machine warranty subkey,
                        // machine device subkey, per-user device subkey. The first non-empty value
                        // wins.
                        key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\HPSF\Warranty\" + serialNumber);
                        if (key != null)
                        {
                            value = (string)key.GetValue(type, "");
                        }
                        if (string.IsNullOrEmpty(value))
                        {
                            key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\Devices\" + serialNumber);
                            if (key != null)
                            {
                                value = (string)key.GetValue(type, "");
                            }
                        }
                        if (string.IsNullOrEmpty(value))
                        {
                            key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + serialNumber);
                            if (key != null)
                            {
                                value = (string)key.GetValue(type, "");
                            }
                        }
                    }
                }
                catch
                {
                    // An error, such as a non-string value failing the cast, ends the lookup; only
                    // the close in the finally block still runs.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In PCState.cs of HPSALauncher, exception in Getvalue of device:" + type);
                    }
                }
                finally
                {
                    // Closes the key opened by the last lookup step.
                    if (key != null)
                    {
                        key.Close();
                    }
                }

            }

            return value;
        }


        /// <summary>
        ///Product name
        /// </summary>
        public string ProductName
        {
            get
            {
                if (string.IsNullOrEmpty(_productName))
                {
                    LoadProductInfo();
                }
                return _productName;
            }
        }

        internal string GetProductName(string serialNumber = "")
        {
            // An empty or local serial returns the cached WMI product name; a remote serial reads
            // the stored ProductName.
            string productName = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                if (string.IsNullOrEmpty(_productName))
                {
                    LoadProductInfo();
                }
                return _productName;
            }
            else
            {
                productName = GetValue("ProductName", serialNumber);
            }

            return productName;

        }

        /// <summary>
        /// Product Name OID
        /// </summary>
        public string ProductNameOID
        {
            get
            {
                // Prefers the ProductOID value of the warranty checker resource key, then the
                // ProductNameOid value of the Devices key.
                string oid = "";

                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\Resources\HPWarrantyChecker");
                if (key != null)
                {
                    oid = (string)key.GetValue("ProductOID", "");
                    key.Close();
                    // The digits-only check rejects empty or malformed OIDs and falls through to
                    // the next source, and finally to an empty string.
                    if (!string.IsNullOrEmpty(oid) && Regex.IsMatch(oid, @"^[0-9]+$"))
                    {
                        return oid;
                    }
                }

                key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\Devices");
                if (key != null)
                {
                    oid = (string)key.GetValue("ProductNameOid", "");
                    key.Close();
                    if (!string.IsNullOrEmpty(oid) && Regex.IsMatch(oid, @"^[0-9]+$"))
                    {
                        return oid;
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Reads the SerialNumber value of the machine Devices key, giving empty when the key or
        /// value is missing or on error. It is read again on each call and can differ from
        /// SerialNumber, which prefers SimulateSerial and then falls back to WMI. Other members use
        /// exact, case-sensitive equality with this value to tell local from remote.
        /// </summary>
        public string GetLocalPCSn()
        {
            string sn = string.Empty;
            try
            {
                RegistryKey registryKeyPath = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\Devices\");
                if (registryKeyPath != null)
                {
                    sn = (string)registryKeyPath.GetValue("SerialNumber", string.Empty);
                    registryKeyPath.Close();
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when get the local pc serial number:" + e.ToString());
                }
            }
            return sn;
        }

        internal string GetProductNameOID(string serialNumber = "")
        {
            // The local lookup mirrors ProductNameOID but builds the path from the static
            // Wow6432Node fragment. A remote serial reads ProductNameOid through GetValue, where
            // the digits-only rule does not apply.
            string value = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                RegistryKey key = null;
                try
                {
                    string oid = "";

                    key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\Resources\HPWarrantyChecker");
                    if (key != null)
                    {
                        oid = (string)key.GetValue("ProductOID", "");
                        key.Close();
                        if (!string.IsNullOrEmpty(oid) && Regex.IsMatch(oid, @"^[0-9]+$"))
                        {
                            return oid;
                        }
                    }

                    key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\Devices");
                    if (key != null)
                    {
                        oid = (string)key.GetValue("ProductNameOid", "");
                        if (!string.IsNullOrEmpty(oid) && Regex.IsMatch(oid, @"^[0-9]+$"))
                        {
                            return oid;
                        }
                    }
                }
                catch
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("In The Parser of HPSALauncher, Exception when Get the productNameOID");
                    }
                }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }

            }
            else
            {
                value = GetValue("ProductNameOid", serialNumber);
            }
            return value;
        }


        /// <summary>
        /// Language code
        /// </summary>
        public string LC
        {
            // Name of the current UI culture, for example en-US. The invariant culture has an
            // empty name, which State leaves out.
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>
        /// Country code
        /// </summary>
        public string CC
        {
            // Country code as supplied by the shared common assembly's UserLocation.
            get { return IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SharedCommon", "UserLocation").ToString(); }
        }


        /// <summary>
        /// Warranty start date, 2011,1,14 would be 20110114
        /// </summary>
        public string WSD
        {
            get
            {
                // The start date is reported only when WED is present and all digits and WSD is
                // all digits too; otherwise the result is empty.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF\Warranty"))
                {
                    if (key != null)
                    {
                        string wed = (string)key.GetValue("WED", "");
                        if (!string.IsNullOrEmpty(wed) && Regex.IsMatch(wed, @"^[0-9]+$"))
                        {
                            string wsd = (string)key.GetValue("WSD", "");
                            if (Regex.IsMatch(wsd, @"^[0-9]+$"))
                            {
                                return wsd;
                            }
                        }
                    }
                }
                return "";
            }
        }

        internal string GetWSD(string serialNumber)
        {
            // Local: reads WSD from the warranty key and keeps it only if it is all digits, with
            // no WED check and errors ignored. Remote: GetValue, which tries the full-serial
            // redirect for WSD.
            string value = string.Empty;
            if (string.IsNullOrEmpty(serialNumber) || GetLocalPCSn() == serialNumber)
            {
                RegistryKey key = null;
                try
                {
                    key = Registry.LocalMachine.OpenSubKey(@"Software\" + Wow6432Node + @"MellaDor\HPActiveSupport\HPSF\Warranty");
                    if (key != null)
                    {
                        string wsd = (string)key.GetValue("WSD", "");
                        if (Regex.IsMatch(wsd, @"^[0-9]+$"))
                        {
                            value = wsd;
                        }

                    }
                }
                catch
                {
                }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }
            else
            {
                value = GetValue("WSD", serialNumber);
            }
            return value;
        }








        /// <summary>
        /// OS
        /// </summary>
        public string OS
        {
            get
            {
                // Encodes the operating system as osName.sku.bits.tail. For osName, a major
                // version below 6 gives 0, versions 6.0 to 6.3 give 1 to 4, and anything else
                // gives 5. Bits comes from OSArchitecture. The tail is the ReleaseId value for
                // code 5 and the service pack major version otherwise. Example: version 10.0.x,
                // SKU 48, 64-bit gives 5.48.64. plus the ReleaseId.
                string os = String.Empty;
                try
                {
                    string osSku = "";
                    string osArchitecture = "";
                    string osSP = "";
                    string retVersion = "";
                    // When the query fails, wmiCall returns null, the foreach throws, and the
                    // outer catch leaves an empty string. If several objects are returned, the
                    // last one's values are used.
                    foreach (ManagementObject wmiObject in wmiCall("cimv2", "Select * from Win32_OperatingSystem"))
                    {
                        osSku = wmiObject["OperatingSystemSKU"].ToString();
                        osArchitecture = wmiObject["OSArchitecture"].ToString();
                        osSP = wmiObject["ServicePackMajorVersion"].ToString();
                        retVersion = wmiObject["Version"].ToString();
                    }
                    int osName = 99;
                    int servicePack = 99;
                    int osBits = 99;
                    int skuNumber = 99;
                    // The version reported to the process is used only when the WMI Version string
                    // cannot be split and parsed.
                    int majorNumber = System.Environment.OSVersion.Version.Major;
                    int minorNumber = System.Environment.OSVersion.Version.Minor;
                    try
                    {
                        var verarr = retVersion.Split('.');
                        majorNumber = Convert.ToInt32(verarr[0]);
                        minorNumber = Convert.ToInt32(verarr[1]);
                    }
                    catch (Exception) { }
                    if (majorNumber < 6)
                    {
                        osName = 0;
                    }
                    else if (majorNumber == 6 && minorNumber == 0)
                    {
                        osName = 1;
                    }
                    else if (majorNumber == 6 && minorNumber == 1)
                    {
                        osName = 2;
                    }
                    else if (majorNumber == 6 && minorNumber == 2)
                    {
                        osName = 3;
                    }
                    else if (majorNumber == 6 && minorNumber == 3)
                    {
                        osName = 4;
                    }
                    else
                    {
                        osName = 5;
                    }


                    // 32 is tested first, so a string containing both numbers maps to 32; a string
                    // containing neither leaves 99.
                    if (osArchitecture.Contains("32"))
                    {
                        osBits = 32;
                    }
                    else if (osArchitecture.Contains("64"))
                    {
                        osBits = 64;
                    }
                    else
                    {
                        osBits = 99;
                    }
                    try
                    {
                        servicePack = System.Convert.ToInt32(osSP);
                    }
                    catch
                    {
                        servicePack = 99;
                    }

                    try
                    {
                        skuNumber = System.Convert.ToInt32(osSku);
                    }
                    catch
                    {
                        skuNumber = 99;
                    }


                    // Values that could not be read keep 99 in their slot, so every string built
                    // here has four dot-separated parts.
                    os = osName.ToString() + "." + skuNumber.ToString() + "." + osBits.ToString() + ".";
                    if (osName.ToString().Trim() == "5")
                    {
                        string win10Build = "0";
                        // The ReleaseId default of 0 is used when the value is absent.
                        using (RegistryKey verLocation = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Wow6432Node + @"Microsoft\Windows NT\CurrentVersion"))
                        {
                            if (verLocation != null)
                            {
                                win10Build = verLocation.GetValue("ReleaseId", "0").ToString();
                            }
                        }
                        os += win10Build;
                    }
                    else
                    {
                        os += servicePack.ToString();
                    }

                }
                catch
                {
                }
                return os;
            }
        }




        /// <summary>
        /// OS update mode
        /// </summary>
        public string OSUpdateMode
        {
            get
            {
                // Returned as given by SecCenter.GetOSUpdateStatus, with no try block around it.
                return SecCenter.GetOSUpdateStatus();
            }
        }

        /// <summary>
        /// UAC
        /// </summary>
        public string UAC
        {
            get
            {
                // Returned as given by SecCenter.GetUACStatus, with no try block around it.
                return SecCenter.GetUACStatus();
            }
        }

        /// <summary>
        /// Wifi status
        /// </summary>
        public string WifiStatus
        {
            get
            {
                // Returns 1 when any adapter is a wireless 802.11 interface that is not Down,
                // supports IPv4 and has IPv4 properties. States such as Dormant also pass the
                // status test. No adapters, or any exception, gives 0.
                try
                {
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                    if (adapters == null || adapters.Length < 1)
                    {
                        return "0";
                    }

                    foreach (NetworkInterface n in adapters)
                    {
                        if (n.OperationalStatus != OperationalStatus.Down && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.Supports(NetworkInterfaceComponent.IPv4) && n.GetIPProperties().GetIPv4Properties() != null && n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            return "1";
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "0";
            }
        }

        /// <summary>
        /// Wifi Strength
        /// </summary>
        public string WifiStrength
        {
            get
            {
                string value = "";

                // Reports the signal quality of a connected network that has a non-empty SSID. The
                // break only leaves the inner loop, so with several wireless interfaces a later
                // connected one overwrites the value. The result is empty when nothing is
                // connected or on error.
                try
                {
                    ManagedWlan wlan = new ManagedWlan();
                    if (wlan.OpenHandle())
                    {
                        Wlan.WlanInterfaceInfo[] wlanInfoArr = wlan.EnumInterfaces();
                        if (wlanInfoArr != null && wlanInfoArr.Length >= 1)
                        {
                            foreach (Wlan.WlanInterfaceInfo wlanInfo in wlanInfoArr)
                            {
                                bool error = false;
                                Wlan.WlanAvailableNetwork[] networkArr = wlan.GetAvailableNetworkList(wlanInfo.interfaceGuid, ref error);
                                if (networkArr != null && networkArr.Length >= 1)
                                {
                                    foreach (Wlan.WlanAvailableNetwork network in networkArr)
                                    {
                                        if (!string.IsNullOrEmpty(ManagedWlan.GetStringForSSID(network.dot11Ssid).Replace("\0", "")) && (network.flags & Wlan.WlanAvailableNetworkFlags.Connected) == Wlan.WlanAvailableNetworkFlags.Connected)
                                        {

                                            uint strength = network.wlanSignalQuality;
                                            value = strength.ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    wlan.CloseHandle();
                }
                catch (Exception)
                {
                }
                return value;
            }
        }

        /// <summary>
        /// Bluetooth status
        /// </summary>
        public string BluetoothStatus
        {
            get
            {
                // First source: a State value of 1 under the Bluetooth service's parameters. The
                // (int) cast needs a DWORD and sits outside the try. Second source: any network
                // adapter whose connection name contains bluetooth in any case. Otherwise the
                // result is 0.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\bthserv\Parameters\BluetoothControlPanelTasks");
                if (key != null)
                {
                    object value = key.GetValue("State");
                    key.Close();
                    if (value != null && (int)value == 1)
                    {
                        return "1";
                    }
                }

                try
                {

                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL"));
                    foreach (ManagementObject netAdp in searcher.Get())
                    {
                        var value = (string)netAdp["NetConnectionId"];
                        if (value.ToLowerInvariant().Contains("bluetooth"))
                        {
                            return "1";
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "0";
            }
        }







        /// <summary>
        /// Hard disk usage
        /// </summary>
        public string HDUsage
        {
            get
            {

                // Totals size and free space over ready fixed drives, then reports the scaled
                // total and the used percentage as size-percent. Example: 536870912000 bytes with
                // a quarter free gives 500GB-75. The percentage uses integer division and
                // truncates.
                try
                {
                    long mMax = 0;
                    long mFree = 0;
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo d in allDrives)
                    {
                        // Network, removable and not-ready drives are left out of both totals.
                        if (d.IsReady && d.DriveType == DriveType.Fixed)
                        {
                            mMax += d.TotalSize;
                            mFree += d.TotalFreeSpace;
                        }
                    }
                    // Guards the division: with no fixed drives, usage is 0 and the result is
                    // 0B-0.
                    long usage = mMax != 0 ? (mMax - mFree) * 100 / mMax : 0;


                    string[] suffix = { "B", "KB", "MB", "GB", "TB" };
                    double res = mMax;
                    int i = 0;
                    for (; i < suffix.Length && mMax >= 1024; i++, mMax /= 1024)
                    {
                        res = mMax / 1024.0;
                    }

                    return string.Format("{0:0}{1}-{2:0}", res, suffix[i], usage);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Hard disk smart status, comma separated per disk
        /// </summary>
        public string HDSmartStatus
        {
            get
            {
                // Lists the WMI Status of each disk drive that has a non-empty Model, comma
                // separated in enumeration order, with NA when Status is null, giving for example
                // OK,NA. A query error keeps the disks already listed.
                string status = string.Empty;

                StringBuilder sb = new StringBuilder();
                try
                {
                    ManagementObjectSearcher search = new ManagementObjectSearcher("Select * from Win32_Diskdrive");
                    foreach (ManagementObject wmiObject in search.Get())
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In HDSmartStatus, model is:" + (wmiObject["Model"] == null ? "" : wmiObject["Model"].ToString()));
                            DebugLog.LogDebugMessage("In HDSmartStatus, Status is:" + (wmiObject["Status"] == null ? "" : wmiObject["Status"].ToString()));
                        }
                        object o = wmiObject["Model"];
                        if (o != null && !string.IsNullOrEmpty(o.ToString()))
                        {
                            sb.Append("," + (wmiObject["Status"] == null ? "NA" : wmiObject["Status"].ToString()));
                        }
                    }
                    search.Dispose();
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in HDSmartStatus:" + e.ToString());
                    }
                }
                string temp = sb.ToString();
                // Strips the leading comma; with no disks the status stays empty.
                if (temp.Length > 1)
                {
                    status = temp.Substring(1);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("At last, the HDSmartStatus is:" + status);
                }
                return status;
            }
        }

        /// <summary>
        /// Has media
        /// </summary>
        public string RcvrMedia
        {
            get
            {
                // Reports 1 when a marker file exists in System32. Otherwise it reports 1 when the
                // MediaCreated entry in the RMCreator section of an INI file under Program Files
                // reads yes in any case. In every other case, and on error, it reports 0.
                string rm = "0";
                try
                {
                    if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\Rebecca.dat")))
                    {
                        rm = "1";
                    }
                    else
                    {
                        #region NotUseReg
                        // Uses the x86 Program Files folder when Set64BitPath detects a 64-bit
                        // system; otherwise it uses the ProgramFiles folder with any " (x86)" part
                        // removed.
                        string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                        if (string.IsNullOrEmpty(Set64BitPath()))
                        {
                            pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                            if (pf.IndexOf(" (x86)") > 0)
                            {
                                pf = pf.Replace(" (x86)", "");
                            }
                        }
                        string iniFile = Path.Combine(pf, @"MellaDor\Recovery\RM.ini");

                        if (File.Exists(iniFile))
                        {
                            // A 128-character buffer receives the entry, and the text is taken up
                            // to the first null character, so longer values arrive cut short.
                            string value = new string(' ', 128);
                            GetPrivateProfileString("RMCreator", "MediaCreated", "", value, 128, iniFile);
                            if (!string.IsNullOrEmpty(value))
                            {
                                string mc = value.Split('\0')[0];
                                if (!string.IsNullOrEmpty(mc))
                                {
                                    if (mc.ToLowerInvariant() == "yes")
                                    {
                                        rm = "1";
                                    }
                                }
                            }
                        }


                        #endregion
                    }
                }
                catch (Exception)
                {
                }
                return rm;
            }
        }



        /// <summary>
        /// Recovery partition label
        /// </summary>
        public string RcvrPart
        {
            get
            {
                // Returns 1 for the first volume whose label contains RECOVERY or equals
                // FACTORY_IMAGE, ignoring case; otherwise, or on error, 0.
                try
                {
                    var win32Vol = new ManagementObjectSearcher("Select * from Win32_Volume");
                    foreach (ManagementObject obj in win32Vol.Get())
                    {
                        string label = (string)obj["Label"];
                        if (!string.IsNullOrEmpty(label))
                        {
                            if (label.ToUpper().Contains("RECOVERY") || label.ToUpper() == "FACTORY_IMAGE")
                            {
                                return "1";
                            }
                        }
                    }

                    win32Vol.Dispose();
                }
                catch (Exception)
                {
                }

                return "0";
            }
        }

        /// <summary>
        /// Returns the TotalImpressions number from ProductUsageDyn.xml under the common log path:
        /// Devices\ for the local machine, Devices\&lt;serial&gt;\ for any other device. Both
        /// namespace prefixes must be registered for the XPath to match. A missing file or node, or
        /// any exception, gives 0.
        /// </summary>
        public string Getpcount(string SerialNumber)
        {
            int counter = 0;
            try
            {
                string logPath = IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke("HP.SupportFramework.Common", "HP.SupportFramework.Common.AppProperties.SupportAssistantCommon", "CommonLogPath").ToString();
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                string pugdynFilePath = string.Empty;
                if (string.IsNullOrEmpty(SerialNumber) || GetLocalPCSn() == SerialNumber)
                {
                    pugdynFilePath = logPath + @"Devices\ProductUsageDyn.xml";
                }
                else
                {
                    pugdynFilePath = logPath + @"Devices\" + SerialNumber + @"\ProductUsageDyn.xml";
                }

                if (!string.IsNullOrEmpty(pugdynFilePath) && System.IO.File.Exists(pugdynFilePath))
                {
                    xdoc.Load(pugdynFilePath);
                    var nsmagr = new XmlNamespaceManager(xdoc.NameTable);
                    nsmagr.AddNamespace("pudyn", "http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11");
                    nsmagr.AddNamespace("dd", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");
                    XmlNodeList list = xdoc.SelectNodes(@"pudyn:ProductUsageDyn/pudyn:PrinterSubunit/dd:TotalImpressions", nsmagr);
                    if (list != null && list.Count > 0)
                    {
                        // TryParse sets 0 on failure, so a non-numeric value also gives 0.
                        Int32.TryParse(list[0].InnerText, out counter);
                    }
                }
            }
            catch (Exception e)
            {

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Throw exception when Try to get the pcount information:" + Environment.NewLine + e.ToString());
                }
            }
            return counter.ToString();
        }


        /// <summary>
        /// Guide session id
        /// </summary>
        public string dguidesession
        {
            get
            {
                // Reads dguidesession<n> for the current session number n from the per-user guide
                // key. A negative or missing number gives empty.
                int s = SessionNumber;
                if (s < 0)
                {
                    return "";
                }

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide"))
                {
                    if (key != null)
                    {
                        return (string)key.GetValue("dguidesession" + s, "");
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Guide title
        /// </summary>
        public string guidetitle
        {
            get
            {
                // Same lookup as dguidesession, for the guidetitle<n> value.
                int s = SessionNumber;
                if (s < 0)
                {
                    return "";
                }

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide"))
                {
                    if (key != null)
                    {
                        return (string)key.GetValue("guidetitle" + s, "");
                    }
                }

                return "";
            }
        }



        private string GetGuideSessions()
        {
            // Emits up to five of the most recent guide sessions, newest first, renumbered from 0.
            // Example: session number 7 reads entries 7, 6, 5, 4 and 3 as guidesession0 to
            // guidesession4, each followed by its guidetitle pair; session number 1 yields two
            // pairs.
            int s = SessionNumber;
            if (s < 0)
            {
                return "";
            }
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide");
            if (key == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            // i walks back from the current number and j counts output slots; the loop stops at i
            // below 0 or after five entries.
            for (int i = s, j = 0; i >= 0 && j < 5; i--, j++)
            {
                string guideSession = (string)key.GetValue("dguidesession" + i, "");
                string guideTitle = (string)key.GetValue("guidetitle" + i, "");
                // Entries that are missing still appear with an empty value after the name. '+' is
                // escaped to '#', as in State.
                guideSession = guideSession.Replace('+', '#');
                guideTitle = guideTitle.Replace('+', '#');
                if (j == 0)
                {
                    sb.Append("guidesession" + j.ToString() + "+" + guideSession);
                    sb.Append("|guidetitle" + j.ToString() + "+" + guideTitle);
                }
                else
                {
                    sb.Append("|guidesession" + j.ToString() + "+" + guideSession);
                    sb.Append("|guidetitle" + j.ToString() + "+" + guideTitle);
                }
            }
            key.Close();
            return sb.ToString();
        }

        private int SessionNumber
        {
            get
            {
                // Reads sessionnumber from the per-user guide key, or -1 when the key or value is
                // absent. The (int) cast needs a DWORD; a string value throws to the caller.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Dezide"))
                {
                    if (key != null)
                    {
                        return (int)key.GetValue("sessionnumber", -1);
                    }
                }
                return -1;
            }
        }

        private bool Is64BitSystem
        {
            get
            {
                // Detects 64-bit Windows by checking for notepad.exe in the syswow64 folder, a
                // file-system test that does not depend on the process's own bitness.
                return File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\syswow64\notepad.exe");
            }
        }

        private string Set64BitPath()
        {
            try
            {
                // Returns the Wow6432Node\ fragment for placement after Software\ in HKLM paths on
                // 64-bit systems; otherwise, or on error, it returns an empty string.
                return Is64BitSystem ? @"Wow6432Node\" : "";
            }
            catch
            {
            }
            return "";
        }

        private void LoadProductInfo()
        {
            // Fills the three cached fields. The serial number is taken from SimulateSerial, then
            // SerialNumber in the Devices key, then WMI IdentifyingNumber, then the BIOS
            // SerialNumber. The product name is the WMI Name and the product number is SKUNumber,
            // or SystemSKU from root\wmi when SKUNumber is empty. A field with no source keeps its
            // earlier value.
            RegistryKey key = null;
            try
            {
                var ep = "Software\\" + Set64BitPath() + "MellaDor\\HPActiveSupport\\Devices";
                key = Registry.LocalMachine.OpenSubKey(ep);
                if (key != null)
                {
                    // A non-empty SimulateSerial takes precedence over the real serial.
                    var obj = key.GetValue("SimulateSerial");
                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        _serialNumber = obj.ToString();
                    }
                }
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    // When the Devices key is absent, this read throws into the catch, which logs
                    // it, and the serial then comes from WMI.
                    var obj = key.GetValue("SerialNumber");
                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        _serialNumber = obj.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get SerialNumber with error: " + e.ToString());
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            // This section runs even after a registry failure, so the name and number are still
            // queried.
            ManagementObjectSearcher win32Product = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct");
            try
            {
                foreach (ManagementObject wmiObject in win32Product.Get())
                {
                    if (wmiObject["Name"] != null)
                    {
                        _productName = wmiObject["Name"].ToString();
                    }
                    if (string.IsNullOrEmpty(_serialNumber))
                    {
                        if (wmiObject["IdentifyingNumber"] != null && !string.IsNullOrEmpty(wmiObject["IdentifyingNumber"].ToString()))
                        {
                            _serialNumber = wmiObject["IdentifyingNumber"].ToString();
                        }
                        else
                        {
                            //retrieve Serial number other way
                            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_BIOS");
                            foreach (ManagementObject biosObject in searcher.Get())
                            {
                                // With several BIOS objects, the last one's serial is kept.
                                _serialNumber = biosObject["SerialNumber"].ToString();
                            }
                            searcher.Dispose();
                        }
                    }
                    if (wmiObject["SKUNumber"] != null && !string.IsNullOrEmpty(wmiObject["SKUNumber"].ToString()))
                    {
                        _productNumber = wmiObject["SKUNumber"].ToString();
                    }
                    else
                    {
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\wmi", "Select * from MS_SystemInformation");
                        foreach (ManagementObject systemInformation in searcher.Get())
                        {
                            _productNumber = systemInformation["SystemSKU"].ToString();
                        }
                        searcher.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In PCStateData, Get SerialNumber/ProductName/ProductNumber with error: " + e.ToString());
                }
            }
            finally
            {
                if (win32Product != null)
                {
                    win32Product.Dispose();
                }
            }
        }

        /// <summary>
        /// WMI Call
        /// </summary>
        /// <param name="nSpace"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        private ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            // Runs a WQL query in root\<nSpace> on the local machine and returns the result
            // collection, or null on any exception, which callers that iterate it must handle.
            try
            {
                ManagementScope scopeSpace = new ManagementScope(@"\\localhost\root\" + nSpace);
                ObjectQuery objQuery = new ObjectQuery(query);
                ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(scopeSpace, objQuery);
                return wmiSearcher.Get();
            }
            catch
            {
                return null;
            }
        }
    }
}
