/*
 * Tells whether Windows is version 10 or later by reading the major version number from the
 * registry.
 */
using System;
using Microsoft.Win32;

namespace RealPresenceContent.Utilities
{
    public static class WindowsUtil
    {
        /// <summary>
        /// Read from the registry, because Environment.OSVersion reports 6.2 on Windows 10 to a
        /// program without a compatibility manifest.
        /// </summary>
        public static bool IsWindows10OrGreater
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        // A missing key or value gives null and so false, as does any exception
                        // while reading; a value of 10 or more gives true.
                        object major = key == null ? null : key.GetValue("CurrentMajorVersionNumber");
                        return major != null && Convert.ToInt32(major) >= 10;
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Exception(exception);
                    return false;
                }
            }
        }
    }
}
