/*
 * Changes per-user Internet Explorer settings under HKCU and reports the installed browser
 * version. SetBrowserEmulationVersion reads the current FEATURE_BROWSER_EMULATION value and writes
 * only on a change. AddTrustedSite and AddLocalIntranet send an IP address to a numbered ZoneMap
 * Ranges slot and a URL to ZoneMap Domains keys. Keys returned by GetOrCreateSubKey and
 * GetRangeKey are closed by their callers, and SetDomainNameValue closes the one it is handed.
 * ClearCookie and GetIEMajorVersion stand apart; the latter caches one WebBrowser control in a
 * static field.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using RealPresenceContent.Utilities;
using System.Runtime.InteropServices;

namespace RealPresenceContent.Model.Orion
{
    public class IEHelper
    {
        [DllImport("shell32.dll", EntryPoint = "ShellExecute", CharSet = CharSet.Auto)]
        static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);   
        public static void ClearCookie()
        {
            // Starts rundll32 hidden to run the InetCpl.cpl ClearMyTracksByProcess command with
            // argument 2. ShellExecute returns once the program is launched, so the method neither
            // waits for it to finish nor reports a failed launch.
            ShellExecute(IntPtr.Zero, "open", "rundll32.exe", " InetCpl.cpl,ClearMyTracksByProcess 2", "", ShowCommands.SW_HIDE);

        }

        /// <summary>
        /// Creates the WebBrowser control on the first call only and reuses it afterwards; its
        /// Version gives the installed Internet Explorer version, so 11.0 yields 11. The control
        /// must be created on an STA thread.
        /// </summary>
        public static int GetIEMajorVersion()
        {
            if(ieBrowser == null)
            {
                ieBrowser = new WebBrowser();
            }
            return ieBrowser.Version.Major;
        }

        #region Use Internet Explorer version 11 edge emulation mode.
        private static WebBrowser ieBrowser = null;
        /// <summary>
        /// Per-user key whose DWORD values, named by executable file name, select the document mode
        /// the WebBrowser control uses inside that program.
        /// </summary>
        private const string BROWSER_EMULATION_KEY = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        /// <summary>
        /// Returns true when the stored value already matches or was written or removed. Returns
        /// false when the key can't be opened or created, or when any registry call throws. Reading
        /// first skips the write when nothing would change.
        /// </summary>
        public static bool SetBrowserEmulationVersion(string applicationName, 
            BrowserEmulationVersion browserEmulationVersion)
        {
            LogManager.DebugMethodEnter();
            bool bSuccess = true;
            try
            {
                if(GetBrowserEmulationVersion(applicationName) != browserEmulationVersion)
                {
                    Microsoft.Win32.RegistryKey pRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BROWSER_EMULATION_KEY, true);
                    if(pRegistryKey == null)
                    {
                        // CreateSubKey's result is closed and the key reopened writable; the key
                        // is still null if creation failed.
                        Microsoft.Win32.Registry.CurrentUser.CreateSubKey(BROWSER_EMULATION_KEY)?.Close();
                        pRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BROWSER_EMULATION_KEY, true);
                    }

                    if(pRegistryKey != null)
                    {
                        // Default is expressed by removing the program's value rather than storing
                        // a number; DeleteValue with false doesn't throw when the value is already
                        // absent.
                        if(browserEmulationVersion != BrowserEmulationVersion.Default)
                        {
                            pRegistryKey.SetValue(applicationName, (int)browserEmulationVersion, 
                                Microsoft.Win32.RegistryValueKind.DWord);
                        }
                        else
                        {
                            pRegistryKey.DeleteValue(applicationName, false);
                        }
                        pRegistryKey.Close();
                    }
                    else
                    {
                        bSuccess = false;
                        LogManager.Error(string.Format("[RPWS] The registry key {0} is null.", BROWSER_EMULATION_KEY));
                    }
                }
            }
            catch(Exception ex)
            {
                bSuccess = false;
                LogManager.Exception(ex);
            }
            LogManager.DebugMethodExit();
            return bSuccess;
        }

        /// <summary>
        /// Returns Default when the key or value is missing or reading throws, for instance on a
        /// non-numeric value. So a missing entry compares equal to Default, and asking for Default
        /// with nothing stored writes nothing.
        /// </summary>
        private static BrowserEmulationVersion GetBrowserEmulationVersion(string applicationName)
        {
            LogManager.DebugMethodEnter();
            BrowserEmulationVersion result = BrowserEmulationVersion.Default;
            try
            {
                Microsoft.Win32.RegistryKey pRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BROWSER_EMULATION_KEY, false);
                if(pRegistryKey != null)
                {
                    Object value = pRegistryKey.GetValue(applicationName, null);
                    pRegistryKey.Close();
                    if(value != null)
                    {
                        result = (BrowserEmulationVersion)Convert.ToInt32(value);
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Exception(ex);
            }
            LogManager.DebugMethodExit();
            return result;
        }
        #endregion
        #region Trusted site.
        private const string ZONE_MAP_DOMAINS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
        private const string RANGES_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges";
        private const int TRUSTED_LOCAL_INTRANET_CODE = 1;
        private const int TRUSTED_SITE_CODE = 2;
        private const string ALL_PROTOCOL = "*";
        private const string RANGE_ADDRESS = ":Range";
        /// <summary>
        /// Ignores null or empty input. Text that IPAddress.TryParse accepts goes to a Ranges slot
        /// in its canonical form; anything else is handled as a URL. Registry errors on the IP path
        /// reach the caller, while the URL path logs them.
        /// </summary>
        public static void AddTrustedSite(string address)
        {
            if(string.IsNullOrEmpty(address))
            {
                return;
            }
            IPAddress ipv4Address;
            if(IPAddress.TryParse(address, out ipv4Address))
            {
                AddTrustedIpAddress(ipv4Address.ToString(), TRUSTED_SITE_CODE);
            }
            else
            {
                AddTrustedDomainName(address, TRUSTED_SITE_CODE);
            }
        }

        /// <summary>
        /// Same routing as AddTrustedSite with zone 1, except that a URL goes to
        /// AddTrustedLocalIntranet, which registers the host's parent domain rather than the host.
        /// </summary>
        public static void AddLocalIntranet(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            IPAddress ipv4Address;
            if (IPAddress.TryParse(address, out ipv4Address))
            {
                AddTrustedIpAddress(ipv4Address.ToString(), TRUSTED_LOCAL_INTRANET_CODE);
            }
            else
            {
                AddTrustedLocalIntranet(address, TRUSTED_LOCAL_INTRANET_CODE);
            }
        }

        /// <summary>
        /// The address must be an absolute URI, otherwise the Uri constructor throws and the error
        /// is logged. A two-label host is registered as is. With three labels only the last two are
        /// kept, so sub.domain.suffix writes * = 1 under Domains\domain.suffix and covers that
        /// whole domain. Any other label count is logged and nothing is written.
        /// </summary>
        private static void AddTrustedLocalIntranet(string address, int value)
        {
            try
            {
                Uri remoteServer = new Uri(address);
                string remoteHost = remoteServer.Host;
                string[] domainFragments = remoteHost.Split(new string[] { "." }, StringSplitOptions.None);
                // 0:subdomain 1:domain 2:suffix
                if (domainFragments.Length == 2)
                {
                    string subdirectory = ZONE_MAP_DOMAINS_KEY + @"\" + remoteHost;
                    SetDomainNameValue(GetOrCreateSubKey(Microsoft.Win32.Registry.CurrentUser,
                        subdirectory), value);
                }
                else if (domainFragments.Length == 3)
                {
                    string domain = domainFragments[1] + "." + domainFragments[2];
                    string subdirectory = ZONE_MAP_DOMAINS_KEY + @"\" + domain;
                    SetDomainNameValue(GetOrCreateSubKey(Microsoft.Win32.Registry.CurrentUser,
                        subdirectory), value);
                }
                else
                {
                    LogManager.Error(@"Un-supported server address.");
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        /// <summary>
        /// Writes the zone under * and the address under :Range in the slot from GetRangeKey, so
        /// adding an address again rewrites its existing slot instead of taking a second one.
        /// </summary>
        private static void AddTrustedIpAddress(string ipAddress, int value)
        {
            Microsoft.Win32.RegistryKey pRegistryKey = GetRangeKey(ipAddress);
            pRegistryKey.SetValue(ALL_PROTOCOL, value, Microsoft.Win32.RegistryValueKind.DWord);
            pRegistryKey.SetValue(RANGE_ADDRESS, ipAddress, Microsoft.Win32.RegistryValueKind.String);
            pRegistryKey.Close();
        }

        /// <summary>
        /// Scans Range1, Range2 and so on, creating each missing key. It returns the first slot
        /// whose :Range is absent or equals ipAddress, closing the keys it passes and leaving the
        /// returned one open for the caller. Example: Range1 holds another address and Range2 has
        /// no :Range, so Range1 is closed and Range2 returned. A newly created key has no :Range
        /// and is returned at once, so one call creates at most one slot.
        /// </summary>
        private static Microsoft.Win32.RegistryKey GetRangeKey(string ipAddress)
        {
            for (int index = 1; index < int.MaxValue; index++)
            {
                Microsoft.Win32.RegistryKey key = GetOrCreateSubKey(Microsoft.Win32.Registry.CurrentUser,
                    RANGES_KEY + @"\Range" + index);

                object value = key.GetValue(RANGE_ADDRESS);
                if (value == null)
                {
                    return key;
                }
                if (Convert.ToString(value) == ipAddress)
                {
                    return key;
                }
                key.Close();
            }

            throw new Exception(@"No range slot can be used.");
        }

        /// <summary>
        /// Same URL and label-count rules as AddTrustedLocalIntranet, but a three-label host keeps
        /// its first label as a child key: sub.domain.suffix writes * = 2 under
        /// Domains\domain.suffix\sub and covers only that host.
        /// </summary>
        private static void AddTrustedDomainName(string address, int value)
        {
            try
            {
                Uri remoteServer = new Uri(address);
                string remoteHost = remoteServer.Host;
                string[] domainFragments = remoteHost.Split(new string[] { "." }, StringSplitOptions.None);
                // 0:subdomain 1:domain 2:suffix
                if (domainFragments.Length == 2)
                {
                    string subdirectory = ZONE_MAP_DOMAINS_KEY + @"\" + remoteHost;
                    SetDomainNameValue(GetOrCreateSubKey(Microsoft.Win32.Registry.CurrentUser,
                        subdirectory), value);
                }
                else if (domainFragments.Length == 3)
                {
                    string domain = domainFragments[1] + "." + domainFragments[2];
                    string subdirectory = ZONE_MAP_DOMAINS_KEY + @"\" + domain;
                    Microsoft.Win32.RegistryKey key = GetOrCreateSubKey(Microsoft.Win32.Registry.CurrentUser, subdirectory);
                    string subDomain = domainFragments[0];
                    SetDomainNameValue(GetOrCreateSubKey(key, subDomain), value);
                    key.Close();
                }
                else
                {
                    LogManager.Error(@"Un-supported server address.");
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        /// <summary>
        /// Writes value under * only when it is absent or different. It closes the key it is handed
        /// before returning, so callers must not use that key afterwards.
        /// </summary>
        private static void SetDomainNameValue(Microsoft.Win32.RegistryKey subDomainRegistryKey, int value)
        {
            object valueObject = subDomainRegistryKey.GetValue(ALL_PROTOCOL);
            if (valueObject == null || Convert.ToInt32(valueObject) != value)
            {
                subDomainRegistryKey.SetValue(ALL_PROTOCOL, value, Microsoft.Win32.RegistryValueKind.DWord);
            }
            subDomainRegistryKey.Close();
        }

        /// <summary>
        /// Opens subKeyPath for writing, or creates it with read-write access when it doesn't
        /// exist; CreateSubKey also creates missing intermediate keys in a backslash path. The
        /// caller must close the returned key.
        /// </summary>
        private static Microsoft.Win32.RegistryKey GetOrCreateSubKey(Microsoft.Win32.RegistryKey parentKey, string subKeyPath)
        {
            Microsoft.Win32.RegistryKey pRegistryKey = parentKey.OpenSubKey(subKeyPath, true);
            if (pRegistryKey == null)
            {
                pRegistryKey = parentKey.CreateSubKey(subKeyPath,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            return pRegistryKey;
        }
        #endregion
    }
}
