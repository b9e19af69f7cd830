/*
 * Provides native window and shell helpers for the update code. It enumerates top-level windows
 * and posts WM_CLOSE to HTML Help windows whose titles contain either of two keywords. It also
 * reads the taskbar's edge, its rectangle and whether it auto-hides. STSDOWNLOAD defines a
 * fixed-size Unicode record layout for passing download status across the native boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace QuadaRo.Updates
{
    /// <summary>
    /// Field order and sizes are the native layout. Each ByValTStr SizeConst counts characters
    /// including the terminating NUL, so GUID holds at most 63 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class STSDOWNLOAD
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string GUID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Description;
        public int nProgress;
        public int nStatus;
    }
    public static class PlatformInterop
    {
        /// <summary>
        /// PostMessage queues WM_CLOSE and returns at once, so the windows may still be open when
        /// this method returns.
        /// </summary>
        public static void CloseTSHelpWindows()
        {
            List<IntPtr> helpWindows = getTSHelpWindows();
            foreach (var window in helpWindows)
            {
                NativeMethods.PostMessage(window, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private static List<IntPtr> getTSHelpWindows()
        {
            List<IntPtr> list = new List<IntPtr>();

            // The GCHandle lets the managed list travel through EnumWindows as the IntPtr lParam.
            // The finally block frees it even if enumeration throws.
            GCHandle listHandle = GCHandle.Alloc(list);
            try
            {
                EnumWindowProc childProc = new EnumWindowProc(EnumWindow);
                NativeMethods.EnumWindows(childProc, GCHandle.ToIntPtr(listHandle));
            }
            finally
            {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return list;
        }

        /// <summary>
        /// Returning true continues the enumeration. Returning false stops it, which happens only
        /// when the lParam does not resolve to the list.
        /// </summary>
        private static bool EnumWindow(IntPtr handle, IntPtr pointer)
        {
            GCHandle gch = GCHandle.FromIntPtr(pointer);
            List<IntPtr> list = gch.Target as List<IntPtr>;
            if (list == null)
            {
                return false;
            }
            if (isTSHelpWindow(handle))
            {
                list.Add(handle);
            }
            return true;
        }

        private static bool isTSHelpWindow(IntPtr hWnd)
        {
            StringBuilder name = new StringBuilder(128);
            // Returns 0 on failure, and names longer than the 128-char buffer are truncated.
            int length = NativeMethods.GetClassName(hWnd, name, name.Capacity);
            if (length != 0)
            {
                string s = name.ToString();
                // The class name comparison ignores case. The title is lowercased so that the
                // keyword match also ignores case.
                if (string.Compare(s, "HH Parent", true) == 0)
                {
                    // We know it is the help window make sure it is one of ours
                    int titleLen = NativeMethods.GetWindowTextLength(hWnd);
                    // The extra char leaves room for the terminating NUL that GetWindowText
                    // writes.
                    StringBuilder title = new StringBuilder(titleLen + 1);
                    NativeMethods.GetWindowText(hWnd, title, title.Capacity);
                    string titleText = title.ToString().ToLower();
                    if (titleText.Contains("quadaro") || titleText.Contains("easylanguage"))
                    {
                        return true;
                    }
                    else
                    {
                        // It is not the help window we are after.
                        return false;
                    }
                }
                else
                {
                    // Not the window we are supposed to focus on
                    return false;
                }
            }
            else
            {
                // UI was unable to determine name of window; work is done
                return false;
            }
        }

        /// <summary>
        /// The edge defaults to Bottom and autoHide to false. These defaults remain when uEdge
        /// matches no known edge or the state flags match no listed combination.
        /// </summary>
        public static void GetTaskBarInfo(out TaskBarEdge taskBarEdge, out RECT box, out bool autoHide)
        {
            APPBARDATA abd = new APPBARDATA();
            autoHide = false;
            taskBarEdge = TaskBarEdge.Bottom;
            // The position query fills uEdge and rc in abd.
            NativeMethods.SHAppBarMessage((uint)TaskBarMessage.GetTaskBarPos, ref abd);
            switch (abd.uEdge)
            {
                case (UInt32)TaskBarEdge.Bottom:
                    taskBarEdge = TaskBarEdge.Bottom;
                    break;
                case (UInt32)TaskBarEdge.Top:
                    taskBarEdge = TaskBarEdge.Top;
                    break;
                case (UInt32)TaskBarEdge.Left:
                    taskBarEdge = TaskBarEdge.Left;
                    break;
                case (UInt32)TaskBarEdge.Right:
                    taskBarEdge = TaskBarEdge.Right;
                    break;
            }
            box = abd.rc;
            // A fresh struct keeps the earlier position results from going into the state query.
            abd = new APPBARDATA();
            uint flags = NativeMethods.SHAppBarMessage((uint)TaskBarMessage.GetTaskBarState, ref abd);

            // Flags are compared as exact values: AUTOHIDE alone or combined with ALWAYSONTOP
            // gives true, and ALWAYSONTOP alone or 0 gives false.
            if (flags == (uint)ABSFlag.ABS_ALWAYSONTOP)
            {
                autoHide = false;
            }
            else if (flags == (uint)ABSFlag.ABS_AUTOHIDE)
            {
                autoHide = true;
            }
            else if (flags == ((uint)ABSFlag.ABS_AUTOHIDE | (uint)ABSFlag.ABS_ALWAYSONTOP))
            {
                autoHide = true;
            }
            else if (flags == 0)
            {
                autoHide = false;
            }
        }
    }
}
