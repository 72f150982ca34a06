/*
 * Hosts a Windows Forms web browser inside a WPF window that sits over an element of the main
 * window, fills specially marked elements of each loaded page with device and system values, and
 * runs library methods when marked page elements are clicked. The constructor wires the browser
 * events and a registry monitor. Navigated shows the window once the main window is visible and
 * updates the back/forward glyphs and the banner. DocumentCompleted sets the main window title,
 * fills the page attributes, sets pageLoaded and positions the window. Positioning does nothing
 * until the first document has completed, and the owner is expected to call it again on resize or
 * move.
 */
using ContactTechnicalSupport.Model;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DorroNo
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : Window
    {
        #region Definition
        /// <summary>
        /// Element whose top-left corner, translated into owner coordinates and then into screen
        /// pixels, becomes this window's screen position in OnSizeLocationChanged.
        /// </summary>
        private FrameworkElement _placementTarget = null;
        /// <summary>
        /// Window that contains the placement target; it becomes Owner once visible and receives
        /// activation changes. It is null when the target is not in a window, and ShowAndSetWindow
        /// then does nothing.
        /// </summary>
        private MainWindow _mainWin;
        /// <summary>
        /// Set by the first completed document and never cleared; until then OnSizeLocationChanged
        /// and OnMaximize return without moving the window.
        /// </summary>
        private bool pageLoaded = false;
        /// <summary>
        /// Holds the constructor's showBackAndForward flag; when true, LoadAttributes is skipped on
        /// every document load.
        /// </summary>
        private bool _fromOnLinePage = false;
        /// <summary>
        /// Only read here: CanGoBack/CanGoForward drive the glyphs, and GetBackUri/GetForwardUri
        /// feed the click callbacks. This class never adds entries.
        /// </summary>
        private NavigationController _navigator = new NavigationController();
        /// <summary>
        /// Modal overlay shown while a library method runs in the background; closed from the
        /// worker's completion handler.
        /// </summary>
        private FeedbackWindow _waitOverlayWin;
        /// <summary>
        /// Looked up when the window is first shown. Its ScaleY, clamped to 0.6..1.5, scales the
        /// 77-unit height deduction in positioning.
        /// </summary>
        private ScaleTransform winScaleTransform = null;
        /// <summary>
        /// Created lazily by StateData and then reused for the life of the window.
        /// </summary>
        private PCStateData _stateData = null;

        /// <summary>
        /// Receives a non-empty URI from the navigator. The back and forward buttons do nothing
        /// while no handler is assigned.
        /// </summary>
        public Action<string> OnClickBack;
        public Action<string> OnClickForward;
        

        /// <summary>
        /// Cached banner decision: null means not yet computed. Navigated sets it to false after
        /// showing the banner, so the banner appears at most once per window.
        /// </summary>
        private bool? _showBanner;
        #endregion

        public System.Windows.Forms.WebBrowser WebBrowser
        {
            get
            {
                return wbMain;
            }
        }

        public NavigationController Navigator
        {
            get
            {
                return _navigator;
            }
        }

        #region Construcotr
        public BrowserWindow(FrameworkElement placementTarget, bool showBackAndForward)
        {
            InitializeComponent();

            this._fromOnLinePage = showBackAndForward;

            _placementTarget = placementTarget;
            Window win = Window.GetWindow(placementTarget);
            // Navigated fires before DocumentCompleted for each navigation, so the window can be
            // shown before the page content has finished loading.
            wbMain.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(wb_LoadCompleted);
            wbMain.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(wbMain_Navigated);
            this.Activated += new EventHandler(BrowserWindow_Activated);
            this.Deactivated += new EventHandler(BrowserWindow_Deactivated);

            // Stops script errors on loaded pages from raising dialogs.
            wbMain.ScriptErrorsSuppressed = true;
            btnBack.ToolTip = Translation.GetDefectCodeTranslationFor("DorroNo_GoBack");
            this.canvasBack.ToolTip = Translation.GetDefectCodeTranslationFor("DorroNo_GoBack");
            btnForward.ToolTip = Translation.GetDefectCodeTranslationFor("DorroNo_GoForward");
            this.canvasForward.ToolTip = Translation.GetDefectCodeTranslationFor("DorroNo_GoForward");
            // Without the navigation buttons, the browser host takes rows 0 to 2. Navigated later
            // moves it to row 1 with span 2 if the banner is shown.
            if (!showBackAndForward)
            {
                btnBack.Visibility = Visibility.Hidden;
                this.canvasBack.Visibility = Visibility.Hidden;
                btnForward.Visibility = Visibility.Hidden;
                this.canvasForward.Visibility = Visibility.Hidden;
                wbMainHost.SetValue(Grid.RowProperty, 0);
                wbMainHost.SetValue(Grid.RowSpanProperty, 3); 
            }
            // A cast of a null window yields null, and the null check in ShowAndSetWindow then
            // keeps the window hidden.
            _mainWin = (MainWindow)win;
            AddRegMonHandler();
        }

        private void AddRegMonHandler()
        {
            // Watches the current user's geographic location key. Each change pushes the new
            // country code into the loaded page through OnCountryLocationChanged.
            RegistryMonitor monitor = new RegistryMonitor(RegistryHive.CurrentUser, @"Control Panel\International\Geo");
            monitor.RegChanged += OnCountryLocationChanged;
            monitor.Start();
        }
        #endregion

        #region UI
        /// <summary>
        /// Showing the error panel hides the browser, the wait animation and the no-internet panel,
        /// so only one is visible. Hiding it brings back the wait animation but not the browser
        /// host, which stays hidden until HideAnimation.
        /// </summary>
        public void ShowErrorMessage(bool show)
        {
            if (show)
            {
                this.UCErrorMessage.Visibility = Visibility.Visible;
                wbMainHost.Visibility = Visibility.Hidden;
                WaitAnimation.Visibility = Visibility.Hidden;
                this.UCNoInternet.Visibility = Visibility.Hidden;
            }
            else
            {
                this.UCErrorMessage.Visibility = Visibility.Hidden;
                WaitAnimation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Mirrors ShowErrorMessage for the no-internet panel: showing it hides the other three.
        /// Hiding it restores only the wait animation.
        /// </summary>
        public void ShowNoInternetMessage(bool show)
        {
            if (show)
            {
                this.UCErrorMessage.Visibility = Visibility.Hidden;
                wbMainHost.Visibility = Visibility.Hidden;
                WaitAnimation.Visibility = Visibility.Hidden;
                this.UCNoInternet.Visibility = Visibility.Visible;
            }
            else
            {
                this.UCNoInternet.Visibility = Visibility.Hidden;
                WaitAnimation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only re-shows the browser host. The wait animation is hidden separately, when a document
        /// completes.
        /// </summary>
        public void HideAnimation()
        {
            wbMainHost.Visibility = Visibility.Visible;
        }

        private void OnCountryLocationChanged(object sender, EventArgs e)
        {
            // Invoke runs the script call on the thread that owns the browser control, as the
            // document object requires, whatever thread raised the registry event.
            wbMain.Invoke(new Action(() =>
            {
                try
                {
                    // A fresh PCStateData is built here instead of the cached StateData, so the
                    // country code is read again after the change. Errors are discarded, including
                    // the case with no document and the case where the page lacks the function.
                    wbMain.Document.InvokeScript("OnCountryLocationChanged", new object[] { new PCStateData().CC });
                }
                catch (Exception)
                {
                    //eat all the exception 
                }
                
            }));
        }

        void BrowserWindow_Deactivated(object sender, EventArgs e)
        {
            // When focus moves from this window to the main window, nothing is deactivated; only
            // leaving both windows marks the main window inactive.
            if (!_mainWin.IsActive)
            {
                _mainWin.DeactiveWindow();
            }
        }

        void BrowserWindow_Activated(object sender, EventArgs e)
        {
            // Activating the browser window marks the main window active as well, so the pair
            // behave as one window.
            _mainWin.ActiveWindow();
        }

        /// <summary>
        /// Does its work only while Owner is unset: it assigns the owner and shows the window once.
        /// Later calls return at the Owner check.
        /// </summary>
        private void ShowAndSetWindow()
        {
            if (_mainWin == null)
            {
                return;
            }

            if (Owner == null)
            {
                if (_mainWin.IsVisible)
                {
                    Owner = _mainWin;
                    // The scale transform is fetched at this point, when the main window is known
                    // to be visible.
                    winScaleTransform = (ScaleTransform)_mainWin.resourceWindow.FindName("ContentScaleTransform");
                    Show();
                    // This is a no-op until pageLoaded is set; wb_LoadCompleted calls it again
                    // afterwards.
                    OnSizeLocationChanged();
                }
                else
                {
                    // Removing the handler before adding it keeps repeated calls from stacking
                    // several subscriptions while the main window is still hidden.
                    _mainWin.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(_mainWin_IsVisibleChanged);
                    _mainWin.IsVisibleChanged += new DependencyPropertyChangedEventHandler(_mainWin_IsVisibleChanged);
                }
            }
        }

        /// <summary>
        /// Stays subscribed, so every later show of the main window sets the owner and calls Show
        /// again. Hide events fail the IsVisible test and do nothing.
        /// </summary>
        private void _mainWin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_mainWin.IsVisible)
            {
                Owner = _mainWin;
                winScaleTransform = (ScaleTransform)_mainWin.resourceWindow.FindName("ContentScaleTransform");
                Show();
                OnSizeLocationChanged();
            }
        }
        #endregion

        #region Public methods
        #endregion

        #region Internal method
        private void wbMain_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            // The window is shown on the first navigation event, not only after the document
            // completes.
            ShowAndSetWindow();

            UpdateUIStatus();
            if (this.ShowBanner)
            {
                // The banner text is a translated format string filled with the product name from
                // the device registry values. The value falls back to empty when none is stored.
                BannerText.Text = string.Format(Translation.GetDefectCodeTranslationFor("DorroNo_OnlineMessageBanner"), GetParaValue(this.SerialNumber, "ProductName", ""));

                // TryFindResource returns null rather than throwing when the storyboard is
                // missing, so the animation is then just skipped.
                Storyboard loadAnimationStoryboard = TryFindResource("LoadAnimation") as Storyboard;
                if (loadAnimationStoryboard != null) // resource not found
                {
                    loadAnimationStoryboard.Begin(this.DropDownBar, true);
                }

                // Moves the browser down one row so row 0 is left to the banner.
                wbMainHost.SetValue(Grid.RowProperty, 1);
                wbMainHost.SetValue(Grid.RowSpanProperty, 2);
                // Caches false so later navigations keep the browser layout and do not animate the
                // banner again.
                this.ShowBanner = false;
            }

            //Language RTL process for Hebrew,Arabic and Arabic (Safari) 
            if (SupportAssistantCommon.IsBidirectionalLanguage && WebBrowser.Document != null)
            {
                // Applies right-to-left layout to the page for bidirectional UI languages.
                WebBrowser.Document.RightToLeft = true;
            }
        }
               
        /// <summary>
        /// Hides the wait animation and makes sure the window is shown. It then sets the main
        /// window title, fills the page's custom elements unless back/forward mode is on, and
        /// finally enables and runs positioning.
        /// </summary>
        private void wb_LoadCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if(DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("BrowserWindow::wb_LoadCompleted: Enter the method");
            };
            WaitAnimation.Visibility = Visibility.Hidden;
            ShowAndSetWindow();

            System.Windows.Forms.HtmlDocument contentDocument = wbMain.Document;

            try
            {
                wbMain.Focus();
                // A document without a body makes this throw. The catch then skips the title
                // update, but attribute loading and positioning still run.
                contentDocument.Body.Focus();
                
                System.Windows.Forms.HtmlElementCollection elements = contentDocument.GetElementsByTagName("title");
                if (elements != null && elements.Count > 0)
                {
                    System.Windows.Forms.HtmlElement titleElement = elements[0];

                    // For the online topic, when the download helper reports "1", the title comes
                    // from the Online_Title property, or from the STATUS_RED translation if that
                    // is empty. Otherwise the page's first title element is used, HTML-decoded, so
                    // "A &amp; B" becomes "A & B". A non-string topicID makes the cast throw, and
                    // the catch skips the update.
                    if ((String)Application.Current.Properties["topicID"] == "online" && S3DownloadHelper.Instance.Result == "1")
                    {
                        if (Application.Current.Properties["Online_Title"] != null && !string.IsNullOrEmpty(Application.Current.Properties["Online_Title"].ToString()))
                        {
                            _mainWin.ResourceTitle = Application.Current.Properties["Online_Title"].ToString();
                        }
                        else
                        {
                            _mainWin.ResourceTitle = Translation.GetDefectCodeTranslationFor("STATUS_RED");
                        }
                    }
                    else
                    {
                        _mainWin.ResourceTitle = HttpUtility.HtmlDecode(titleElement.InnerText); 
                    }
                }
            }
            catch (Exception excpt)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("BrowserWindow::wb_LoadCompleted: error: " + excpt.Message);
            }


            if (!_fromOnLinePage)
            {
                LoadAttributes(contentDocument);
            }
            // Set after every completed document, whatever the page contained.
            csSettings.FileFound = true;
            // Positioning is enabled only now, so the call that follows is the first one that can
            // move the window.
            pageLoaded = true;
            OnSizeLocationChanged();
        }

        /// <summary>
        /// Scans span, input, a and div elements for a non-empty HPSFCustom attribute, computes a
        /// value for it and writes that value into input values or span text. It then presets the
        /// welcome checkbox. One try wraps the whole scan, so an exception in most cases stops the
        /// remaining elements. The default case has its own catch, so only that element is affected
        /// there.
        /// </summary>
        private void LoadAttributes(System.Windows.Forms.HtmlDocument currentDoc)
        {
            try
            {
                string[] tagList = new string[] { "span", "input", "a", "div" };

                string strValue;
                foreach (string tag in tagList)
                {
                    foreach (System.Windows.Forms.HtmlElement element in currentDoc.GetElementsByTagName(tag))
                    {
                        object customAtr = element.GetAttribute("HPSFCustom");
                        // Elements with a missing or empty attribute are left alone.
                        if (customAtr != null && customAtr.ToString() != string.Empty)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::LoadAttributes: customAtr is " + customAtr.ToString());
                            }
                            string value = "";
                            // Matching is case-insensitive: "ProductName" and "productname" select
                            // the same case.
                            switch (customAtr.ToString().ToLower())
                            {
                                case "usercountrycode":
                                    value = this.StateData.CC;
                                    break;
                                case "hpsfcountrycode":
                                    value = IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon.HPSFCountry;
                                    break;
                                case "pl2lettercode":
                                    value = CurrentDevice.Instance.ProductLine;
                                    break;
                                case "producttype":
                                    value = CurrentDevice.Instance.ProductType;
                                    break;
                                case "productnumber":
                                    value = CurrentDevice.Instance.ProductNumber;
                                    break;
                                case "productname":
                                    if (CurrentDevice.Instance.IsCurrentPC == true)
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("CurrentDevice.Instance.IsCurrentPC is true.");
                                        }
                                        // For the local PC the name comes from the cached state
                                        // data; other devices read the value stored under their
                                        // serial number.
                                        value = this.StateData.ProductName;
                                    }
                                    else
                                    {

                                        value = GetParaValue(this.SerialNumber, "ProductName", "");

                                    }
                                    break;
                                case "productoid":
                                    if (CurrentDevice.Instance.IsCurrentPC == true)
                                    {
                                        value = this.StateData.ProductNameOID;
                                    }
                                    else
                                    {
                                        value = this.GetParaValue(this.SerialNumber, "ProductNameOid", "");
                                        // Only all-digit identifiers are kept: "12345" is used,
                                        // while "12a45" or an empty value become empty.
                                        if (string.IsNullOrEmpty(value) || !Regex.IsMatch(value, "^[0-9]+$"))
                                        {
                                            value = string.Empty;
                                        }
                                    }
                                    break;
                                case "serialnumber":
                                    value = CurrentDevice.Instance.SN;
                                    break;
                                case "version":
                                    value = Assembly.GetEntryAssembly().GetName().Version.ToString();
                                    break;
                                case "hpsaversion":
                                    value = this.StateData.HpsaVersion;
                                    break;
                                case "paramversion":
                                    value = (String)Application.Current.Properties["version"];
                                    break;
                                case "wsd":
                                    // The warranty key itself is used for the local PC, and a
                                    // subkey named by the serial number for other devices. A
                                    // missing key or value gives an empty string.
                                    RegistryKey wsdRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Warranty" + (CurrentDevice.Instance.IsCurrentPC == true ? "" : "\\" + this.SerialNumber));
                                    if (wsdRegKey != null)
                                    {
                                        value = (string)wsdRegKey.GetValue("WSD", "");
                                        wsdRegKey.Close();
                                    }
                                    else
                                    {
                                        value = "";
                                    }
                                    break;
                                case "wed":
                                    RegistryKey wedRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Warranty" + (CurrentDevice.Instance.IsCurrentPC == true ? "" : "\\" + this.SerialNumber));
                                    if (wedRegKey != null)
                                    {
                                        value = (string)wedRegKey.GetValue("WED", "");
                                        wedRegKey.Close();
                                    }
                                    else
                                    {
                                        value = "";
                                    }
                                    break;
                                case "ced":
                                    RegistryKey cedRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Warranty" + (CurrentDevice.Instance.IsCurrentPC == true ? "" : "\\" + this.SerialNumber));
                                    if (cedRegKey != null)
                                    {
                                        value = (string)cedRegKey.GetValue("CED", "");
                                        cedRegKey.Close();
                                    }
                                    else
                                    {
                                        value = "";
                                    }
                                    break;
                                case "bod":
                                    RegistryKey bodRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Warranty" + (CurrentDevice.Instance.IsCurrentPC == true ? "" : "\\" + this.SerialNumber));
                                    if (bodRegKey != null)
                                    {
                                        value = (string)bodRegKey.GetValue("Born_On_Date", "");
                                        bodRegKey.Close();
                                    }
                                    else
                                    {
                                        value = "";
                                    }
                                    break;
                                case "ishpunit":
                                    // Written as the literal strings "True" or "False" for the
                                    // page script to compare.
                                    value = (SupportAssistantCommon.IsHPMachine) ? "True" : "False";
                                    break;
                                case "istestmode":
                                    RegistryKey testMode = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPSATest");
                                    if (testMode != null)
                                    {
                                        // Both a missing key and a missing TestMode value yield
                                        // the string "False".
                                        value = (string)testMode.GetValue("TestMode", "False");
                                        testMode.Close();
                                    }
                                    else
                                    {
                                        value = "False";
                                    }
                                    break;
                                case "productimagefile":
                                    strValue = this.GetParaValue(this.SerialNumber, "ProductImageFile", "");
                                    if (string.IsNullOrEmpty(strValue))
                                    {
                                        // Fallback image path in the per-device folder under local
                                        // application data, named by the product number up to its
                                        // first '#'. For example, "ABC123#XYZ" gives "ABC123.png".
                                        // With no '#', IndexOf returns -1 and the whole number is
                                        // used. A '#' at index 0 also uses the whole string,
                                        // because the test is > 0.
                                        strValue = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                            "\\MellaDor\\HP Support Framework\\Devices\\" + SerialNumber + "\\"
                                            + CurrentDevice.Instance.ProductNumber.Substring(0, CurrentDevice.Instance.ProductNumber.IndexOf('#') > 0 ? CurrentDevice.Instance.ProductNumber.IndexOf('#') : CurrentDevice.Instance.ProductNumber.Length) + ".png";

                                        // When no downloaded image exists, the generic image for
                                        // the product type is used.
                                        if (!File.Exists(strValue))
                                        {
                                            //set as default image
                                            strValue = this.SetDefaultDeviceImg();
                                        }
                                    }
                                    value = strValue;
                                    break;
                                case "eosdate":
                                    // Uses the major part of the application version: "8.1.0"
                                    // gives 8 and reads the device registry values. Below 8 the
                                    // older key is read, and value stays empty when that key is
                                    // missing. A non-numeric major part throws FormatException,
                                    // and the outer catch then ends the whole scan.
                                    if (Convert.ToInt32(SupportAssistantCommon.ApplicationVersion.Split('.')[0]) >= 8)
                                    {
                                        value = this.GetParaValue(this.SerialNumber, "EOSDate", "");
                                    }
                                    else
                                    {
                                        RegistryKey eosRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPWarrantyChecker");
                                        if (eosRegKey != null)
                                        {
                                            value = (String)eosRegKey.GetValue("EOSDate", "");
                                            eosRegKey.Close();
                                        }
                                    }
                                    break;
                                case "warrantynocarepaq":
                                case "extendwarrantypw":
                                case "iwregistry":
                                case "pwregistry":
                                    // pwregistry and iwregistry are aliases that read the
                                    // extendwarrantypw and warrantynocarepaq values. The other two
                                    // names are passed as written in the page, which works because
                                    // registry value names ignore case.
                                    string paraName = string.Empty;
                                    if (customAtr.ToString().ToLower() == "pwregistry")
                                    {
                                        paraName = "extendwarrantypw";
                                    }
                                    else if (customAtr.ToString().ToLower() == "iwregistry")
                                    {
                                        paraName = "warrantynocarepaq";
                                    }
                                    else
                                    {
                                        paraName = customAtr.ToString();
                                    }
                                    value = this.GetParaValue(this.SerialNumber, paraName, "");
                                    break;
                                case "user_check_date":
                                case "warrantylastcheck":
                                    RegistryKey checkRegKey = null;
                                    // Both attribute names read the same User_Check_Date value.
                                    // The key is the local PC's own or the serial-number subkey,
                                    // and value stays empty when the key is missing.
                                    if (CurrentDevice.Instance.IsCurrentPC == true)
                                    {
                                        checkRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Warranty");
                                    }
                                    else
                                    {
                                        checkRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Warranty\\" + this.SerialNumber);
                                    }
                                    if (checkRegKey != null)
                                    {
                                        value = (String)checkRegKey.GetValue("User_Check_Date", "");
                                        checkRegKey.Close();
                                        checkRegKey.Dispose();
                                    }
                                    break;
                                case "uacenabled":
                                    value = this.StateData.UAC;
                                    break;
                                case "islocalpc":
                                    value = CurrentDevice.Instance.IsCurrentPC.ToString();
                                    break;
                                case "execute":
                                    // Removing before adding keeps a reloaded or re-scanned
                                    // document from running the method twice per click. No value
                                    // is written for these elements.
                                    element.Click -= new System.Windows.Forms.HtmlElementEventHandler(customElement_Click);
                                    element.Click += new System.Windows.Forms.HtmlElementEventHandler(customElement_Click);
                                    break;
                                case "isremotedevice":
                                    value = CurrentDevice.Instance.IsRemoteDevice ? "True" : "False";
                                    break;
                                case "profilevisible":
                                    // The tab's presence is found through UI Automation in another
                                    // window's tree, not from this process's state.
                                    if (TabExistsOnHPSA("ProfileTabItem"))
                                    {
                                        value = "True";
                                    }
                                    else
                                    {
                                        value = "False";
                                    }
                                    break;
                                case "servicevisible":
                                    if (TabExistsOnHPSA("ServicesTabItem"))
                                    {
                                        value = "True";
                                    }
                                    else
                                    {
                                        value = "False";
                                    }
                                    break;
                                case "installedmemory":
                                    SystemInfor systemInfor = new SystemInfor();
                                    value = systemInfor.GetInstalledMemory();
                                    break;
                                case "maxmemory":
                                    SystemInfor systemInfo = new SystemInfor();
                                    value = systemInfo.GetMaxCapacity();
                                    break;
                                case "productlinegroup":
                                    value = CurrentDevice.Instance.ProductLineGroup;
                                    break;
                                // Any other name is passed with the serial number to the library's
                                // GetDynamicValue. If no usable library is found, value stays
                                // empty and is still written to the element.
                                default:
                                    try
                                    {
                                        string libPath = GetValidHPSAObjectsLibraryPath();
                                        if (!string.IsNullOrEmpty(libPath))
                                        {
                                            value = (string)DynamicInvoke.Invoke(libPath, "HPSAObjectsLibrary.ViewerExtensions", "GetDynamicValue", new object[] { customAtr, SerialNumber }, null, true);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (DebugLog.IsDebug)
                                            DebugLog.LogDebugMessage("Error in BrowserWindow::LoadAttributes: " + ex.Message);
                                    }
                                    break;
                            }

                            // Computed values are written even when empty, which clears whatever
                            // placeholder the page had.
                            if (customAtr.ToString().ToLower() != "execute")
                            {
                                // Only input and span elements receive values. Values computed for
                                // a and div elements are discarded.
                                if (tag == "input")
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::LoadAttributes: set value of input element to " + value);
                                    }
                                    element.SetAttribute("value", value);
                                }
                                else if (tag == "span")
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::LoadAttributes: set InnerText of span element to " + value);
                                    }
                                    element.InnerText = value;
                                }

                            }
                        }
                    }
                }

                // Presets the HPSFCustom_Welcome checkbox from the per-resource user key. A
                // version flag chooses between two key paths.
                string resName = (String)Application.Current.Properties["ResourceName"];

                if (!string.IsNullOrEmpty(resName))
                {
                    System.Windows.Forms.HtmlElement element = currentDoc.GetElementById("HPSFCustom_Welcome");
                    if (element != null)
                    {
                        RegistryKey welcomeKey;
                        if (IXVEVO.SupportFramework.Common.Utilities.HPSACommon.IsHPSA9OrHigher)
                        {
                            welcomeKey = Registry.CurrentUser.OpenSubKey("Software\\HP\\HPSF\\" + resName);
                        }
                        else
                        {
                            welcomeKey = Registry.CurrentUser.OpenSubKey("Software\\MellaDor\\HPSF\\" + resName);
                        }

                        if (welcomeKey != null)
                        {
                            string welcome = (string)welcomeKey.GetValue("welcome", "");
                            welcomeKey.Close();
                            // Only a stored "True" (in any case) checks the box. Any other stored
                            // value leaves the checkbox as the page defined it.
                            if (String.Compare(welcome, "True", true) == 0)
                            {
                                element.SetAttribute("checked", welcome);
                            }
                        }
                        else
                        {
                            //No keys recorded in Registry, by default, check this checkbox to display popup welcome window when launching Active Support.
                            element.SetAttribute("checked", "True");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::LoadAttributes:Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps the current device's type code to a bundled image. Codes "0" and "1" and any
        /// unknown code fall back to Printer.png. The path is built by plain concatenation, so
        /// MainAppPath must end with a separator.
        /// </summary>
        public string SetDefaultDeviceImg()
        {
            string productType = CurrentDevice.Instance.ProductType;

            string productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Printer.png";

            switch (productType)
            {
                case "0":
                case "1":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Printer.png";
                    break;
                case "2":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Notebook.png";
                    break;
                case "3":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Tablet.png";
                    break;
                case "4":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Mobile.png";
                    break;
                case "5":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Desktop.png";
                    break;
                case "6":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Monitor.png";
                    break;
                case "7":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Scanner.png";
                    break;
                case "8":
                    productImage = SupportAssistantCommon.MainAppPath + "Resources\\Content\\Images\\Calculator.png";
                    break;
            }

            return productImage;
        }

        private static string GetValidHPSAObjectsLibraryPath()
        {
            string libPath = string.Empty;
            try
            {
                string programFilesPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (SharedCommon.Is64BitSystem)
                {
                    // On 64-bit systems the 32-bit Program Files folder on the system drive is
                    // used, for example "C:\Program Files (x86)".
                    programFilesPath = Path.GetPathRoot(System.Environment.SystemDirectory) + "Program Files (x86)";
                }
                string libACPath = string.Format(@"{0}\MellaDor\HP Support Solutions\Modules\ActiveCheck\product_line\HPSAObjectsLibrary.dll", programFilesPath);
                string libSUDFPath = string.Format(@"{0}\MellaDor\HP Support Solutions\Modules\SUDF\HPSAObjectsLibrary.dll", programFilesPath);

                // The SUDF module's copy is preferred whenever it exists, and the ActiveCheck copy
                // is used otherwise.
                if (File.Exists(libSUDFPath))
                {
                    libACPath = libSUDFPath;
                }

                if (File.Exists(libACPath))
                {
                    Version libraryAssemblyVersion = new Version(FileVersionInfo.GetVersionInfo(libACPath).ProductVersion);

                    if (libraryAssemblyVersion >= new Version("1.1.0.0"))
                    {
                        libPath = libACPath;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("BrowserWindow::GetHPSAObjectsLibraryPath error: " + ex.Message);
            }
            return libPath;
        }

        /// <summary>
        /// Reads the method name from the clicked element. The library's ShowProgressForMethod
        /// reports whether to wait and fills a progress title and description. RunMethod then runs
        /// on a background worker, optionally behind a modal overlay. When the work completes, the
        /// page's OnHPSFCustomReloaded script is called.
        /// </summary>
        private void customElement_Click(object sender, System.Windows.Forms.HtmlElementEventArgs e)
        {
            try
            {
                object obj = ((System.Windows.Forms.HtmlElement)sender).GetAttribute("HPSFObjectMethod");

                string libPath = GetValidHPSAObjectsLibraryPath();
                if (!string.IsNullOrEmpty(libPath))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::customElement_Click: Start to call ShowProgressForMethod with parameter " + obj.ToString());
                    }
                    bool needWating = (bool)DynamicInvoke.Invoke(libPath, "HPSAObjectsLibrary.ViewerExtensions", "ShowProgressForMethod", new object[] { obj, string.Empty, string.Empty }, null, true);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::customElement_Click: result of ShowProgressForMethod " + needWating.ToString());
                    }

                    // The values returned through ShowProgressForMethod's parameters are read back
                    // from the argument array that DynamicInvoke records per thread. Index 1 and
                    // index 2 correspond to the two empty strings passed in, and the length checks
                    // keep a shorter array from throwing.
                    object[] paras = (object[])DynamicInvoke.LastParameterSet[Thread.CurrentThread.ManagedThreadId];
                    string progressTitle = string.Empty;
                    string progressDesc = string.Empty;
                    if (paras != null && paras.Length >= 2)
                    {
                        progressTitle = (string)paras[1];
                    }
                    if (paras != null && paras.Length >= 3)
                    {
                        progressDesc = (string)paras[2];
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::customElement_Click: result of ShowProgressForMethod, progressTitle is " + progressTitle + ", progressDesc is " + progressDesc);
                    }
                    BackgroundWorker backworker = new BackgroundWorker();
                    backworker.DoWork += new DoWorkEventHandler(backworker_DoWork);
                    backworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backworker_RunWorkerCompleted);
                    // The worker must start before ShowDialog, because ShowDialog does not return
                    // until the completion handler closes the overlay.
                    backworker.RunWorkerAsync(obj);

                    if (needWating)
                    {
                        _waitOverlayWin = new FeedbackWindow();
                        if (Owner != null)
                        {
                            _waitOverlayWin.Owner = Owner;
                            // The overlay is 10 units smaller than the owner in each dimension, so
                            // an 800x600 owner gives 790x590.
                            _waitOverlayWin.Height = Owner.Height - 10;
                            _waitOverlayWin.Width = Owner.Width - 10;

                            _waitOverlayWin.DynamicInvokeDescription = progressDesc;
                            _waitOverlayWin.DynamicInvokeTitle = progressTitle;
                            _waitOverlayWin.ShowDynamicInvokeInfo = System.Windows.Visibility.Visible;
                            _waitOverlayWin.ShowFeedbackInfo = System.Windows.Visibility.Collapsed;
                            _waitOverlayWin.ShowDialog();
                        }
                    }
                    Owner.Focus();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error in BrowserWindow::customElement_Click: " + ex.Message);
            }
            return;
        }

        /// <summary>
        /// Closes the wait overlay if one was created, then asks the page to refresh its custom
        /// content. Script errors are logged and otherwise ignored.
        /// </summary>
        void backworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("backworker_RunWorkerCompleted");
            }

            if (_waitOverlayWin != null)
            {
                _waitOverlayWin.Close();
            }
            // Marshals the script call to the browser control's thread before touching its
            // document.
            wbMain.Invoke(new Action(() =>
            {
                try
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("backworker_RunWorkerCompleted, call OnHPSFCustomReloaded from js.");
                    }
                    wbMain.Document.InvokeScript("OnHPSFCustomReloaded");

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("backworker_RunWorkerCompleted, call OnHPSFCustomReloaded from js finished.");
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Error invoking OnHPSFCustomReloaded: " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Runs on a worker thread. It finds the library again and calls RunMethod with the
        /// element's method name.
        /// </summary>
        void backworker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string libPath = GetValidHPSAObjectsLibraryPath();
                if (!string.IsNullOrEmpty(libPath))
                {
                    object param = e.Argument;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::backworker_DoWork: start to call RunMethod with parameter " + param.ToString());
                    }
                    DynamicInvoke.Invoke(libPath, "HPSAObjectsLibrary.ViewerExtensions", "RunMethod", new object[] { param, string.Empty }, null, true);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("BrowserWindow.xaml.cs::backworker_DoWork: end RunMethod");
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error in BrowerWindow.xaml.cs::backworker_DoWork: " + ex.Message);
            }
            // The result is true even after a failure, so the completion handler always closes the
            // overlay and notifies the page.
            e.Result = true;
        }

        /// <summary>
        /// Built on first use and then kept, so its values reflect the state at that first read for
        /// the rest of the window's life.
        /// </summary>
        public PCStateData StateData
        {
            get
            {
                if (this._stateData == null)
                {
                    this._stateData = new PCStateData();
                }
                return _stateData;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // A cancelled close leaves the owner open; otherwise closing this window also closes
            // its owner.
            if (!e.Cancel)
            {
                //must run on UI thread, otherwise may cause exception that message can't be removed from message queue
                //use BeginInvoke instead of Invoke to prevent deadlock
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Owner.Close();
                }));
            }
        }

        /// <summary>
        /// Places this window over the placement target and sizes it from the owner's size. Both
        /// are computed in WPF units, converted to device pixels, made screen-relative and applied
        /// with MoveWindow. For example, a normal 1000x800 owner with ScaleY 1.0 gives 980 by (800
        /// − 77 − 15) = 708, or 1470x1062 pixels at 150% scaling. Any failure, such as an unset
        /// owner or a missing scale transform, leaves the window where it was.
        /// </summary>
        public void OnSizeLocationChanged()
        {
            if (pageLoaded)
            {
                try
                {
                    Point target = _placementTarget.TranslatePoint(new Point(), Owner as UIElement);
                    double padding = winScaleTransform.ScaleY;
                    // Clamps the scale: 0.5 becomes 0.6 and 2.0 becomes 1.5. So the height
                    // deduction ranges from 46.2 to 115.5 units.
                    if (padding < 0.6)
                        padding = 0.6;
                    if (padding > 1.5)
                        padding = 1.5;

                    // Maximized owners lose 5 units of width and 10 units of height plus the
                    // scaled deduction. Normal owners lose 20 units and 15 units.
                    Point winsize = (Owner.WindowState == WindowState.Maximized) ? new Point(Owner.ActualWidth - 5, Owner.ActualHeight - 77 * padding - 10) : new Point(Owner.ActualWidth - 20, Owner.ActualHeight - 77 * padding - 15);
                    HwndSource source = (HwndSource)PresentationSource.FromVisual(Owner);
                    HwndTarget hwndTarget = source.CompositionTarget;

                    // TransformToDevice converts WPF device-independent units to physical pixels,
                    // which MoveWindow expects.
                    target = hwndTarget.TransformToDevice.Transform(target);
                    winsize = hwndTarget.TransformToDevice.Transform(winsize);

                    Win32.POINT ptTarget = new Win32.POINT(target);

                    // Turns the owner-client pixel point into screen coordinates, because a
                    // top-level window is positioned in screen coordinates.
                    Win32.ClientToScreen(source.Handle, ref ptTarget);

                    Win32.POINT ptSize = new Win32.POINT(winsize);
                    // Moves this window's native handle directly, in pixels, rather than through
                    // WPF Left/Top/Width/Height.
                    Win32.MoveWindow(((HwndSource)PresentationSource.FromVisual(this)).Handle, ptTarget.x, ptTarget.y, ptSize.x, ptSize.y, true);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Performs the same placement computation as OnSizeLocationChanged, under a separate name
        /// for the maximize path.
        /// </summary>
        public void OnMaximize()
        {
            if (pageLoaded)
            {
                try
                {
                    Point target = _placementTarget.TranslatePoint(new Point(), Owner as UIElement);
                    double padding = winScaleTransform.ScaleY;
                    if (padding < 0.6)
                        padding = 0.6;
                    if (padding > 1.5)
                        padding = 1.5;
                    Point winsize = (Owner.WindowState == WindowState.Maximized) ? new Point(Owner.ActualWidth - 5, Owner.ActualHeight - 77 * padding - 10) : new Point(Owner.ActualWidth - 20, Owner.ActualHeight - 77 * padding - 15);
                    HwndSource source = (HwndSource)PresentationSource.FromVisual(Owner);
                    HwndTarget hwndTarget = source.CompositionTarget;

                    target = hwndTarget.TransformToDevice.Transform(target);
                    winsize = hwndTarget.TransformToDevice.Transform(winsize);

                    Win32.POINT ptTarget = new Win32.POINT(target);

                    Win32.ClientToScreen(source.Handle, ref ptTarget);

                    Win32.POINT ptSize = new Win32.POINT(winsize);
                    Win32.MoveWindow(((HwndSource)PresentationSource.FromVisual(this)).Handle, ptTarget.x, ptTarget.y, ptSize.x, ptSize.y, true);
                }
                catch
                {

                }
            }
        }
        #endregion

        #region internal control method
        private void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            // The URI comes from the navigator. The callback runs only when the URI is non-empty
            // and a handler is assigned.
            string backUri = _navigator.GetBackUri();
            if((!String.IsNullOrEmpty(backUri)) && (OnClickBack != null))
            {
                OnClickBack(backUri);
            }
        }

        private void Button_Forward_Click(object sender, RoutedEventArgs e)
        {
            string forwardUri = _navigator.GetForwardUri();
            if ((!String.IsNullOrEmpty(forwardUri)) && (OnClickForward != null))
            {
                OnClickForward(forwardUri);
            }
        }

        /// <summary>
        /// Uses blue glyphs when the navigator can move in a direction and gray ones when it
        /// cannot. It shows the matching canvas over a button only in the disabled case.
        /// </summary>
        private void UpdateUIStatus()
		{
			if (_navigator.CanGoBack)
            {
                System.Windows.Media.Imaging.BitmapImage logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri("Glyphs\\Back_blue.png", UriKind.Relative);
                logo.EndInit();
                imageBack.Source = logo;
                canvasBack.Visibility = Visibility.Hidden;
            }
			else
			{
				
				// Disabled appearance.
				System.Windows.Media.Imaging.BitmapImage logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri("Glyphs\\Back_gray.png", UriKind.Relative);
                logo.EndInit();
                imageBack.Source = logo;
                canvasBack.Visibility = Visibility.Visible;
            }

			if (_navigator.CanGoForward)
			{
				// Enabled appearance.
                System.Windows.Media.Imaging.BitmapImage logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri("Glyphs\\Forward_blue.png", UriKind.Relative);
                logo.EndInit();
                imageForward.Source = logo;
                canvasForward.Visibility = Visibility.Hidden;
            }
            else
            {
                System.Windows.Media.Imaging.BitmapImage logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri("Glyphs\\Forward_gray.png", UriKind.Relative);
                logo.EndInit();
                imageForward.Source = logo;
                canvasForward.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Looks up a device value: first in the machine-wide device key (the key itself for the
        /// local PC, the serial-number subkey otherwise), then in the current user's serial-number
        /// subkey. The first non-empty value wins. For example, an empty machine value and a user
        /// value "Foo" give "Foo". A missing value or any exception, such as a non-string value
        /// type failing the cast, yields defaultValue.
        /// </summary>
        private string GetParaValue(string serialNumber, string paraName, string defaultValue = "")
        {
            string value = defaultValue;
            RegistryKey paraRegKey = null;
            try
            {
                paraRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SharedCommon.Set64BitPath() + "MellaDor\\HPActiveSupport\\Devices" + (CurrentDevice.Instance.IsCurrentPC == true ? "" : "\\" + serialNumber));
                if (paraRegKey != null)
                {
                    string valueInLocalMachine = (string)paraRegKey.GetValue(paraName, "");
                    if (!string.IsNullOrEmpty(valueInLocalMachine))
                    {
                        value = valueInLocalMachine;
                        // Returning here still runs the finally block, which closes the machine
                        // key.
                        return value;
                    }
                    // Closed before the variable is reused, so the finally block closes only the
                    // current-user key.
                    paraRegKey.Close();
                }

                // Unlike the machine key, this path always uses the serial-number subkey, even for
                // the local PC.
                paraRegKey = Registry.CurrentUser.OpenSubKey("Software\\MellaDor\\HPSF\\Devices\\" + serialNumber);
                if (paraRegKey != null)
                {
                    string valueInCurrentUser = (string)paraRegKey.GetValue(paraName, "");
                    if (!string.IsNullOrEmpty(valueInCurrentUser))
                    {
                        value = valueInCurrentUser;
                    }
                }
            }
            catch
            {
                value = defaultValue;
            }
            finally
            {
                if (paraRegKey != null)
                {
                    paraRegKey.Close();
                }
            }

            return value;
        }

        #endregion

        public string SerialNumber
        {
            get
            {
                // Read again from the current device on every access; it is not cached here.
                return CurrentDevice.Instance.SN;
            }
        }

        /// <summary>
        /// True only when the BannerNeeded property is true, the device is remote, and the product
        /// type is "2", "3" or "5" (which SetDefaultDeviceImg maps to the notebook, tablet and
        /// desktop images). The decision is computed on first read and then cached. BannerNeeded
        /// must hold a boolean, because unboxing a missing entry throws.
        /// </summary>
        private bool ShowBanner
        {
            get
            {
                if (this._showBanner != null && this._showBanner.HasValue)
                {
                    return this._showBanner.Value;
                }
                if ((Boolean)Application.Current.Properties["BannerNeeded"])
                {
                    string productType = CurrentDevice.Instance.ProductType;
                    this._showBanner = CurrentDevice.Instance.IsRemoteDevice && (productType == "2" || productType == "3" || productType == "5");
                   
                    
                }
                else
                {
                    this._showBanner = false;
                }
                return this._showBanner.Value;
            }
            set
            {
                this._showBanner = value;
            }
        }

        /// <summary>
        /// Searches the desktop's top-level windows for the one with the fixed automation id, then
        /// searches its whole subtree for the tab's automation id. If that window is absent, the
        /// first FindFirst returns null and the chained call throws. The catch then returns false.
        /// </summary>
        private bool TabExistsOnHPSA(string tabName)
        {
            bool tabVisible = false;
            try
            {
                if (AutomationElement.RootElement.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.AutomationIdProperty, "HPSAWindow")).FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.AutomationIdProperty, tabName)) != null)
                {
                    tabVisible = true;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("BrowserWindow:: ServiceTabExistsOnHPSA: Error: " + e.Message);
                }
            }
            return tabVisible;
        }
    }
}
