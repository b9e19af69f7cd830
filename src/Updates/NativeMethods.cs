/*
 * Declares Win32 interop for finding windows by class or title, enumerating top-level windows
 * through a callback, reading class names and titles into caller buffers, posting messages such as
 * WM_CLOSE, and querying the taskbar through SHAppBarMessage with an APPBARDATA block.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace QuadaRo.Updates
{
    /// <summary>
    /// EnumWindows calls this once per top-level window, and returning false stops the enumeration.
    /// </summary>
    public delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);

    /// <summary>
    /// The values match the Win32 edge numbers returned in APPBARDATA.uEdge.
    /// </summary>
    public enum TaskBarEdge
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    }

    /// <summary>
    /// The sequential layout of four ints mirrors the Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct APPBARDATA
    {
        /// <summary>
        /// cbSize must hold Marshal.SizeOf of this struct before SHAppBarMessage is called.
        /// </summary>
        public int cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public UInt32 uEdge;
        public RECT rc;
        public IntPtr lParam;
    }

    internal enum TaskBarMessage
    {
        /// <summary>
        /// 4 and 5 are the Win32 message numbers for ABM_GETSTATE and ABM_GETTASKBARPOS.
        /// </summary>
        GetTaskBarState = 4,
        GetTaskBarPos = 5
    }

    internal enum ABSFlag
    {
        /// <summary>
        /// These are bits in the state result, so test them with &amp;.
        /// </summary>
        ABS_AUTOHIDE = 1,
        ABS_ALWAYSONTOP = 2
    }

    internal static class NativeMethods
    {
        public const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// PostMessage queues the message and returns without waiting for it to be handled.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// The returned length excludes the terminator, so the GetWindowText buffer needs length +
        /// 1.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("shell32.dll")]
        public static extern uint SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);
    }
}
