/*
 * Exposes methods that page script calls as window.external.Name(...); ComVisible is required for
 * an object set as the WebBrowser's ObjectForScripting. Each method passes its arguments on to
 * StateData, NanoHeal or csSettings.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace DorroNo
{
    /// <summary>
    /// The calls the shown page makes through window.external
    /// </summary>
    [ComVisible(true)]
    public class ScriptInterface
    {
        public void SaveGuideTitle(string title)
        {
            StateData.SaveGuideTitle(title);
        }

        public void SaveDCSession(string dcsession)
        {
            StateData.SaveDCSession(dcsession);
            // The session ID is stored in the application properties before the state data upload
            // starts.
            Application.Current.Properties["dezideDCSessionID"] = dcsession;
            new StateData().UploadStateData();
        }

        public bool SaveGuideSession(string dguidesession)
        {
            return StateData.SaveGuideSession(dguidesession);
        }

        public void SendIISLog(string feedbackOption, string result, string details)
        {
            new NanoHeal().SendIISLog(feedbackOption, result, details);
        }

        public void LaunchCustomerFeedback(string context)
        {
            new csSettings().loadHPCustomerFeedback(context);
        }
    }
}
