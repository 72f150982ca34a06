/*
 * Both figures come from SumOf, which adds up a numeric property over every WMI row a query
 * returns, and then from ToGB, which turns the byte total into whole gigabytes.
 */
using System;
using System.Management;
using IXVEVO.SupportFramework.Common.Utilities;

namespace DorroNo
{
    /// <summary>
    /// Memory of this PC, read through WMI
    /// </summary>
    internal class SystemInfor
    {
        /// <summary>
        /// Installed memory, i.e. "8 GB"
        /// </summary>
        public string GetInstalledMemory()
        {
            return ToGB(SumOf("SELECT Capacity FROM Win32_PhysicalMemory", "Capacity"));
        }

        /// <summary>
        /// Most memory the PC takes, i.e. "16 GB"
        /// </summary>
        public string GetMaxCapacity()
        {
            // MaxCapacity is in kilobytes
            return ToGB(SumOf("SELECT MaxCapacity FROM Win32_PhysicalMemoryArray", "MaxCapacity") * 1024);
        }

        private static string ToGB(ulong bytes)
        {
            // Integer division rounds down: 17179869184 bytes gives "16 GB", and 12 GiB minus one
            // byte gives "11 GB". A zero total, including one from a failed query, gives an empty
            // string.
            return bytes == 0 ? string.Empty : (bytes / (1024UL * 1024 * 1024)).ToString() + " GB";
        }

        private static ulong SumOf(string query, string property)
        {
            ulong sum = 0;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        // Rows for several modules or arrays are added together, and
                        // Convert.ToUInt64 turns a null property into 0. If the query throws
                        // partway through, the partial sum is returned.
                        sum += Convert.ToUInt64(item[property]);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SystemInfor::SumOf: error: " + ex.Message);
                }
            }
            return sum;
        }
    }
}
