/*
 * Wraps the Native Wifi API to list wireless interfaces and the networks each one sees.
 * ManagedWlan keeps one client handle: OpenHandle must succeed before the list calls, which pass
 * that handle in, and CloseHandle ends the session. Each list call copies the native list into a
 * managed array through ReadList and then frees the native memory, so the returned arrays outlive
 * the session.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Native Wifi API (wlanapi.dll) types and functions
    /// </summary>
    public static class Wlan
    {
        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            /// <summary>
            /// Set on the entry for the network the interface is connected to; test it with (flags
            /// &amp; Connected) != 0, since other bits can be set as well.
            /// </summary>
            Connected = 0x00000001
        }

        /// <summary>
        /// CharSet.Unicode makes each ByValTStr field a fixed run of 256 UTF-16 characters inside
        /// the struct, so field order and sizes here must match the native record for
        /// PtrToStructure to read it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public int isState;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanAvailableNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            public uint numberOfBssids;
            /// <summary>
            /// A bool in a marshalled struct is read as a 4-byte Win32 BOOL, which keeps the
            /// offsets of the fields after it in line.
            /// </summary>
            public bool networkConnectable;
            public uint wlanNotConnectableReason;
            public uint numberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] dot11PhyTypes;
            public bool morePhyTypes;
            public uint wlanSignalQuality;
            public bool securityEnabled;
            public int dot11DefaultAuthAlgorithm;
            public int dot11DefaultCipherAlgorithm;
            public WlanAvailableNetworkFlags flags;
            public uint reserved;
        }

        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanGetAvailableNetworkList(IntPtr clientHandle, [In] ref Guid interfaceGuid, uint flags, IntPtr reserved, out IntPtr availableNetworkList);

        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);
    }

    /// <summary>
    /// A client session of the Native Wifi API
    /// </summary>
    public class ManagedWlan
    {
        private IntPtr _clientHandle = IntPtr.Zero;

        public bool OpenHandle()
        {
            uint negotiatedVersion;
            // Asks for client version 2; a return of 0 is success, and any other value is an error
            // code that gives false. The negotiated version is not kept.
            return Wlan.WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out _clientHandle) == 0;
        }

        public void CloseHandle()
        {
            if (_clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(_clientHandle, IntPtr.Zero);
                _clientHandle = IntPtr.Zero;
            }
        }

        public Wlan.WlanInterfaceInfo[] EnumInterfaces()
        {
            IntPtr list;
            if (Wlan.WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out list) != 0)
            {
                // Callers get null on failure, not an empty array.
                return null;
            }
            try
            {
                return ReadList<Wlan.WlanInterfaceInfo>(list);
            }
            finally
            {
                Wlan.WlanFreeMemory(list);
            }
        }

        /// <summary>
        /// The networks an interface sees; error is set when the list can't be had
        /// </summary>
        public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Guid interfaceGuid, ref bool error)
        {
            IntPtr list;
            if (Wlan.WlanGetAvailableNetworkList(_clientHandle, ref interfaceGuid, 0, IntPtr.Zero, out list) != 0)
            {
                // error is only ever set to true, so a caller must pass it in as false to tell
                // failure from success.
                error = true;
                return null;
            }
            try
            {
                return ReadList<Wlan.WlanAvailableNetwork>(list);
            }
            finally
            {
                Wlan.WlanFreeMemory(list);
            }
        }

        public static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            // Decodes the first SSIDLength bytes as ASCII; bytes above 127 come out as '?'.
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// Reads a WLAN list: DWORD dwNumberOfItems, DWORD dwIndex, then the items
        /// </summary>
        private static T[] ReadList<T>(IntPtr list)
        {
            int count = Marshal.ReadInt32(list);
            T[] items = new T[count];
            // Skips the 8-byte header (item count at offset 0, current index at offset 4). With 2
            // WlanInterfaceInfo items of 532 bytes each (16 + 512 + 4), they are read at list+8
            // and list+540.
            IntPtr item = list + 8;
            for (int i = 0; i < count; i++)
            {
                items[i] = (T)Marshal.PtrToStructure(item, typeof(T));
                item += Marshal.SizeOf(typeof(T));
            }
            return items;
        }
    }
}
