/*
 * Watches one registry key for value changes on a background thread and raises RegChanged after
 * each change. Monitor opens the key with notify access, then loops on a blocking
 * RegNotifyChangeKeyValue call that is set up again after each event; the loop ends and the key is
 * closed when that call or the open fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace DorroNo
{
    /// <summary>
    /// Raises RegChanged each time a value of a registry key changes (advapi32 change notification)
    /// </summary>
    internal class RegistryMonitor
    {
        /// <summary>
        /// The only access right requested, which is the one change notification needs.
        /// </summary>
        private const int KEY_NOTIFY = 0x0010;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x0004;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        private readonly IntPtr _hive;
        private readonly string _subKey;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            // RegistryHive values are the predefined root key handles, so the cast gives a handle
            // RegOpenKeyEx accepts as the parent key.
            _hive = new IntPtr((int)hive);
            _subKey = subKey;
        }

        /// <summary>
        /// Watches the key on a background thread
        /// </summary>
        public void Start()
        {
            Thread thread = new Thread(Monitor);
            // A background thread does not keep the process alive. Each Start call adds another
            // watcher, so two calls raise RegChanged twice per change.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Monitor()
        {
            IntPtr key = IntPtr.Zero;
            try
            {
                if (RegOpenKeyEx(_hive, _subKey, 0, KEY_NOTIFY, out key) != 0)
                {
                    return;
                }

                // watchSubtree false and the LAST_SET filter limit events to value changes of this
                // key alone. RegChanged is raised on this thread, so handlers that touch WPF must
                // switch to the UI thread.
                while (RegNotifyChangeKeyValue(key, false, REG_NOTIFY_CHANGE_LAST_SET, IntPtr.Zero, false) == 0)
                {
                    if (RegChanged != null)
                    {
                        RegChanged(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("RegistryMonitor::Monitor: error: " + ex.Message);
                }
            }
            finally
            {
                if (key != IntPtr.Zero)
                {
                    RegCloseKey(key);
                }
            }
        }
    }
}
