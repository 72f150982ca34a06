/*
 * Checks how CurrentDevice classifies a serial number against the per-user Devices registry key. A
 * tracked serial counts as remote, and its product number is read from that key. An untracked
 * serial is not remote. A null serial means this PC.
 */
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;
using Xunit;

namespace DorroNo.Tests
{
    public class CurrentDeviceTests
    {
        [Fact]
        public void TrackedSerialNumberIsARemoteDevice()
        {
            const string deviceKey = @"Software\MellaDor\HPSF\Devices\TESTSN123";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(deviceKey))
            {
                key.SetValue("ProductNumber", "X7Q12AV#ABA");
            }
            try
            {
                // CurrentDevice is a shared singleton, so the finally block resets SN to null;
                // otherwise later tests would keep seeing the test serial.
                CurrentDevice.Instance.SN = "TESTSN123";
                Assert.False(CurrentDevice.Instance.IsCurrentPC);
                Assert.True(CurrentDevice.Instance.IsRemoteDevice);
                Assert.Equal("X7Q12AV#ABA", CurrentDevice.Instance.ProductNumber);

                CurrentDevice.Instance.SN = "UNTRACKED";
                Assert.False(CurrentDevice.Instance.IsRemoteDevice);

                CurrentDevice.Instance.SN = null;
                Assert.True(CurrentDevice.Instance.IsCurrentPC);
                Assert.False(CurrentDevice.Instance.IsRemoteDevice);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(deviceKey, false);
                CurrentDevice.Instance.SN = null;
            }
        }
    }
}
