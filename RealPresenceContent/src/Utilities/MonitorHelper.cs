/*
 * Declares the Win32 DEVMODE layout and the ANSI EnumDisplaySettings import, so a caller can read
 * a monitor's display mode; dmPelsWidth and dmPelsHeight give its resolution in pixels, unscaled
 * by DPI settings.
 */
using System.Runtime.InteropServices;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Reads a monitor's physical resolution through user32's EnumDisplaySettings.
    /// </summary>
    public class MonitorHelper
    {
        public struct PysicalResolution
        {
            public int Width;
            public int Height;
        }

        /// <summary>
        /// This sequential ANSI layout matches DEVMODEA, so fields must stay in this order, and
        /// Ansi keeps each 32-character name at 32 bytes; set dmSize to Marshal.SizeOf of this
        /// struct before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        public static class User_32
        {
            /// <summary>
            /// Returns nonzero on success and 0 once modeNum passes the last mode; a null
            /// deviceName means the current display, and modeNum -1 (ENUM_CURRENT_SETTINGS) reads
            /// the mode in use.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Ansi)]
            public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);
        }
    }
}
