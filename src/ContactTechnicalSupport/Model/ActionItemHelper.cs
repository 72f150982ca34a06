using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Reads the framework's action items
    /// </summary>
    internal static class ActionItemHelper
    {
        /// <summary>
        /// Number of updates the framework's last active check found (HPHC ActiveCheckCount); empty when not known
        /// </summary>
        internal static string GetActiveCheckCount()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + IXVEVO.SupportFramework.Common.AppProperties.SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPHC"))
            {
                string count = key == null ? string.Empty : Convert.ToString(key.GetValue("ActiveCheckCount", ""));
                return Regex.IsMatch(count, @"^[0-9]+$") ? count : string.Empty;
            }
        }
    }
}
