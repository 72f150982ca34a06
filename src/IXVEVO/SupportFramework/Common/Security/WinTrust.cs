/*
 * Checks whether a file has a valid embedded Authenticode signature and whether the signing
 * certificate's subject names one of an accepted set of publishers. VerifyEmbeddedSignature hands
 * the file to WinVerifyTrust in the native wintrust.dll. VerifyHPSignature and VerifySignature
 * call it first, and only then read the signer certificate with
 * X509Certificate.CreateFromSignedFile and match its subject lines from SubjectFields. Both public
 * checks run under one shared static lock, so only one of them runs at a time in the process, and
 * both turn any exception into false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// This class uses the Win32 API function WinVerifyTrust to verify disitial signatures for code files
    /// </summary>
    public sealed class WinTrust
    {
        /// <summary>
        /// Passed as the window handle to WinVerifyTrust, this value tells it there is no
        /// interactive user, so verification runs without prompting anyone.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Shared by VerifyHPSignature and VerifySignature, so a check in one blocks the other;
        /// VerifyEmbeddedSignature takes no lock of its own.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Action identifier that selects the generic Authenticode verification policy; it is
        /// parsed into a Guid on every call.
        /// </summary>
        private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        /// <summary>
        /// Win32 API function
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In]WinTrustData pWVTData);

        /// <summary>
        /// The class holds only static members, and the private constructor keeps it from being
        /// instantiated.
        /// </summary>
        private WinTrust()
        {
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/aa382384(v=VS.85).aspx
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            // Both start as null so the finally block disposes only what was created; if the
            // WinTrustData constructor throws, the file info made before it is still disposed.
            WinTrustFileInfo winTrustFileInfo = null;
            WinTrustData winTrustData = null;
            try
            {
                winTrustFileInfo = new WinTrustFileInfo(fileName);
                winTrustData = new WinTrustData(winTrustFileInfo);
                var uid = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

                // Only the Success result counts as trusted, and any other result value gives
                // false. Exceptions from the constructors or from this call are not caught here
                // and reach the caller.
                var result = WinVerifyTrust(INVALID_HANDLE_VALUE, uid, winTrustData);
                var finalResult = result == WinVerifyTrustResult.Success;
                if (!finalResult && DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"file {fileName} is not signed, error code: {result.ToString()}", DebugLog.IndentType.NoChange);
                }
                return finalResult;
            }
            finally
            {
                if (winTrustFileInfo != null)
                {
                    winTrustFileInfo.Dispose();
                }

                if (winTrustData != null)
                {
                    winTrustData.Dispose();
                }
            }
        }

        /// <summary>
        /// The fields of the certificate's subject in lower case, one an entry, so that text inside one field's value can't pass for another field
        /// </summary>
        private static string[] SubjectFields(X509Certificate x509Cert)
        {
            // Example: a subject with CN=Name One and O=Org Two decodes to one attribute per line
            // and becomes the entries 'cn=name one' and 'o=org two', so the checks compare whole
            // attribute lines and a comma inside one value cannot split it.
            return new X509Certificate2(x509Cert).SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).ToLowerInvariant().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Verify a file has embedded digital signature and IXVEVO certificates
        /// </summary>
        public static bool VerifyHPSignature(string fileName)
        {
            lock (_locker)
            {
                // While this read stream with FileShare.Read is open, other readers can open the
                // file but writers cannot, so the file cannot be rewritten between the trust check
                // and the certificate read. When the file does not exist, the stream stays null
                // and the checks below run on the name anyway.
                FileStream isFileLocked = null;
                try
                {
                    if (File.Exists(fileName))
                    {
                        isFileLocked = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    if (!VerifyEmbeddedSignature(fileName))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("VerifyEmbeddedSignature false");
                        }

                        return false;
                    }

                    // Reads the signer certificate from the file; the Subject string is used only
                    // for logging, and the match itself uses SubjectFields.
                    X509Certificate x509Cert = X509Certificate.CreateFromSignedFile(fileName);
                    string sCert = x509Cert.Subject;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("sCert: " + sCert);
                    }

                    string[] fields = SubjectFields(x509Cert);
                    // A subject is accepted when any line starts with either listed organization
                    // or common-name prefix, or when both lines of the exact organization and
                    // common-name pair are present, with or without the trailing period. A prefix
                    // match lets extra text follow the name, while the pair check needs each whole
                    // line to match.
                    if (fields.Any(f => f.StartsWith("o=velvito-calmelix"))
                        || fields.Any(f => f.StartsWith("cn=velvito calmelix"))
                        || ((fields.Contains("o=hp inc.") && fields.Contains("cn=hp inc."))
                        || (fields.Contains("o=hp inc") && fields.Contains("cn=hp inc"))))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("VerifyHPSignature CryptographicException: " + ex.Message);
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("VerifyHPSignature exception: " + ex.Message);
                    }

                    return false;
                }
                finally
                {
                    // Closing the stream lifts the write block set up above; this runs after the
                    // result is decided, on every path.
                    if (isFileLocked != null)
                    {
                        isFileLocked.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Verify a file has embedded digital signature and IXVEVO or Microsoft certificates
        /// </summary>
        public static bool VerifySignature(string fileName)
        {
            // Same sequence as VerifyHPSignature, but the file is not held open and failures are
            // not logged.
            lock (_locker)
            {
                try
                {
                    if (!VerifyEmbeddedSignature(fileName))
                    {
                        return false;
                    }

                    X509Certificate x509Cert = X509Certificate.CreateFromSignedFile(fileName);
                    string sCert = x509Cert.Subject;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("sCert: " + sCert);
                    }

                    string[] fields = SubjectFields(x509Cert);
                    // Accepts the same subjects as VerifyHPSignature, plus a pair whose
                    // organization and common-name lines both start with the Microsoft name.
                    if (fields.Any(f => f.StartsWith("o=velvito-calmelix"))
                        || fields.Any(f => f.StartsWith("cn=velvito calmelix"))
                        || ((fields.Contains("o=hp inc.") && fields.Contains("cn=hp inc."))
                        || (fields.Contains("o=hp inc") && fields.Contains("cn=hp inc"))
                        || (fields.Any(f => f.StartsWith("o=microsoft corporation")) && fields.Any(f => f.StartsWith("cn=microsoft corporation")))))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
