/*
 * Fetches message files from a message server whose base URL is read from the registry. It
 * resolves the current message's topic and flags from a local encrypted metadata file or, failing
 * that, a remote snapshot, then times a HEAD request for the message page and sends a usage report
 * as a URL query. The single shared instance carries state between these steps.
 * DeserializeJsonFile writes application properties such as SolFlag, which DownloadFileFromS3
 * reads later, and HtmlHeadRequest and its callbacks fill the fields that GetReportContent turns
 * into the query. Reports go through a local report executable whose signature is checked, and
 * otherwise fall back to a plain GET request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;

using Microsoft.Win32;
using System.Windows;
using ContactTechnicalSupport.Model;
using System.Collections.Generic;
using System.Reflection;

namespace DorroNo
{
    /// <summary>
    /// Every caller shares one instance through Instance, so the timing, result and error fields
    /// are shared by whichever code runs the head request and whichever code sends the report.
    /// </summary>
    public class S3DownloadHelper
    {
        /// <summary>
        /// Holds the elapsed milliseconds of a successful HEAD request, -1 on timeout, or a negated
        /// HTTP status code. For example, a 404 error response is stored as -404. It stays 0 until
        /// a callback sets it.
        /// </summary>
        private int _DNSTime;
        /// <summary>
        /// Is set by RespCallback to release HtmlHeadRequest. No code here resets it, so once set,
        /// later waits on it return at once.
        /// </summary>
        public ManualResetEvent allDone = new ManualResetEvent(false);
        public DateTime _headRequestEndTime = DateTime.Now;
        /// <summary>
        /// Is stamped just before the asynchronous HEAD request starts; RespCallback subtracts it
        /// from the end time.
        /// </summary>
        public DateTime _headRequestStartTime = DateTime.Now;

        /// <summary>
        /// The private constructor forces all access through Instance.
        /// </summary>
        private S3DownloadHelper() { }

        private static object _lock = new object();
        private static S3DownloadHelper _instance;
        /// <summary>
        /// Creation happens under the lock, so concurrent first calls still yield one instance.
        /// </summary>
        public static S3DownloadHelper Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new S3DownloadHelper();
                    }
                    return _instance;
                }
            }
        }

        private string _s3ServerUrl = string.Empty;
        /// <summary>
        /// Is computed once and cached; later registry changes are not seen, because the field is
        /// no longer empty.
        /// </summary>
        public string S3ServerUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_s3ServerUrl))
                {
                    string s3ServerUrl = string.Empty;
                    RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPSATest");
                    if (null != baseKey)
                    {
                        s3ServerUrl = (string)baseKey.GetValue("MessageServer", "");
                        baseKey.Close();
                    }

                    // A missing key, a missing value or an empty value all fall back to the
                    // built-in default address.
                    if (string.IsNullOrEmpty(s3ServerUrl))
                    {
                        _s3ServerUrl = "https://content.example/messages/";
                    }
                    else
                    {
                        // Adds a trailing slash so callers can append "guid/file". For example, a
                        // stored "…/msgs" becomes "…/msgs/", and GetIndexUrl("abc", "en-us") then
                        // gives "…/msgs/abc/en-us/Index.html".
                        _s3ServerUrl = s3ServerUrl.EndsWith("/") ? s3ServerUrl : s3ServerUrl + "/";
                    }
                }
                return _s3ServerUrl;
            }
        }

        private string _result = string.Empty;
        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private int _attempt = 1;
        public int Attempt
        {
            get { return _attempt; }
            set { _attempt = value; }
        }

        private DateTime _navigateStartTime = DateTime.MinValue;
        //Record the web browser navigate start time
        public DateTime NavigateStartTime
        {
            get { return _navigateStartTime; }
            set { _navigateStartTime = value; }
        }

        private DateTime _HtmlLoadEnd = DateTime.MinValue;
        public DateTime HtmlLoadEnd
        {
            get { return _HtmlLoadEnd; }
            set { _HtmlLoadEnd = value; }
        }

        public int DNSTime
        {
            get { return _DNSTime; }
        }

        private string _errorText = string.Empty;
        public string ErrorText
        {
            get { return _errorText; }
            set { _errorText = value; }
        }

        /// <summary>
        /// Returns an empty string if either argument is null or empty, or if building the URL
        /// throws.
        /// </summary>
        public string GetIndexUrl(string guid, string locale)
        {
            string indexFileUrl = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(guid) && !string.IsNullOrEmpty(locale))
                {
                    indexFileUrl = string.Format("{0}{1}/{2}/Index.html", S3ServerUrl, guid, locale);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("S3CabHelper::GetIndexUrl: error: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return indexFileUrl;
        }


        /// <summary>
        /// Downloads base URL + guid/sourceFileName to targetFilePath. It returns true only when
        /// the gate below passes and the download does not throw; any exception is logged and
        /// turned into false.
        /// </summary>
        public bool DownloadFileFromS3(string guid, string sourceFileName, string targetFilePath)
        {
            bool isDownloadSuccess = false;
            try
            {
                if (!string.IsNullOrEmpty(guid) && !string.IsNullOrEmpty(targetFilePath))
                {
                    string fileUrl = string.Format("{0}{1}/{2}", S3ServerUrl, guid, sourceFileName);
                    // If DeserializeJsonFile has stored SolFlag, the download proceeds only when
                    // it is "1". An empty SolFlag, stored when no metadata entry matched, blocks
                    // the download without contacting the server. Only when the property was never
                    // set does the code fall back to a HEAD check via ServerFileExists.
                    isDownloadSuccess = Application.Current.Properties["SolFlag"] != null ? Application.Current.Properties["SolFlag"].ToString() == "1" : ServerFileExists(fileUrl);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The source url used to download cab is " + fileUrl, DebugLog.IndentType.None);
                    }

                    if (isDownloadSuccess)
                    {
                        using (WebClient myWebClient = new WebClient())
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("S3DownloadHelper: DownloadFileFromS3: 3 Current Time: " + DateTime.Now.Ticks.ToString(), DebugLog.IndentType.None);
                            }

                            //download cab file from S3
                            myWebClient.DownloadFile(fileUrl, targetFilePath);
                        }

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("S3DownloadHelper: DownloadFileFromS3: 4 Current Time: " + DateTime.Now.Ticks.ToString(), DebugLog.IndentType.None);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isDownloadSuccess = false;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("S3CabHelper::DownloadCabFromS3: error is " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return isDownloadSuccess;
        }

        private int _onlineMsgTimeOut = 15000;
        /// <summary>
        /// Reads the registry on every get. A non-numeric or missing value yields 15000 ms. If the
        /// key itself is absent, the last value held in the field is returned, which starts at
        /// 15000.
        /// </summary>
        public int OnlineMsgTimeOut
        {
            get
            {
                string timeOut = string.Empty;
                RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPSATest");
                if (null != baseKey)
                {
                    // TryParse writes 0 into the field on failure, so the default has to be
                    // restored explicitly. For example, "20000" gives 20000, while "" first gives
                    // 0 and then 15000.
                    if (!int.TryParse(baseKey.GetValue("MessageTimeOut", "").ToString(), out _onlineMsgTimeOut))
                    {
                        _onlineMsgTimeOut = 15000;
                    }
                    baseKey.Close();
                }
                return _onlineMsgTimeOut;
            }
        } // Use registry (HPSATest, MessageTimeOut) to control it. Default value is 15s.

        /// <summary>
        /// Returns the whole file as text, or an empty string when either argument is empty or when
        /// opening or reading fails.
        /// </summary>
        public string GetFileContentFromS3(string guid, string sourceFileName)
        {
            string fileContent = string.Empty;
            try
            {

                if (!string.IsNullOrEmpty(guid) && !string.IsNullOrEmpty(sourceFileName))
                {
                    string fileUrl = string.Format("{0}{1}/{2}", S3ServerUrl, guid, sourceFileName);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The source url is " + fileUrl, DebugLog.IndentType.None);
                    }

                    using (WebClient myWebClient = new WebClient())
                    {
                        using (var readStream = myWebClient.OpenRead(fileUrl))
                        {
                            // This timeout applies to reads from the open stream only, not to
                            // OpenRead itself.
                            readStream.ReadTimeout = OnlineMsgTimeOut;

                            using (StreamReader reader = new StreamReader(readStream))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("S3DownloadHelper: GetFileContentFromS3: 7 Current Time: " + DateTime.Now.Ticks.ToString(), DebugLog.IndentType.None);
                                }

                                fileContent = reader.ReadToEnd();

                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("S3DownloadHelper::GetFileContentFromS3: error: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return fileContent;
        }



        /// <summary>
        /// Looks up the current message (Application.Current.Properties["GUID"]) in the decrypted
        /// MessagesMeta.json and publishes its HtmlFile, SolFlag and Title as application
        /// properties. If the file is absent, it uses the remote snapshot instead.
        /// </summary>
        internal void DeserializeJsonFile()
        {
            try
            {
                string metaInfoFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Support Framework\Devices\MessagesMeta.json";

                if (File.Exists(metaInfoFile))
                {
                    //Parse MessagesMeta.json file
                    string module = "HP.SupportFramework.ServiceManager";
                    string nameSpace = "HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                    // The service object is obtained by reflection, first through its Instance
                    // member and then by calling DecryptFile on it, so the file's plain text never
                    // has to be read directly here.
                    var serviceInterfaceInstance = DynamicInvoke.Invoke(module, nameSpace, "Instance", null, null, false, false);
                    string fileContent = (string)DynamicInvoke.Invoke(module, nameSpace, "DecryptFile", new string[] { metaInfoFile }, serviceInterfaceInstance, true, false);
                    JavaScriptSerializer Js = new JavaScriptSerializer();
                    object obj = Js.DeserializeObject(fileContent);

                    string title = string.Empty;
                    string solutionName = string.Empty;
                    string solFlag = string.Empty;

                    // DeserializeObject returns JSON objects as Dictionary<string, object> and
                    // arrays as object[]. A missing "Messages" key or a missing field on a
                    // matching entry throws, and the catch below leaves all properties untouched.
                    foreach (object item in (object[])(obj as Dictionary<string, object>)["Messages"])
                    {
                        Dictionary<string, object> dic = item as Dictionary<string, object>;

                        if (dic != null && dic["Guid"].ToString() == Application.Current.Properties["GUID"].ToString())
                        {
                            title = dic["Title"].ToString();
                            solutionName = dic["HtmlFile"].ToString();
                            solFlag = dic["SolFlag"].ToString();

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage($"Title: {title}, HtmlFile: {solutionName}, SolFlag: {solFlag}", DebugLog.IndentType.None);
                            }
                            break;
                        }
                    }
                    // These run even when no entry matched, so empty strings are stored. An empty
                    // SolFlag later makes DownloadFileFromS3 skip the download.
                    Application.Current.Properties["Online_Topic"] = solutionName;
                    Application.Current.Properties["SolFlag"] = solFlag;
                    Application.Current.Properties["Online_Title"] = title;
                    CurrentDevice.Instance.CurrentDeviceMsgOnlineTopic = solutionName;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage($"title: {title}, solutionName: {solutionName}, solFlag: {solFlag}", DebugLog.IndentType.None);
                    }
                }
                else
                {
                    //For back-compatibility, when MessagesMeta.json doesn't exist, download file from CDN
                    DownloadSnapshotJson();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in DeserializeJsonFile: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Reports whether DownloadedResource.json lists the current GUID with MessageFileStatus
        /// "2", and outputs that entry's HtmlFile. Otherwise, and on any error, it returns false
        /// with an empty fileName.
        /// </summary>
        internal bool MessageCabDownloaded(out string fileName)
        {
            bool downloaded = false;
            fileName = string.Empty;
            try
            {
                string metaInfoFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Support Framework\Devices\DownloadedResource.json";

                if (File.Exists(metaInfoFile))
                {
                    //Parse DownloadedResource.json file
                    string module = "HP.SupportFramework.ServiceManager";
                    string nameSpace = "HP.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                    var serviceInterfaceInstance = DynamicInvoke.Invoke(module, nameSpace, "Instance", null, null, false, false);
                    string fileContent = (string)DynamicInvoke.Invoke(module, nameSpace, "DecryptFile", new string[] { metaInfoFile }, serviceInterfaceInstance, true, false);
                    JavaScriptSerializer Js = new JavaScriptSerializer();
                    object response = Js.DeserializeObject(fileContent);

                    // The root of this file is expected to be a JSON array, unlike
                    // MessagesMeta.json, whose array sits under "Messages".
                    foreach (object item in (object[])response)
                    {
                        Dictionary<string, object> dic = item as Dictionary<string, object>;

                        // The null check only covers a stored null. An entry lacking the
                        // MessageFileStatus key makes the indexer throw, which ends the search
                        // with false.
                        if (dic != null && dic["Guid"].ToString() == Application.Current.Properties["GUID"].ToString() &&
                            dic["MessageFileStatus"] != null && dic["MessageFileStatus"].ToString() == "2")
                        {
                            downloaded = true;
                            fileName = dic["HtmlFile"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in MessageCabDownloaded: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return downloaded;
        }

        /// <summary>
        /// Reads Snapshot.json for the current GUID from the server and publishes its SolutionName
        /// as the online topic. It does not set SolFlag, so DownloadFileFromS3 will still use its
        /// HEAD check.
        /// </summary>
        internal void DownloadSnapshotJson()
        {
            try
            {

                string guid = (string)Application.Current.Properties["GUID"];
                string fileContent = S3DownloadHelper.Instance.GetFileContentFromS3(guid,"Snapshot.json");
                RemoteMsgSnapshot remoteMsgSnapshot = new JavaScriptSerializer().Deserialize<RemoteMsgSnapshot>(fileContent);

                string onlineTopic = string.Empty;
                if (remoteMsgSnapshot != null && !string.IsNullOrEmpty(remoteMsgSnapshot.SolutionName))
                {
                    onlineTopic = remoteMsgSnapshot.SolutionName;
                }
                // An unreadable snapshot or one without SolutionName still stores an empty topic
                // here, unless deserialization threw first.
                Application.Current.Properties["Online_Topic"] = onlineTopic;
                CurrentDevice.Instance.CurrentDeviceMsgOnlineTopic = onlineTopic;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("MainWindow::DownloadSnapshotJson: Error: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// For URLs it sends a HEAD request, and for anything else it checks the local file system.
        /// An empty name or any exception gives false.
        /// </summary>
        internal bool ServerFileExists(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Check server file exsit or not: " + filename, DebugLog.IndentType.None);
                }

                // The "http" prefix test also matches "https", so both go to the HEAD request.
                if (filename.ToLowerInvariant().StartsWith("http"))
                {
                    var request = (HttpWebRequest)WebRequest.Create(filename);
                    request.Method = "HEAD";
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.Proxy = WebRequest.DefaultWebProxy;
                    request.KeepAlive = false;
                    request.Timeout = 15000; // 15s
                    // GetResponse throws for error status codes, so those reach the catch and
                    // return false rather than reaching the status check.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        bool exists = false;
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            exists = true;
                        }

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Http response is not OK: " + response.StatusCode, DebugLog.IndentType.None);
                        }

                        return exists;
                    }
                }
                else
                {
                    return File.Exists(filename);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ServerFileExists: " + ex.Message, DebugLog.IndentType.None);
                }
                return false;
            }
        }

        /// <summary>
        /// Remembers the thread that last ran HtmlHeadRequest, so that SendReport can join it
        /// before reporting.
        /// </summary>
        Thread _headrequestThread;
        /// <summary>
        /// Sends an asynchronous HEAD request and blocks the calling thread until RespCallback
        /// signals allDone. The outcome lands in _DNSTime rather than in a return value. A non-http
        /// name, or an exception before the request starts, returns without waiting.
        /// </summary>
        internal void HtmlHeadRequest(string filename)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ServerFileExists: 1", DebugLog.IndentType.None);
            }
            // This is recorded before anything that can fail, so SendReport may join this thread
            // even when no request was sent.
            _headrequestThread = Thread.CurrentThread;
            DateTime startTime = DateTime.Now;
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Check server file exsit or not: " + filename, DebugLog.IndentType.None);
                }

                if (filename.ToLowerInvariant().StartsWith("http"))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(filename);

                    request.Method = "HEAD";
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.Proxy = WebRequest.DefaultWebProxy;
                    request.KeepAlive = false;
                    request.Timeout = 15000;
                    request.ReadWriteTimeout = 15000;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ServerFileExists: 2", DebugLog.IndentType.None);
                    }
                    _headRequestStartTime = DateTime.Now;
                    IAsyncResult asyncRes = request.BeginGetResponse(new AsyncCallback(RespCallback), request);
                    // Asynchronous requests ignore request.Timeout. This registration fires
                    // TimeoutCallback once after 15000 ms unless the response arrives first.
                    ThreadPool.RegisterWaitForSingleObject(asyncRes.AsyncWaitHandle, TimeoutCallback, request, request.Timeout, true);
                    // Released only by RespCallback. On a timeout, the abort in TimeoutCallback
                    // still completes the request, which runs RespCallback.
                    allDone.WaitOne();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ServerFileExists: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread when the response wait times out or succeeds. It acts only on
        /// timeout.
        /// </summary>
        private void TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                _DNSTime = -1;

                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    // Aborting makes EndGetResponse throw in RespCallback. _DNSTime is already -1
                    // and, with no response attached, stays -1 there before allDone is set.
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// Completes the HEAD request, converts the outcome into _DNSTime, and always sets allDone,
        /// because the only catch covers WebException.
        /// </summary>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _headRequestEndTime = DateTime.Now;
                    // For example, a start at t and an end at t+230 ms give a _DNSTime of 230.
                    _DNSTime = (int)(_headRequestEndTime - _headRequestStartTime).TotalMilliseconds;
                        
                }
                else
                {
                    // Reached only for a non-OK status that did not throw. For example, 204
                    // becomes -204.
                    _DNSTime = (int)response.StatusCode;
                    if (_DNSTime > 0)
                        _DNSTime = -_DNSTime;
                }
                response.Close();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    _DNSTime = -1;     
                }
                else
                {
                    // An error with a response, such as 500, stores -500. Without a response,
                    // _DNSTime keeps its earlier value and is negated if positive.
                    HttpWebResponse errorResponsecode = ex.Response as HttpWebResponse;
                    if (errorResponsecode != null)
                    {
                        _DNSTime = (int)errorResponsecode.StatusCode;
                    }
                    if (_DNSTime > 0)
                        _DNSTime = -_DNSTime;
                }    
            }
            // Any exception other than WebException skips this line, and HtmlHeadRequest then
            // keeps waiting.
            allDone.Set();
        }

        /// <summary>
        /// Checks the registry opt-in and then starts the report on a new thread. A missing HPSF
        /// key, or an error while reading it, still lets the report go ahead.
        /// </summary>
        internal void SendIISReport()
        {
            try
            {
                //Get CIPOptin from registry. If CIPOptin is none, then get Install from registry. 0 stands for enrollment, 1-3 stand for logs and CIP.
                RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF");
                if (null != baseKey)
                {
                    String telemetryOptin = baseKey.GetValue("CIPOptin", "").ToString();
                    baseKey.Close();
                    // With CIPOptin "0", the report is sent only if HPHC Install is "1", "2" or
                    // "3". Any CIPOptin other than "0" or "1", including an empty one, stops the
                    // report.
                    if (String.Compare(telemetryOptin, "0") == 0)
                    {
                        RegistryKey hphcKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPHC");
                        String install = "";
                        if (hphcKey != null)
                        {
                            install = hphcKey.GetValue("Install", "").ToString();
                            hphcKey.Close();
                        }
                        if (install != "1" && install != "2" && install != "3")
                        {
                            return;
                        }
                    }
                    else if (telemetryOptin != "1")
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in SendIISReport: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            string reportAssembly = string.Empty;
            string reportUrl = "MessageViews.html";
            string baseUrl = "http://reports.example/helpandsupport/MessageViews.html";

            try
            {
                string partialPath = @"MellaDor\HP Support Solutions\Modules\HPSFReport.exe";
                string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string pfx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                // Prefers the path under Program Files and otherwise uses the x86 folder without
                // checking that the file exists; a missing file then fails signature verification
                // in SendReport.
                if (File.Exists(Path.Combine(pf, partialPath)))
                {
                    reportAssembly = Path.Combine(pf, partialPath);
                }
                else
                {
                    reportAssembly = Path.Combine(pfx86, partialPath);
                }

                Thread ts = new Thread(() => SendReport(reportAssembly, reportUrl, baseUrl));
                // As a foreground thread, it keeps the process alive until the report has been
                // sent.
                ts.IsBackground = false;
                ts.Start();

                return;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SendIISReport::Error: " + ex.Message, DebugLog.IndentType.None);
                }

                #region old code
                //Original code: using Online report method directly, reserve it until the project ReportEngine is ready.

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error when dynamic invoke offlie line API in HPSFReport.exe: " + ex.Message, DebugLog.IndentType.None);
                }

                //Post result in URL in current smart way.
                string queryUrl = GetReportContent();
                // Only reached if starting the thread throws; the report is then sent
                // synchronously on the calling thread.
                OnlineReport(baseUrl + queryUrl);
                #endregion
            }
        }

        /// <summary>
        /// Waits for the head-request thread, builds the query, and tries the report executable
        /// first. A failed signature check or a null return from its SendReport falls back to
        /// OnlineReport.
        /// </summary>
        private void SendReport(string reportAssembly, string reportUrl, string baseUrl)
        {
            try
            {
                //if head request is not complete, then wait for it to finish
                if (_result != "5" && _headrequestThread != null && _headrequestThread.ThreadState != ThreadState.Unstarted)
                {
                    // Join waits for that whole thread to end, not only the request. This is
                    // skipped when _result is "5" or when HtmlHeadRequest never ran.
                    _headrequestThread.Join();
                }

                //Post result in URL in current smart way.
                string queryUrl = GetReportContent();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("*************************queryUrl: " + queryUrl, DebugLog.IndentType.None);
                }

                //Verify HP signature in the assembly.
                if (!WinTrust.VerifyHPSignature(reportAssembly))
                {
                    // An unverified executable is never loaded; the query goes straight to the
                    // base URL.
                    OnlineReport(baseUrl + queryUrl);
                    return;
                }

                // A null result is treated as the executable lacking the entry point.
                object retObj = DynamicInvoke.Invoke(reportAssembly, "HPSFReport.ReportEngine", "SendReport", new object[] { reportUrl, queryUrl }, null, false, false);
                if (retObj == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("HPSFReport.exe doesn't support offline engine.", DebugLog.IndentType.None);
                    }

                    OnlineReport(baseUrl + queryUrl);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SendReport::Error: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        /// <summary>
        /// Builds the URL-encoded query string from device data and this instance's result, timing
        /// and error fields. It returns an empty string if any step throws.
        /// </summary>
        internal string GetReportContent()
        {
            string reportContent = string.Empty;
            try
            {
                StateData stateData = new StateData();
                PCStateData pcStateData = new PCStateData();

                String Pn = CurrentDevice.Instance.ProductNumber;
                String Pl = CurrentDevice.Instance.ProductLine;
                String Pg = CurrentDevice.Instance.ProductLineGroup;
                String Cc = SupportAssistantCommon.HPSFCountry;
                String Lc = CurrentDevice.Instance.CurrentDeviceMsgLc;
                String Uuid = SharedCommon.UUID;
                String Hpsa = pcStateData.HpsaVersion;
                String Viewer = Assembly.GetEntryAssembly().GetName().Version.ToString();
                String OS = stateData.GetOSVersion();
                String Name = string.Empty;

                // A known online message GUID is reported by its topic name, or by the GUID itself
                // when no topic was resolved.
                if (!string.IsNullOrEmpty(CurrentDevice.Instance.CurrentDeviceOnlineMsgGUID))
                {
                    Name = !string.IsNullOrEmpty(CurrentDevice.Instance.CurrentDeviceMsgOnlineTopic) ? CurrentDevice.Instance.CurrentDeviceMsgOnlineTopic : CurrentDevice.Instance.CurrentDeviceOnlineMsgGUID;
                }
                else
                {
                    // When csSettings reports no file, "_404" is appended to the topic and _result
                    // is overwritten with "3" before it goes into the query.
                    if(!csSettings.FileFound)
                    {
                        Name = (string)Application.Current.Properties["topicID"] + "_404";
                        _result = "3";
                    }
                    else
                    {
                        Name = (string)Application.Current.Properties["topicID"];
                    }
                }

                // Keeps at most 200 characters. For example, a 250-character error sends only its
                // first 200.
                String ErrorText = _errorText.Length > 200 ? _errorText.Substring(0, 200) : _errorText;
                // An unset HtmlLoadEnd sends an empty Time. Otherwise it is the navigation
                // duration: a start at t and a load end at t+1.5 s give "1500".
                string Time = HtmlLoadEnd == DateTime.MinValue ? "" : ((int)(HtmlLoadEnd - NavigateStartTime).TotalMilliseconds).ToString();

                // Time, DNSTime and Attempt are numbers and are inserted without encoding, while
                // every string field is URL-encoded.
                reportContent = string.Format("?Pn={0}&Pl={1}&Pg={2}&Cc={3}&Lc={4}&Uuid={5}&Hpsa={6}&Viewer={7}&OS={8}&Name={9}&Result={10}&Time={11}&DNSTime={12}&Attempt={13}",
                    HttpUtility.UrlEncode(Pn), HttpUtility.UrlEncode(Pl), HttpUtility.UrlEncode(Pg), HttpUtility.UrlEncode(Cc), HttpUtility.UrlEncode(Lc), HttpUtility.UrlEncode(Uuid),
                    HttpUtility.UrlEncode(Hpsa), HttpUtility.UrlEncode(Viewer), HttpUtility.UrlEncode(OS), HttpUtility.UrlEncode(Name), HttpUtility.UrlEncode(_result), Time, _DNSTime.ToString(), Attempt.ToString());

                if (!string.IsNullOrEmpty(ErrorText))
                {
                    reportContent += "&ErrorText=" + HttpUtility.UrlEncode(ErrorText);
                }
            }
            catch (Exception ex)
            {
                // An empty query makes callers post the bare base URL.
                reportContent = string.Empty;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("GetReportContent::Error: " + ex.Message, DebugLog.IndentType.None);
                }

            }
            return reportContent;
        }

        /// <summary>
        /// Sends a GET with a 10 s timeout and discards the body. Any error is only logged.
        /// </summary>
        private static void OnlineReport(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            WebResponse response = null;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.Timeout = 10000;
            try
            {
                response = request.GetResponse();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in OnlineReport: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            finally
            {
                // The response is closed so that the connection is released even though nothing is
                // read from it.
                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }
}
