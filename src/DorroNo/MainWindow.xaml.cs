/*
 * Picks what to show from the startup properties and drives the WinForms WebBrowser held by
 * BrowserWindow. Error and no-internet messages are not drawn at once: they are stored in _overlay
 * and shown once a blank page finishes loading. TryAgain hides the message and runs ShowContent
 * again, and _historyMove lets back and forward navigation bypass the history recording done on
 * Navigating.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace DorroNo
{
    /// <summary>
    /// The main window: a title line over the content area on which BrowserWindow shows the content
    /// </summary>
    public partial class MainWindow : Window
    {
        private BrowserWindow _browser;
        private string _topicID;
        private bool _historyMove;
        /// <summary>
        /// Set only by ShowOverlay and cleared by TryAgain; while it is set, every finished
        /// document shows the message instead of ending the load animation.
        /// </summary>
        private Action<bool> _overlay;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        public string ResourceTitle
        {
            get { return titleText.Text; }
            set { titleText.Text = value; Title = value; }
        }

        public void ActiveWindow()
        {
            titleText.Opacity = 1;
        }

        public void DeactiveWindow()
        {
            titleText.Opacity = 0.5;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _topicID = (string)Application.Current.Properties["topicID"];
            _browser = new BrowserWindow(contentArea, _topicID == "online");
            _browser.WebBrowser.ObjectForScripting = new ScriptInterface();
            // Back and forward reuse a URL that is already in history, so the flag stops the
            // Navigating handler below from recording it again as a new entry.
            _browser.OnClickBack = _browser.OnClickForward = uri => { _historyMove = true; _browser.WebBrowser.Navigate(uri); };
            _browser.WebBrowser.Navigating += (s, args) =>
            {
                // about:blank is loaded for overlays and when DocumentText is set, so it is kept
                // out of history. The flag is cleared after every navigation, so it covers only
                // the one started by a back or forward click.
                if (!_historyMove && args.Url.ToString() != "about:blank")
                {
                    _browser.Navigator.NavigateToNew(args.Url.ToString());
                }
                _historyMove = false;
            };
            _browser.WebBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
            UCErrorMessage.TryAgainUIEvent += TryAgain;
            UCNoInternet.TryAgainUIEvent += TryAgain;
            SizeChanged += (s, args) => _browser.OnSizeLocationChanged();
            LocationChanged += (s, args) => _browser.OnSizeLocationChanged();
            StateChanged += (s, args) => _browser.OnMaximize();
            Closed += (s, args) => { if (!string.IsNullOrEmpty(_topicID)) { S3DownloadHelper.Instance.SendIISReport(); } };
            ShowContent();
        }

        /// <summary>
        /// Shows the guide, online message, MAML message file or page the arguments name
        /// </summary>
        private void ShowContent()
        {
            string guideID = (string)Application.Current.Properties["guideID"];
            // A guideID wins over any topicID. A null or empty topicID with no guideID leaves the
            // browser as it is.
            if (!string.IsNullOrEmpty(guideID))
            {
                _browser.WebBrowser.Navigate(csSettings.DezideServerUrl + "/" + guideID);
            }
            else if (_topicID == "online")
            {
                S3DownloadHelper s3 = S3DownloadHelper.Instance;
                s3.DeserializeJsonFile();
                string url = s3.GetIndexUrl(CurrentDevice.Instance.CurrentDeviceOnlineMsgGUID, CurrentDevice.Instance.CurrentDeviceMsgLc);
                s3.NavigateStartTime = DateTime.Now;
                // The HEAD request runs on its own thread while ServerFileExists checks the same
                // URL on this one, so the choice of page does not wait for that thread.
                new Thread(() => s3.HtmlHeadRequest(url)).Start();
                if (s3.ServerFileExists(url))
                {
                    s3.Result = "1";
                    _browser.WebBrowser.Navigate(url);
                }
                else
                {
                    ShowOverlay(_browser.ShowNoInternetMessage);
                }
            }
            else if (_topicID != null && _topicID.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(_topicID))
                {
                    // The file path is recorded as a history entry first, because the parsed text
                    // is shown through about:blank, which the Navigating handler skips.
                    _browser.Navigator.NavigateToNew(_topicID);
                    _browser.WebBrowser.DocumentText = new MAMLParser().ParseXML(_topicID);
                }
                else
                {
                    ShowOverlay(show => { csSettings.FileFound = false; _browser.ShowErrorMessage(show); });
                }
            }
            else if (!string.IsNullOrEmpty(_topicID))
            {
                _browser.WebBrowser.Navigate(_topicID);
            }
        }

        /// <summary>
        /// Loads a blank page so that the browser window shows, then the overlay over it
        /// </summary>
        private void ShowOverlay(Action<bool> overlay)
        {
            _overlay = overlay;
            _browser.WebBrowser.Navigate("about:blank");
        }

        private void WebBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Returning here skips HideAnimation and the load-end time, so the blank overlay page
            // is not counted as loaded content.
            if (_overlay != null)
            {
                _overlay(true);
                return;
            }
            _browser.HideAnimation();
            S3DownloadHelper.Instance.HtmlLoadEnd = DateTime.Now;
        }

        private void TryAgain(object sender, EventArgs e)
        {
            // Calls _overlay without a null check, so the try-again events must come only after
            // ShowOverlay has stored an action; passing false hides the message before the content
            // is tried again.
            _overlay(false);
            _overlay = null;
            S3DownloadHelper.Instance.Attempt++;
            ShowContent();
        }
    }
}
