/*
 * Reports a feedback result to a fixed web endpoint as a single GET request. Product, platform,
 * version and OS details are collected, the product number is shortened, and everything goes into
 * the query string, with the serial number in a header. The response is only closed, never read.
 * Every failure is caught and only logged when debug logging is on, so the caller never sees an
 * exception.
 */
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Reflection;
using System.Web;
using System.Windows;
using ContactTechnicalSupport;
using ContactTechnicalSupport.Model;
using System.Security.Cryptography;


namespace DorroNo
{
    //Main Interfaces
    // SendIISLog

    internal class NanoHeal
    {
        private string _iisUrl = "https://support.example/helpandsupport/Troubleshooter.html";

        internal void SendIISLog(string feedbackOption, string result, string details)
        {
            try
            {
                StateData sd = new StateData();
                PCStateData pcState = new PCStateData();

                string pn = sd.ProductNumber;
                string sn = pcState.SerialNumber;
                string pl = pcState.PL;
                string uuid = SharedCommon.UUID;
                string hpsa = pcState.HpsaVersion;
                string viewerVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                string snHealVersion = sd.GetNanoHealVersion();
                string osVersion = sd.GetOSVersion();
                // A missing "SHKey" property casts to null and is formatted as an empty Ts value.
                string ts = (string)Application.Current.Properties["SHKey"];

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("original pn is: " + pn);
                }

                // The product number is cut at the first '#' and then capped at 10 characters,
                // e.g. "ABC12UA#ABA" gives "ABC12UA"; a '#' at index 0 is kept because the test is
                // hashIndex > 0.
                int hashIndex = pn.IndexOf('#');

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("hashIndex: " + hashIndex.ToString());
                }
                pn = (hashIndex > 0) ? pn.Substring(0, hashIndex) : pn;
                pn = (pn.Length > 10) ? pn.Substring(0, 10) : pn;

                // Only the product number and details are URL-encoded; every other value goes into
                // the query as it is.
                string webURL = string.Format(_iisUrl + "?Pn={0}&Pl={1}&Uuid={2}&Hpsa={3}&Viewer={4}&SHVer={5}&OS={6}&Ts={7}&Result={8}&Details={9}&Fb={10}",
                HttpUtility.UrlEncode(pn), pl, uuid, hpsa, viewerVersion, snHealVersion, osVersion, ts, result, HttpUtility.UrlEncode(details), feedbackOption);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Send IIS log, url is: " + webURL);
                }
                WebResponse wr = null;
                try
                {
                    HttpWebRequest iisRequest;
                    iisRequest = (HttpWebRequest)WebRequest.Create(webURL);

                    if (iisRequest != null)
                    {
                        iisRequest.Proxy = WebRequest.DefaultWebProxy;
                        // Timeout is in milliseconds, so the request gives up after 10 seconds and
                        // the error is handled by the inner catch.
                        iisRequest.Timeout = 10000;

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("web request url: " + iisRequest.RequestUri);
                        }
                        iisRequest.Method = "GET";
                        // The serial number goes in the Authorization header, wrapped as
                        // "&SN=...&", instead of in the query string.
                        iisRequest.Headers.Add("Authorization", "&SN=" + sn + "&");
                    }

                    wr = iisRequest.GetResponse();
                }
                catch (Exception e)
                {
                    // Network errors are handled here, while errors from gathering data before the
                    // request reach the outer catch; both only log.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Error in SendIISLog: " + e.Message);
                    }
                }
                finally
                {
                    if (wr != null)
                    {
                        wr.Close();
                        wr.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in SendIISLog: " + ex.Message);
                }
            }
        }
    }
}
