/*
 * Offline panel that binds to its own properties and shows a translated not-connected message.
 * When the machine-type flag in SupportAssistantCommon is set and a bundled network-check
 * executable exists and passes a signature check, the message is split so that the tool's name can
 * appear as a link. Try again raises a static event for the host, then disables its button for
 * four seconds with a reused System.Timers.Timer whose callback re-enables it on the UI thread.
 * Close and launching the tool both end the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.IO;
using DorroNo.Commands;
using IXVEVO.SupportFramework.UI.Controls;
using IXVEVO.SupportFramework.Common.AppProperties;
using System.Diagnostics;
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Localization;

namespace DorroNo
{
    /// <summary>
    /// Interaction logic for UCNoInternet.xaml
    /// </summary>
    public partial class UCNoInternet : UserControl
    {
        #region Fields
        private RelayCommand _LaunchHPNCCommand;
        private string _errorMsg = string.Empty;
        private bool _showHPNCLink;
        private RelayCommand _closeCommand;
        private RelayCommand _tryAgainCommand;
        private System.Timers.Timer _timer;
        #endregion

        #region Constructor
        public UCNoInternet()
        {
            InitializeComponent();

            this.DataContext = this;
        }
        #endregion

        #region Properties
        public string ErrorMsg
        {
            get
            {
                // The message is cached once it is non-empty; an empty translation is requested
                // again on every read.
                if (string.IsNullOrEmpty(_errorMsg))
                {
                    _errorMsg = Translations.Instance.GetTranslationFromKey("GLB_Not_Connected");
                }

                return _errorMsg;
            }
        }

        public string BeforeHPNC
        {
            get
            {
                if (!string.IsNullOrEmpty(ErrorMsg))
                {
                    // Splits ErrorMsg around a fixed marker phrase. For a message "A<marker>B",
                    // this returns "A" and AfterHPNC returns "B". If the marker is absent, this
                    // returns the whole message and AfterHPNC returns empty, so the two parts
                    // still rebuild the text.
                    int index = ErrorMsg.IndexOf("HP Network Check");
                    if (index < 0)
                    {
                        return ErrorMsg;
                    }

                    return ErrorMsg.Substring(0, index);
                }

                return string.Empty;
            }
        }

        public string AfterHPNC
        {
            get
            {
                if (!string.IsNullOrEmpty(ErrorMsg))
                {
                    int index = ErrorMsg.IndexOf("HP Network Check");
                    if (index < 0)
                    {
                        return string.Empty;
                    }

                    // Skips past the marker by its length, so both properties must search for the
                    // same literal.
                    return ErrorMsg.Substring(index + "HP Network Check".Length);
                }

                return string.Empty;
            }
        }

        public string NoInternetTitle
        {
            get
            {
                return Translations.Instance.GetTranslationFromKey("CON_Exception_noInternetTitle");
            }
        }

        public bool ShowHPNCLink
        {
            get
            {
                // Recomputed on every read, so the flag, the file and its signature are checked
                // each time a binding asks.
                _showHPNCLink = SupportAssistantCommon.IsHPMachine
                    && File.Exists(SupportAssistantCommon.MainAppPath + @"Resources\HPNetworkCheck\HPNetworkCheck.exe")
                    && WinTrust.VerifyHPSignature(SupportAssistantCommon.MainAppPath + @"Resources\HPNetworkCheck\HPNetworkCheck.exe");

                return _showHPNCLink;
            }
        }

        public bool ShowErrorMsgWithoutHPNCLink
        {
            get
            {
                // Exact inverse of ShowHPNCLink, so a binding can show the plain message whenever
                // the link is hidden.
                return !ShowHPNCLink;
            }
        }

        public string TryAgainTxt
        {
            get
            {
                return Translation.GetLocalizedStr("GLB_TryAgain", "Try again", true);
            }
        }

        public string CloseTxt
        {
            get
            {
                return Translation.GetLocalizedStr("GLB_Close", "Close", true);
            }
        }

        public ICommand LaunchHPNCCommand
        {
            get
            {
                if (_LaunchHPNCCommand == null)
                {
                    _LaunchHPNCCommand = new RelayCommand(param =>
                    {
                        LaunchHPNC();
                    });
                }

                return _LaunchHPNCCommand;
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(param =>
                    {
                        OnRequestWindowClose();
                    });
                }

                return _closeCommand;
            }
        }

        public RelayCommand TryAgainCommand
        {
            get
            {
                if (_tryAgainCommand == null)
                {
                    _tryAgainCommand = new RelayCommand(param =>
                    {
                        OnRequestTryAgain();
                    });
                }

                return _tryAgainCommand;
            }
        }
        #endregion

        #region Actions
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Elapsed fires on a thread-pool thread, so the button must be re-enabled through
                // the Dispatcher.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    this.btnTryAgain.IsEnabled = true;
                }));

                // OnRequestTryAgain attaches a fresh handler on each retry while the timer
                // instance is reused. Detaching the handler here keeps the callback from running
                // more than once per tick.
                _timer.Elapsed -= new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                _timer.Stop();
            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error in _timer_Elapsed: " + ex.Message, DebugLog.IndentType.Level0);
            }
            finally
            {
                // Stop also runs here so that the timer, which repeats by default, does not keep
                // firing if the dispatcher call throws.
                if (_timer != null)
                {
                    _timer.Stop();
                }
            }
        }

        void OnRequestWindowClose()
        {
            Environment.Exit(0);
        }

        static public event EventHandler TryAgainUIEvent;

        void OnRequestTryAgain()
        {
            if (TryAgainUIEvent != null)
            {
                TryAgainUIEvent(null, null);
            }

            #region check internet connection
            // Created once and reused by later retries.
            if (_timer == null)
            {
                //set 4 second interval
                _timer = new System.Timers.Timer(4000);
            }

            // The button stays disabled until the timer fires, which keeps a second handler from
            // being attached while one is pending.
            this.btnTryAgain.IsEnabled = false;

            _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
            _timer.Start();
            #endregion
        }

        void LaunchHPNC()
        {
            // Same three conditions as ShowHPNCLink, checked again when the command runs; if any
            // of them fails, nothing happens.
            if (File.Exists(SupportAssistantCommon.MainAppPath + @"Resources\HPNetworkCheck\HPNetworkCheck.exe")
                && WinTrust.VerifyHPSignature(SupportAssistantCommon.MainAppPath + @"Resources\HPNetworkCheck\HPNetworkCheck.exe")
                && SupportAssistantCommon.IsHPMachine)
            {
                //run HPNC
                ProcessStartInfo proc = new ProcessStartInfo();
                proc.FileName = SupportAssistantCommon.MainAppPath + @"Resources\HPNetworkCheck\HPNetworkCheck.exe";
                proc.Arguments = "/p 80";

                Process.Start(proc);

                //this UI runs in its own process, which must be ended
                Environment.Exit(0);
            }
        }
        #endregion
    }
}
