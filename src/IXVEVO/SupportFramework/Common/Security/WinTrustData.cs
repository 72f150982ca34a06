/*
 * Builds the WINTRUST_DATA and WINTRUST_FILE_INFO records in the layout WinVerifyTrust reads.
 * WinTrustFileInfo copies the path into unmanaged memory, and WinTrustData copies that record into
 * its own unmanaged block and points to it. The file info must therefore stay undisposed while the
 * data is in use, and both objects need Dispose to free their memory.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Result codes of WinVerifyTrust
    /// </summary>
    public enum WinVerifyTrustResult : uint
    {
        Success = 0
    }

    /// <summary>
    /// WINTRUST_FILE_INFO: the file whose signature WinVerifyTrust checks
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public sealed class WinTrustFileInfo : IDisposable
    {
        /// <summary>
        /// Each record begins with its own size, and the private fields follow the native order;
        /// adding, removing or reordering fields changes the layout.
        /// </summary>
        private uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        private IntPtr pszFilePath;
        private IntPtr hFile = IntPtr.Zero;
        private IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(string filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemUni(filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// WINTRUST_DATA: verify one file, with no UI and no revocation check
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public sealed class WinTrustData : IDisposable
    {
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_IGNORE = 0;

        private uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        private IntPtr PolicyCallbackData = IntPtr.Zero;
        private IntPtr SIPClientData = IntPtr.Zero;
        private uint UIChoice = WTD_UI_NONE;
        private uint RevocationChecks = WTD_REVOKE_NONE;
        private uint UnionChoice = WTD_CHOICE_FILE;
        private IntPtr FileInfoPtr;
        private uint StateAction = WTD_STATEACTION_IGNORE;
        private IntPtr StateData = IntPtr.Zero;
        private IntPtr URLReference = IntPtr.Zero;
        private uint ProvFlags = 0;
        private uint UIContext = 0;

        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // Copies the fields by value, including the path pointer but not the string it points
            // to, so disposing fileInfo frees the string this copy still points to.
            Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
        }

        public void Dispose()
        {
            // Frees only the copied record block, not the path string, which belongs to the
            // WinTrustFileInfo.
            if (FileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(FileInfoPtr);
                FileInfoPtr = IntPtr.Zero;
            }
        }
    }
}
