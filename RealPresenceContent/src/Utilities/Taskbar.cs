/*
 * Finds the taskbar's top-level window by its class name and asks Windows to repaint all of it;
 * when no such window exists, nothing happens.
 */
using System;
using System.Runtime.InteropServices;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Asks the Windows taskbar to redraw itself.
    /// </summary>
    public static class Taskbar
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool InvalidateRect(IntPtr hwnd, IntPtr rect, bool erase);

        public static void Refresh()
        {
            // A null window name matches any title, so only the class name decides which window is
            // found.
            IntPtr taskbar = FindWindow("Shell_TrayWnd", null);
            if (taskbar != IntPtr.Zero)
            {
                InvalidateRect(taskbar, IntPtr.Zero, true);
            }
        }
    }
}
