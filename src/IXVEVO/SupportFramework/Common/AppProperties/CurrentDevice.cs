using System;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    /// <summary>
    /// The device whose content is shown, chosen at start; an empty serial number is this PC
    /// </summary>
    public class CurrentDevice
    {
        private static readonly CurrentDevice _instance = new CurrentDevice();

        private CurrentDevice()
        {
        }

        public static CurrentDevice Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Serial number of the device
        /// </summary>
        public string SN { get; set; }

        public string CurrentDeviceMsgOnlineTopic { get; set; }

        /// <summary>
        /// Locale of the device's online message
        /// </summary>
        public string CurrentDeviceMsgLc { get; set; }

        public string CurrentDeviceOnlineMsgGUID { get; set; }

        /// <summary>
        /// True when no serial number is given or it is this PC's own
        /// </summary>
        public bool IsCurrentPC
        {
            get
            {
                return string.IsNullOrEmpty(SN) || string.Compare(SN, ReadValue(DevicesKey, "SerialNumber"), true) == 0;
            }
        }

        /// <summary>
        /// True when the device is tracked under the user's devices
        /// </summary>
        public bool IsRemoteDevice
        {
            get
            {
                if (IsCurrentPC)
                {
                    return false;
                }

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + SN))
                {
                    return key != null;
                }
            }
        }

        public string ProductNumber
        {
            get
            {
                return GetValue("ProductNumber");
            }
        }

        public string ProductLine
        {
            get
            {
                return GetValue("ProductLine");
            }
        }

        public string ProductType
        {
            get
            {
                return GetValue("ProductType");
            }
        }

        public string ProductLineGroup
        {
            get
            {
                return GetValue("ProductLineGroup");
            }
        }

        private static string DevicesKey
        {
            get
            {
                return @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\Devices";
            }
        }

        /// <summary>
        /// Reads a value of the device from the framework's Devices key, then from the user's
        /// </summary>
        private string GetValue(string name)
        {
            string value = ReadValue(DevicesKey + (IsCurrentPC ? "" : @"\" + SN), name);
            if (string.IsNullOrEmpty(value) && !IsCurrentPC)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MellaDor\HPSF\Devices\" + SN))
                {
                    value = key == null ? string.Empty : Convert.ToString(key.GetValue(name, ""));
                }
            }
            return value;
        }

        private static string ReadValue(string localMachineKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(localMachineKey))
            {
                return key == null ? string.Empty : Convert.ToString(key.GetValue(name, ""));
            }
        }
    }
}
