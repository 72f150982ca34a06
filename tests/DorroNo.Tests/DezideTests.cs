/*
 * Exercises StateData's guide-session records and csSettings' server lookup against real registry
 * keys, removing each key afterwards. The first test expects an empty guide session to be refused
 * without creating the Dezide key. It also expects each saved session to store its DC session,
 * guide title and guide session under one shared index, with sessionnumber holding the last index
 * written. The second test expects DezideServerUrl to return the HPSATest DezideServer value.
 */
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;
using Xunit;

namespace DorroNo.Tests
{
    public class DezideTests
    {
        private const string DezideKey = @"Software\MellaDor\HPSF\Dezide";

        [Fact]
        public void GuideSessionsAreNumberedInTheRegistry()
        {
            // Deleting first, with throwOnMissingSubKey false, starts the numbering from an empty
            // key, so the assertions can name index 0 and 1.
            Registry.CurrentUser.DeleteSubKeyTree(DezideKey, false);
            try
            {
                Assert.False(StateData.SaveGuideSession(""));
                Assert.Null(Registry.CurrentUser.OpenSubKey(DezideKey));

                StateData.SaveDCSession("dc-1");
                StateData.SaveGuideTitle("No sound");
                Assert.True(StateData.SaveGuideSession("guide-1"));
                StateData.SaveDCSession("dc-2");
                Assert.True(StateData.SaveGuideSession("guide-2"));

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DezideKey))
                {
                    // the first session is numbered 0
                    Assert.Equal(1, key.GetValue("sessionnumber"));
                    Assert.Equal("No sound", key.GetValue("guidetitle0"));
                    Assert.Equal("dc-1", key.GetValue("dcsession0"));
                    Assert.Equal("guide-1", key.GetValue("dguidesession0"));
                    Assert.Equal("dc-2", key.GetValue("dcsession1"));
                    Assert.Equal("guide-2", key.GetValue("dguidesession1"));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(DezideKey, false);
            }
        }

        [Fact]
        public void DezideServerFollowsTheTestSetting()
        {
            // Set64BitPath adds Wow6432Node\ on a 64-bit OS, matching the path the settings lookup
            // is expected to read.
            string testKey = @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSATest";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(testKey))
            {
                key.SetValue("DezideServer", "http://127.0.0.1:8123/dezide");
            }
            try
            {
                Assert.Equal("http://127.0.0.1:8123/dezide", csSettings.DezideServerUrl);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(testKey, false);
            }
        }
    }
}
