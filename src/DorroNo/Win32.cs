/*
 * Declares two user32 calls and the POINT struct they take; ClientToScreen rewrites the point in
 * place from client to screen coordinates.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DorroNo
{
    /// <summary>
    /// user32 functions that place the browser window
    /// </summary>
    internal static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(Point point)
            {
                // The casts truncate toward zero, so 10.9 becomes 10 and -0.5 becomes 0.
                x = (int)point.X;
                y = (int)point.Y;
            }
        }

        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
    }
}
