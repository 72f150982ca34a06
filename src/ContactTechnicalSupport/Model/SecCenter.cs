using System;
using Microsoft.Win32;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Reads the Windows security settings reported in the state data
    /// </summary>
    internal static class SecCenter
    {
        /// <summary>
        /// The Windows Update AUOptions (policy first, then the user's choice); empty when not set
        /// </summary>
        internal static string GetOSUpdateStatus()
        {
            string status = ReadValue(@"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "AUOptions");
            return string.IsNullOrEmpty(status) ? ReadValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", "AUOptions") : status;
        }

        /// <summary>
        /// "1" when User Account Control is on, "0" when off, empty when not known
        /// </summary>
        internal static string GetUACStatus()
        {
            return ReadValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA");
        }

        private static string ReadValue(string keyPath, string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    return key == null ? string.Empty : Convert.ToString(key.GetValue(name, ""));
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
