/*
 * Startup order counts: the loader is set up before any framework type is used, and Properties and
 * CurrentDevice are filled before MainWindow is created and reads them.
 */
using System.Windows;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;

namespace DorroNo
{
    /// <summary>
    /// The program: resolves the framework assembly, takes its key=value arguments into Properties, chooses the device, then shows MainWindow
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CommonAssemblyLoader.Initialize(new[] { "HP.SupportFramework.UI.dll" });

            foreach (string arg in e.Args)
            {
                int index = arg.IndexOf('=');
                // Splits at the first '=': "topicID=a=b" stores "a=b" under topicID. Arguments
                // with no '=' or starting with one are skipped, and a repeated key keeps its last
                // value.
                if (index > 0)
                {
                    Properties[arg.Substring(0, index)] = arg.Substring(index + 1);
                }
            }
            // Replaces the text with a bool: "true" in any case gives true, and a missing or other
            // value gives false.
            Properties["BannerNeeded"] = string.Compare(Properties["BannerNeeded"] as string, "True", true) == 0;

            CurrentDevice.Instance.SN = Properties["SN"] as string;
            CurrentDevice.Instance.CurrentDeviceMsgLc = Properties["Lc"] as string;
            CurrentDevice.Instance.CurrentDeviceOnlineMsgGUID = Properties["GUID"] as string;

            new MainWindow().Show();
        }
    }
}
