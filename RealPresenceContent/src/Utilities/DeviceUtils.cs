using System;
using System.Drawing;
using System.Windows.Forms;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Finds the monitors of this computer and the one a window is on.
    /// </summary>
    public static class DeviceUtils
    {
        public static Screen GetScreen(int hwnd)
        {
            return GetScreen(new IntPtr(hwnd));
        }

        public static Screen GetScreen(IntPtr hwnd)
        {
            return Screen.FromHandle(hwnd);
        }

        public static Rectangle GetScreenBounds(IntPtr hwnd)
        {
            return GetScreen(hwnd).Bounds;
        }

        public static Screen[] GetScreens()
        {
            return Screen.AllScreens;
        }
    }
}
