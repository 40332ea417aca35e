/*
 * Finds nearby devices from Bluetooth LE beacon payloads, confirms each one with HTTPS REST calls,
 * and keeps the results in a shared list that subscribers receive through HendrixDetected. Beacon
 * events flow from the beacon engine into _beaconEngine_BeaconDetected, which extracts four
 * address bytes, throttles repeats per address for 120 seconds, and passes them to
 * ProcessDetectedIpAddressSignal. That method queries the device and adds or updates its
 * HendrixInfo entry. Two dispatcher timers look after the list: one prunes entries not seen for
 * 130 seconds, and the other re-raises HendrixDetected every minute. The rest wraps REST endpoints
 * of the paired device and turns panel-layout messages from the engine's web socket into
 * cloud-file and local-file state events for the current sharing items. Room-info and PIN URLs
 * take their path from SmartPairingManager's current connection item, so that item must exist
 * before those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Configuration;
using RealPresenceContent.ViewModel;
using RealPresenceContent.ViewModel.SignInMode;
using RealPresenceContent.Model.Pholio;
using RealPresenceContent.Model.Pholio.JsonData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.GsHdxDevice;
using System.Net;

namespace RealPresenceContent.Model.Hendrix
{
    /// <summary>
    /// Beacon scanning, the power-mode handler and the GUID filters are set up only on Windows 10
    /// or later, while the one-minute broadcast timer starts on every platform.
    /// </summary>
    public class HendrixManager : IHendrixManager
    {
        private const string HENDRIX_CONFIG_URL_FORMAT = "https://{0}/rest/{1}config";
        private const string HENDRIX_SYSTEM_ROOM_URL_FORMAT = "https://{0}/rest/{1}system/room";
        private const string HENDRIX_TRIGGER_PIN_URL_FORMAT = "https://{0}/rest/{1}clustercontrol/pin";
        /// <summary>
        /// The id and state slots may be empty: GetContentLayoutState passes an empty id for null
        /// and an empty state for PanelViewState.allState.
        /// </summary>
        private const string HENDRIX_GET_LAYOUTCONTROL_FORMAT = "https://{0}/rest/current/uicontrol/panel?id={1}&state={2}&pin={3}";
        private const string HENDRIX_SET_LAYOUTCONTROL_FORMAT = "https://{0}/rest/current/uicontrol/panel?pin={1}";
        private const string HENDRIX_END_SESSION = "https://{0}/rest/current/collaboration/session?pin={1}";
        private const string HENDRIX_SUPPORT_LAYOUT_CONTROL_INFO = "https://{0}/rest/current";
        private const string HENDRIX_CONTENT_SAVING_AVAILABLE = "https://{0}/rest/collaboration/contentsavestatus?pin={1}";
        
        /// <summary>
        /// Prune timer. Every 5 seconds it drops list entries whose LastDetectedTime is 130 seconds
        /// or more old. It runs only while beacon detection is active and is stopped on suspend.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_iBeaconDectedTimer;
        /// <summary>
        /// Broadcast timer. Every minute it re-raises HendrixDetected with the whole list, so
        /// subscribers see removals made by the prune timer, which raises no event of its own.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_detectedEventTImer;
        /// <summary>
        /// Payloads of 23 bytes or more are accepted as address beacons only when the GUID in bytes
        /// 2..17 equals this value. It is set from configuration or a built-in default only on
        /// Windows 10 or later, and otherwise stays Guid.Empty.
        /// </summary>
        private Guid m_ipAddressGuidFilter;
        private Guid m_locatorGuidFilter;
        /// <summary>
        /// Stops OpenWebSocket from subscribing the engine's layout and error events more than
        /// once. CloseWebSocket clears it.
        /// </summary>
        private bool bRegistEventHandler = false;

        private IBeaconEngine m_beaconEngine;
        private IHendrixEngine m_HendrixEngine;
        public event EventHandler<HendrixListEventArgs> HendrixDetected;
        public event EventHandler<OpenWebSocketForCloudEventArgs> OpenWebSocketForCloudErrorNotified;
        public event EventHandler<CloudFileEventArgs> CloudFileStateChangeDetected;
        public event EventHandler<CloudFileSwitchBtnEnableEventArgs> CloudFileSwitchBtnEnableStateChangeDetected;
        public event EventHandler<LocalFileEventArgs> LocalFileStateChangeDetected;
        public event EventHandler<LocalFileEventArgs> LocalFileToolBarStateChangeDetected;
        public event EventHandler<LocalFileSwitchBtnEnableEventArgs> LocalFileSwitchBtnEnableStateChangeDetected;
        public event EventHandler<LocalFileSwitchBtnEnableEventArgs> LocalFileToolBarSwitchBtnEnableStateChangeDetected;
        public event EventHandler<SystemNameGotEventArgs> SystemNameGot;

        /// <summary>
        /// Shared detection list. Writes happen under lock(this). The prune timer replaces the
        /// whole list object instead of editing it, so references taken earlier through
        /// DectedHendixInfoList or event arguments keep pointing at the old list.
        /// </summary>
        private List<HendrixInfo> m_dectedHendixInfoList;
        public List<HendrixInfo> DectedHendixInfoList { get { return m_dectedHendixInfoList; } }
        /// <summary>
        /// Per-address throttle for raw beacons, keyed by the dotted address string. Entries are
        /// added on first sight and afterwards only have their time refreshed; nothing in this
        /// class removes them.
        /// </summary>
        private List<BLEDetectedInfo> m_BleDetectInfoList;
        /// <summary>
        /// Status of the last REST call made by GetHendrixInfo. ProcessDetectedIpAddressSignal
        /// reads it right after a failed call to decide whether to try GetTrioInfo. An exception
        /// inside GetHendrixInfo leaves the previous value in place.
        /// </summary>
        public System.Net.HttpStatusCode LastHttpErrCode { get; private set; } = HttpStatusCode.OK;
        /// <summary>
        /// The system-name subscription made here is the same one AddTrioCallBack adds. Calling
        /// AddTrioCallBack without first calling RemoveTrioCallBack therefore makes
        /// HendrixManager_PPCIPSysNameGot run twice per event.
        /// </summary>
        public HendrixManager()
        {
            m_dectedHendixInfoList = new List<HendrixInfo>();
            m_BleDetectInfoList = new List<BLEDetectedInfo>();
            m_beaconEngine = BeaconEngine.Instance();
            m_HendrixEngine = HendrixEngine.Instance();

            m_HendrixEngine.PPCIPSysNameGot += new EventHandler<PPCIPSysNameEventArgs>(HendrixManager_PPCIPSysNameGot);

            m_iBeaconDectedTimer = new DispatcherTimer();
            m_iBeaconDectedTimer.Interval = new TimeSpan(0, 0, 5);
            m_iBeaconDectedTimer.Tick += new EventHandler(m_iBeaconDectedTimer_Tick);
            m_detectedEventTImer = new DispatcherTimer();
            m_detectedEventTImer.Interval = TimeSpan.FromMinutes(1);
            m_detectedEventTImer.Tick += new EventHandler(m_detectedEventTImer_Tick);
            // Started unconditionally, unlike the prune timer, so the minute broadcast also runs
            // on systems older than Windows 10, where no beacon scan happens.
            m_detectedEventTImer.Start();

            if (WindowsUtil.IsWindows10OrGreater)
            {
                // A configured value must parse as a GUID. A malformed value makes new Guid throw
                // FormatException, and construction fails.
                string ipAddressGuidstring = ConfigurationManager.AppSettings["BLE_SIGNAL_GUID_IP_ADDRESS"];
                if (!String.IsNullOrEmpty(ipAddressGuidstring))
                {
                    m_ipAddressGuidFilter = new Guid(ipAddressGuidstring);
                }
                else
                {
                    m_ipAddressGuidFilter = new Guid("{9347a518-755c-ae49-af6d-3edda84dffc3}");
                }

                string locatorGuidString = ConfigurationManager.AppSettings["BLE_SIGNAL_GUID_LOCATOR"];
                if (!String.IsNullOrEmpty(locatorGuidString))
                {
                    m_locatorGuidFilter = new Guid(locatorGuidString);
                }
                else
                {
                    m_locatorGuidFilter = new Guid("{9347a518-755c-ae49-af6d-3edda84dffc4}");
                }
                // The handler is attached before scanning starts, so beacons reported as soon as
                // the scan begins reach it.
                m_beaconEngine.BeaconDetected += _beaconEngine_BeaconDetected;
                StartBeaconDetect();
                // Registered only on Windows 10 or later, matching the beacon scan it pauses and
                // resumes.
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            }
        }

        /// <summary>
        /// Stops the scan and the prune timer on suspend and restarts both on resume. The IsEnabled
        /// checks avoid starting a running timer or stopping a stopped one. Time spent suspended
        /// still counts toward the 130-second prune limit, because LastDetectedTime is not
        /// adjusted.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    LogManager.Debug("HendrixManager::Detected system resumed, start beacon scan and timeout timer");
                    m_beaconEngine.StartBeaconScan();
                    if (!m_iBeaconDectedTimer.IsEnabled)
                        m_iBeaconDectedTimer.Start();
                    break;
                case PowerModes.Suspend:
                    LogManager.Debug("HendrixManager::Detected system suspended, stop beacon scan and timeout timer");
                    m_beaconEngine.StopBeaconScan();
                    if (m_iBeaconDectedTimer.IsEnabled)
                        m_iBeaconDectedTimer.Stop();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the event even when the list is empty, so subscribers learn that every device has
        /// gone.
        /// </summary>
        void m_detectedEventTImer_Tick(object sender, EventArgs e)
        {
            if (m_dectedHendixInfoList != null)
            {
                RaisedHendrixDetectedEvent(m_dectedHendixInfoList);
            }
        }

        /// <summary>
        /// Builds a new list of the entries detected within the last 130 seconds and swaps it in
        /// only if at least one entry was dropped. For example, an entry last seen 131 seconds ago
        /// is logged and left out, while one seen 129 seconds ago is kept. Any exception is
        /// swallowed so the timer keeps ticking.
        /// </summary>
        void m_iBeaconDectedTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_dectedHendixInfoList.Count > 0)
                {
                    List<HendrixInfo> hendixInfoList = new List<HendrixInfo>();
                    foreach (HendrixInfo info in m_dectedHendixInfoList)
                    {
                        if ((DateTime.Now - info.LastDetectedTime).TotalSeconds < 130)
                        {
                            hendixInfoList.Add(info);
                        }
                        else
                        {
                            LogManager.Debug("[Hendrix] One device can't be detected in 130s, remove it. Name : {0}, IPAddress : {1}", info.Name, info.IpAddress);
                        }
                    }
                    // Comparing counts is enough, because the new list is a filtered subset of the
                    // old one.
                    if (hendixInfoList.Count < m_dectedHendixInfoList.Count)
                    {
                        lock (this)
                        {
                            m_dectedHendixInfoList = hendixInfoList;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Start and stop do nothing before Windows 10, where the scan filters and power handler
        /// were never set up.
        /// </summary>
        public void StartBeaconDetect()
        {
            if (WindowsUtil.IsWindows10OrGreater)
            {
                m_beaconEngine.StartBeaconScan();
                m_iBeaconDectedTimer.Start();
            }
        }

        public void StopBeaconDetect()
        {
            if (WindowsUtil.IsWindows10OrGreater)
            {
                m_beaconEngine.StopBeaconScan();
                m_iBeaconDectedTimer.Stop();
            }
        }

        /// <summary>
        /// Runs for each beacon the engine reports. Two payload layouts are recognised, and each
        /// yields four address bytes for ProcessDetectedIpAddressSignal. The bytes are tagged
        /// DEVICE_GUID or DEVICE_AIRPLAY so that method knows whether to decode them.
        /// </summary>
        void _beaconEngine_BeaconDetected(object sender, BeaconDetectedEventArgs e)
        {
            // A payload is read as an IP beacon only when it has at least 23 bytes: bytes 2..17
            // hold a 16-byte GUID and bytes 18..21 hold the encoded address. Shorter payloads fall
            // through to the 0x09 0x06 0x03 0xCB check, which tests for at least 8 bytes first.
            if (e.PayloadData.Length >= 23)
            { // Get IP address informations
                // new Guid(byte[]) reads the first three GUID fields little-endian, so the filter
                // must be written in that same layout for bytes 2..17 to compare equal.
                byte[] guidData = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    guidData[i] = e.PayloadData[i + 2];
                }
                Guid g = new Guid(guidData);
                // A long payload whose GUID differs is dropped here without logging. It never
                // reaches the shorter header check below.
                if (m_ipAddressGuidFilter == g)
                {
                    byte[] ipBytes = new byte[4] { e.PayloadData[18], e.PayloadData[19], e.PayloadData[20], e.PayloadData[21] };
                    // The address is decoded here only to form the throttle key.
                    // ProcessDetectedIpAddressSignal receives the raw bytes and decodes them
                    // again.
                    string ipString = DecryptIpAddress(ipBytes);
                    bool bContain = false;
                    // The same address seen again within 120 seconds is ignored. After that, its
                    // time is refreshed and it is processed once more.
                    for (int i = 0; i < m_BleDetectInfoList.Count; ++i)
                    {
                        if (m_BleDetectInfoList[i].DetectedIpAddress.Equals(ipString))
                        {
                            bContain = true;
                            if (DateTime.Now.Subtract(m_BleDetectInfoList[i].LastDetectedTime) < TimeSpan.FromSeconds(120))
                            {
                                //Scan the same IP address within 120s, ignore it.
                                break;
                            }
                            else
                            {
                                m_BleDetectInfoList[i].LastDetectedTime = DateTime.Now;
                                ProcessDetectedIpAddressSignal(e, ipBytes, DetectedType.DEVICE_GUID);
                                break;
                            }
                        }
                    }

                    // First sighting of this address: record it and process it at once.
                    if (bContain == false)
                    {
                        BLEDetectedInfo info = new BLEDetectedInfo(ipString, DetectedType.DEVICE_GUID, DateTime.Now);
                        m_BleDetectInfoList.Add(info);
                        ProcessDetectedIpAddressSignal(e, ipBytes, DetectedType.DEVICE_GUID);
                    }

                }
            }
            else if (e.PayloadData.Length >= 8 && e.PayloadData[0] == 0x09 && e.PayloadData[1] == 0x06 && e.PayloadData[2] == 0x03 && e.PayloadData[3] == 0xCB)
            {
                // In this layout, bytes 4..7 are the address in plain order. For example, payload
                // bytes 0A 00 00 05 give 10.0.0.5.
                byte[] ipBytes = new byte[4] { e.PayloadData[4], e.PayloadData[5], e.PayloadData[6], e.PayloadData[7] };
                string ipString = String.Format("{0}.{1}.{2}.{3}", ipBytes[0], ipBytes[1], ipBytes[2], ipBytes[3]);
                // Uses the same 120-second throttle and the same list as the GUID branch, so an
                // address already seen through either layout is throttled for both.
                bool bContain = false;
                for (int i = 0; i < m_BleDetectInfoList.Count; ++i)
                {
                    if (m_BleDetectInfoList[i].DetectedIpAddress.Equals(ipString))
                    {
                        bContain = true;
                        if (DateTime.Now.Subtract(m_BleDetectInfoList[i].LastDetectedTime) < TimeSpan.FromSeconds(120))
                        {
                            //Scan the same IP address within 120s, ignore it.
                            break;
                        }
                        else
                        {
                            m_BleDetectInfoList[i].LastDetectedTime = DateTime.Now;
                            ProcessDetectedIpAddressSignal(e, ipBytes, DetectedType.DEVICE_AIRPLAY);
                            break;
                        }
                    }
                }

                if (bContain == false)
                {
                    BLEDetectedInfo info = new BLEDetectedInfo(ipString, DetectedType.DEVICE_AIRPLAY, DateTime.Now);
                    m_BleDetectInfoList.Add(info);
                    ProcessDetectedIpAddressSignal(e, ipBytes, DetectedType.DEVICE_AIRPLAY);
                }
            }
            else
            {
                // Any other payload is only logged, with its length.
                LogManager.Error("device payload data len is {0}", e.PayloadData.Length);
            }
        }

        /// <summary>
        /// Turns an address into a list entry. For a known address it refreshes the time, signal
        /// strength and beacon name, then re-queries the device at most once per 120 seconds. An
        /// address-less entry that came from a cloud location is filled in when the device at this
        /// address reports the same locationId. An unknown address is queried once and added only
        /// if GetHendrixInfo succeeds, after which HendrixDetected is raised.
        /// </summary>
        private void ProcessDetectedIpAddressSignal(BeaconDetectedEventArgs e, byte[] ipBytes, DetectedType detectedType)
        {
            if (ipBytes.Length == 4)
            {
                string ipString = String.Format("{0}.{1}.{2}.{3}", ipBytes[0], ipBytes[1], ipBytes[2], ipBytes[3]);
                if (detectedType == DetectedType.DEVICE_GUID)
                {
                    // For GUID beacons the dotted form built above is replaced by the decoded
                    // address. For the other type the raw bytes already are the address.
                    ipString = DecryptIpAddress(ipBytes);
                }
                if (string.IsNullOrEmpty(ipString) || ipString == "0.0.0.0")
                    return;

                HendrixInfo info = null;
                bool bContain = false;
                for (int i = 0; i < m_dectedHendixInfoList.Count; ++i)
                {
                    if (m_dectedHendixInfoList[i].IpAddress.Equals(ipString))
                    {
                        bContain = true;
                        lock (this)
                        {
                            m_dectedHendixInfoList[i].LastDetectedTime = DateTime.Now;
                            m_dectedHendixInfoList[i].Rssi = e.Rssi;
                        }
                        // A non-empty beacon name that differs from the stored one replaces it at
                        // once, even before any REST refresh.
                        if (!String.IsNullOrEmpty(e.Name) && !m_dectedHendixInfoList[i].Name.Equals(e.Name))
                        {
                            lock (this)
                            {
                                m_dectedHendixInfoList[i].Name = e.Name;
                            }
                        }
                        // LastUpdateTime is separate from LastDetectedTime. LastDetectedTime is
                        // refreshed on every beacon and drives pruning, while LastUpdateTime
                        // limits REST refreshes. A refresh therefore needs the address to pass
                        // both the beacon throttle and this one.
                        if (DateTime.Now.Subtract(m_dectedHendixInfoList[i].LastUpdateTime) < TimeSpan.FromSeconds(120))
                        {
                            //Scan the same IP address within 120s, ignore it.
                            return;
                        }
                        // Set before the request, so a device that keeps failing is retried no
                        // more than once per 120 seconds.
                        m_dectedHendixInfoList[i].LastUpdateTime = DateTime.Now;
                        // This is a synchronous HTTPS request made inside the beacon event
                        // handler.
                        info = GetHendrixInfo(ipString);
                        if (info != null && info.Data != null)
                        {
                            lock (this)
                            {
                                // Only a successful response with data overwrites Data, Name and
                                // Type. The loop then ends without the DEVICE_TRIO check below.
                                m_dectedHendixInfoList[i].Data = info.Data;
                                m_dectedHendixInfoList[i].Name = info.Name;
                                m_dectedHendixInfoList[i].Type = info.Type;
                            }
                            break;
                        }

                        // Reached when the REST refresh returned no data. An entry already typed
                        // DEVICE_TRIO is re-checked with GetTrioInfo, and a result of 0 keeps it
                        // as DEVICE_TRIO with IsPanoDevice false.
                        if (m_dectedHendixInfoList[i].Type == DeviceType.DEVICE_TRIO)
                        {
                            if (GetTrioInfo(ipString) == 0)
                            {
                                m_dectedHendixInfoList[i].Type = DeviceType.DEVICE_TRIO;
                                m_dectedHendixInfoList[i].IsPanoDevice = false;
                            }
                        }
                        break;
                    }
                    else if (string.IsNullOrEmpty(m_dectedHendixInfoList[i].IpAddress))
                    {
                        // Address-less entries are created by ProcessDetectedLocatorSignal from a
                        // cloud location. Each one costs a GetHendrixInfo request until a match is
                        // found, and a match is accepted only while the entry has no Data yet.
                        info = GetHendrixInfo(ipString);
                        if (m_dectedHendixInfoList[i].Data == null && m_dectedHendixInfoList[i].CloudLocation != null
                            && info != null && m_dectedHendixInfoList[i].CloudLocation.locationId == info.Data.locationId)
                        {
                            // Setting bContain stops this address from also being added below as a
                            // separate entry.
                            bContain = true;
                            lock (this)
                            {
                                m_dectedHendixInfoList[i].Rssi = e.Rssi;
                                m_dectedHendixInfoList[i].LastDetectedTime = DateTime.Now;
                                m_dectedHendixInfoList[i].LastUpdateTime = DateTime.Now;
                                m_dectedHendixInfoList[i].Data = info.Data;
                                m_dectedHendixInfoList[i].IpAddress = info.IpAddress;
                                m_dectedHendixInfoList[i].Name = info.Name;
                            }
                            break;
                        }

                    }
                }

                // For a new address, GetTrioInfo is tried only when the room-info request failed
                // with a non-OK status and the beacon was not a GUID beacon, and that branch only
                // logs. In this class, DEVICE_TRIO entries are added only by
                // HendrixManager_PPCIPSysNameGot.
                if (!bContain)
                {
                    info = GetHendrixInfo(ipString);
                    if (info != null)
                    {
                        LogManager.Info("ProcessDetectedIpAddressSignal :: GetHendrixInfo success, detect a new pano. ip = " + ipString);
                    }
                    else if(LastHttpErrCode != HttpStatusCode.OK && detectedType != DetectedType.DEVICE_GUID && GetTrioInfo(ipString) == 0)
                    { 
                        LogManager.Info("ProcessDetectedIpAddressSignal :: GetTrioInfo success, detect a new trio. ip = " + ipString);
                    }
                    else
                    {
                        LogManager.Info("ProcessDetectedIpAddressSignal :: ip = " + ipString + " is a unknown device." );
                    }

                    // Fresh timestamps keep the new entry from being pruned or re-queried straight
                    // away.
                    if (info != null)
                    {
                        info.Rssi = e.Rssi;
                        info.LastDetectedTime = DateTime.Now;
                        info.LastUpdateTime = DateTime.Now;
                        lock (this)
                        {
                            m_dectedHendixInfoList.Add(info);
                        }
                        // Additions are announced immediately, while changes to existing entries
                        // wait for the minute timer.
                        RaisedHendrixDetectedEvent(m_dectedHendixInfoList);
                    }
                }
            }
        }

        /// <summary>
        /// Matches a 4-byte locator ID against the list and the cloud service. A matching device
        /// updated in the last 50 seconds is skipped. Otherwise PholioManager.SearchByLocatorId is
        /// queried, and only its first result is used to update or create an entry. Entries created
        /// here have an empty IpAddress, which ProcessDetectedIpAddressSignal can later fill in.
        /// </summary>
        private void ProcessDetectedLocatorSignal(BeaconDetectedEventArgs e, byte[] locatorBytes)
        {
            if (locatorBytes.Length == 4)
            {
                string ipString = String.Format("{0}.{1}.{2}.{3}", e.PayloadData[0], e.PayloadData[1], e.PayloadData[2], e.PayloadData[3]);
                // The four bytes are read as a big-endian signed integer. For example, 00 00 01 02
                // gives 258.
                int locatorID = DecryptLocatorID(locatorBytes);

                // An entry matches in two ways. With a cloud location, its first locator's ID,
                // parsed as hexadecimal (1A gives 26), must equal the decoded ID. Without one, its
                // REST data must have the service enabled and the same locator ID.
                var deviceInfo = m_dectedHendixInfoList.Find(p => ((p.CloudLocation != null && int.Parse(p.CloudLocation.locators[0].locatorId, System.Globalization.NumberStyles.HexNumber) == locatorID) || (p.CloudLocation == null && p.Data != null && p.Data.serviceEnabled && p.Data.locatorId == locatorID)));
                if (deviceInfo != null)
                {
                    if (DateTime.Now.Subtract(deviceInfo.LastUpdateTime) < TimeSpan.FromSeconds(50))
                    {
                        return;
                    }
                }

                // This is a synchronous cloud lookup. An empty result ends the method with no
                // change.
                List<Location> locationInfoList = PholioManager.Instance.SearchByLocatorId(locatorID);
                LogManager.Debug("Get location info from Cloud, result count is {0}", locationInfoList.Count);
                if (locationInfoList.Count > 0)
                {
                    bool bContain = false;
                    for (int i = 0; i < m_dectedHendixInfoList.Count; ++i)
                    {
                        // Entries are matched by locationId from either their REST data or their
                        // cloud location, so a device found both by address and by locator ends up
                        // as one entry.
                        if ((m_dectedHendixInfoList[i].Data != null && m_dectedHendixInfoList[i].Data.locationId == locationInfoList[0].locationId)
                            || (m_dectedHendixInfoList[i].CloudLocation != null && m_dectedHendixInfoList[i].CloudLocation.locationId == locationInfoList[0].locationId))
                        {
                            bContain = true;
                            lock (this)
                            {
                                // An existing cloud location is kept; the first one stored is not
                                // replaced.
                                if (m_dectedHendixInfoList[i].CloudLocation == null)
                                {
                                    m_dectedHendixInfoList[i].CloudLocation = locationInfoList[0];
                                }
                                m_dectedHendixInfoList[i].Rssi = e.Rssi;
                                m_dectedHendixInfoList[i].LastDetectedTime = DateTime.Now;
                            }
                            if (!String.IsNullOrEmpty(e.Name) && !m_dectedHendixInfoList[i].Name.Equals(e.Name))
                            {
                                lock (this)
                                {
                                    m_dectedHendixInfoList[i].Name = e.Name;
                                    // On this path LastUpdateTime moves only when the name
                                    // changes. On the address path it marks REST refreshes.
                                    m_dectedHendixInfoList[i].LastUpdateTime = DateTime.Now;
                                }
                            }
                            break;
                        }
                    }
                    if (!bContain)
                    {
                        // The empty address marks this as a location-only entry, and its name
                        // comes from the cloud location.
                        HendrixInfo info = new HendrixInfo(String.Empty, locationInfoList[0]);
                        info.Rssi = e.Rssi;
                        info.LastDetectedTime = DateTime.Now;
                        info.LastUpdateTime = DateTime.Now;
                        info.Name = info.CloudLocation.locationName;
                        lock (this)
                        {
                            m_dectedHendixInfoList.Add(info);
                        }
                        RaisedHendrixDetectedEvent(m_dectedHendixInfoList);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes four beacon bytes into a dotted address. The bytes are read as a big-endian
        /// 32-bit value and rotated left by 5 bits. Each resulting byte, from most to least
        /// significant, is then rotated right by 2, 3, 2 and 3 bits. Trace with bytes 00 00 00 01:
        /// the value is 1 and the rotation gives 32, so only the last byte is non-zero; 32 rotated
        /// right by 3 within a byte is 4, giving 0.0.0.4.
        /// </summary>
        private string DecryptIpAddress(byte[] bytesData)
        {
            uint inData;
            // Reversing the bytes on little-endian hosts makes ToUInt32 read them big-endian, the
            // same value the else branch reads on big-endian hosts.
            if (BitConverter.IsLittleEndian)
                inData = BitConverter.ToUInt32(new byte[4] { bytesData[3], bytesData[2], bytesData[1], bytesData[0] }, 0);
            else
                inData = BitConverter.ToUInt32(bytesData, 0);
            byte[] retData = BitConverter.GetBytes(CircularShiftLeft(inData, 5));

            string retIp;
            // GetBytes returns the least significant byte first on little-endian hosts, so the
            // high byte is retData[3] there and retData[0] elsewhere. Both branches emit the same
            // address.
            if (BitConverter.IsLittleEndian)
                retIp = String.Format("{0}.{1}.{2}.{3}", CircularShiftRight(retData[3], 2), CircularShiftRight(retData[2], 3),
                    CircularShiftRight(retData[1], 2), CircularShiftRight(retData[0], 3));
            else retIp = String.Format("{0}.{1}.{2}.{3}", CircularShiftRight(retData[0], 2), CircularShiftRight(retData[1], 3),
                    CircularShiftRight(retData[2], 2), CircularShiftRight(retData[3], 3));
            return retIp;
        }

        /// <summary>
        /// Big-endian read of four bytes into a signed int. Values with the top bit set come out
        /// negative.
        /// </summary>
        private int DecryptLocatorID(byte[] bytesData)
        {
            int reLocatorId = 0;
            if (BitConverter.IsLittleEndian)
                reLocatorId = BitConverter.ToInt32(new byte[4] { bytesData[3], bytesData[2], bytesData[1], bytesData[0] }, 0);
            else
                reLocatorId = BitConverter.ToInt32(bytesData, 0);
            return reLocatorId;
        }

        /// <summary>
        /// bits must be 0..32 here and 0..8 in the byte forms, or ArgumentOutOfRangeException is
        /// thrown. C# masks uint shift counts to 5 bits, so bits of 0 or 32 return data unchanged.
        /// </summary>
        private UInt32 CircularShiftRight(UInt32 data, int bits)
        {
            if ((bits < 0) || (bits > 32)) throw new ArgumentOutOfRangeException();
            return (data >> bits) | (data << (32 - bits));
        }

        /// <summary>
        /// The byte is widened to int for the shifts, and the cast back keeps the low 8 bits. For
        /// example, 0x20 rotated right by 3 is 0x04 | 0x400, cut to 0x04.
        /// </summary>
        private byte CircularShiftRight(byte data, int bits)
        {
            if ((bits < 0) || (bits > 8)) throw new ArgumentOutOfRangeException();
            return (byte)((data >> bits) | (data << (8 - bits)));
        }

        private byte CircularShiftLeft(byte data, int bits)
        {
            if ((bits < 0) || (bits > 8)) throw new ArgumentOutOfRangeException();
            return (byte)((data << bits) | (data >> (8 - bits)));
        }

        private UInt32 CircularShiftLeft(UInt32 data, int bits)
        {
            if ((bits < 0) || (bits > 32)) throw new ArgumentOutOfRangeException();
            return (data << bits) | (data >> (32 - bits));
        }

        /// <summary>
        /// Passes the live list object. Handlers see later in-place changes to it, but not the
        /// replacement list the prune timer creates.
        /// </summary>
        private void RaisedHendrixDetectedEvent(List<HendrixInfo> infoList)
        {
            if (HendrixDetected != null)
            {
                HendrixDetected(this, new HendrixListEventArgs(infoList));
            }
        }

        /// <summary>
        /// Each call adds another subscription on top of the one made in the constructor.
        /// </summary>
        public void AddTrioCallBack()
        {
            m_HendrixEngine.PPCIPSysNameGot += new EventHandler<PPCIPSysNameEventArgs>(HendrixManager_PPCIPSysNameGot);
        }

        /// <summary>
        /// Removing with a new delegate works because delegates with the same target and method
        /// compare equal. Each call removes one subscription.
        /// </summary>
        public void RemoveTrioCallBack()
        {
            m_HendrixEngine.PPCIPSysNameGot -= new EventHandler<PPCIPSysNameEventArgs>(HendrixManager_PPCIPSysNameGot);
        }

        /// <summary>
        /// Handles a system name the engine reports for an address. It forwards the name through
        /// SystemNameGot first. It then renames the matching list entry, or adds and announces a
        /// new DEVICE_TRIO entry with empty REST data. Exceptions are logged, not rethrown.
        /// </summary>
        void HendrixManager_PPCIPSysNameGot(object sender, PPCIPSysNameEventArgs e)
        {
            try
            {
                if (SystemNameGot != null)
                {
                    SystemNameGot(this, new SystemNameGotEventArgs(e.SysName, e.IpAddress));
                }
                bool contain = false;
                for (int i = 0; i < m_dectedHendixInfoList.Count; ++i)
                {
                    // For a known address only the name changes; type and timestamps stay as they
                    // were.
                    if (m_dectedHendixInfoList[i].IpAddress.Equals(e.IpAddress))
                    {
                        lock (this)
                        {
                            contain = true;
                            m_dectedHendixInfoList[i].Name = e.SysName;
                            break;
                        }
                    }
                }

                if (!contain)
                {
                    // Fresh timestamps protect the new entry from pruning for 130 seconds. It
                    // stays after that as long as beacons for its address keep refreshing
                    // LastDetectedTime.
                    HendrixInfo info = new HendrixInfo(e.IpAddress, new HendrixRestData());
                    info.IpAddress = e.IpAddress;
                    info.Name = e.SysName;
                    info.Type = DeviceType.DEVICE_TRIO;
                    info.IsPanoDevice = false;
                    info.LastDetectedTime = DateTime.Now;
                    info.LastUpdateTime = DateTime.Now;
                    lock (this)
                    {
                        m_dectedHendixInfoList.Add(info);
                    }
                    RaisedHendrixDetectedEvent(m_dectedHendixInfoList);
                    LogManager.Debug("HendrixManager_PPCIPSysNameGot :: name : {0}, ip : {1}", e.SysName, e.IpAddress);
                }

            }
            catch (Exception exc)
            {
                LogManager.Exception(exc);
            }
            
        }

        /// <summary>
        /// Returns the engine's result, or -1 if it throws. Callers in this class treat 0 as
        /// success.
        /// </summary>
        public int GetTrioInfo(string ipAddress)
        {
            try
            {
                return m_HendrixEngine.GetDeviceSystemName(ipAddress);
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            return -1;
        }


        /// <summary>
        /// Synchronous room-info request to the given address. On success the JSON body becomes a
        /// HendrixInfo, classified by its model string. On failure, or if anything throws
        /// (including an unparsable body), it returns null.
        /// </summary>
        public HendrixInfo GetHendrixInfo(string ipAddress)
        {
            HendrixInfo info = null;
            try
            {
                string requestUrl = null;
                string resultString = null;
                // The path version follows the currently paired device's DeviceVersion, not the
                // device at ipAddress.
                if (SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceVersion != null)
                {
                    requestUrl = String.Format(HENDRIX_SYSTEM_ROOM_URL_FORMAT, ipAddress, "current/");
                }
                else
                {
                    requestUrl = String.Format(HENDRIX_SYSTEM_ROOM_URL_FORMAT, ipAddress, "");
                }
                HttpStatusCode statusCode;
                bool requestResult = m_HendrixEngine.GetHendrixInfoEx(ipAddress, requestUrl, string.Empty, out resultString, out statusCode);
                if (requestResult)
                {
                    HendrixRestData restData = (HendrixRestData)JsonHelper.ParseDetailResponse(resultString, typeof(HendrixRestData));
                    info = new HendrixInfo(ipAddress, restData);
                    // The model must contain both "Dratavia" and "Pano" to count as a Pano.
                    // Anything else is treated as a RICHARED, and its inSession flag is forced to
                    // false.
                    if (!String.IsNullOrEmpty(info.Data.model) && info.Data.model.Contains("Dratavia") && info.Data.model.Contains("Pano"))
                    {
                        info.IsPanoDevice = true;
                        info.Type = DeviceType.DEVICE_HENDRIX;
                        LogManager.Debug("connected to a Pano - ip: {0}", ipAddress);
                    }
                    else
                    {
                        info.Data.inSession = false;
                        info.IsPanoDevice = false;
                        info.Type = DeviceType.DEVICE_RICHARED;
                        LogManager.Debug("connected to a RICHARED - ip: {0}", ipAddress);
                    }
                }
                else
                {
                    LogManager.Error("[Hendrix] GetHendrixInfoEx failed, perhaps not a Richared nor a Pano");
                    LastHttpErrCode = statusCode;
                }
                // Recorded on both success and failure, so after any request that returns, it
                // holds that request's status.
                LastHttpErrCode = statusCode;
            }
            catch (Exception exc)
            {
                LogManager.Exception(exc);
            }
            return info;
        }
        /// <summary>
        /// Non-blocking variant: it returns at once and hands the parsed HendrixInfo to
        /// resultCallback. Unlike GetHendrixInfo, it sets neither IsPanoDevice nor Type itself and
        /// does not update LastHttpErrCode.
        /// </summary>
        public void AsyncGetHendrixInfo(string ipAddress, AsyncGetHendrixInfoResultCallback resultCallback)
        {
            HendrixInfo info = null;
            try
            {
                string requestUrl = null;
                
                if (SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceVersion != null)
                {
                    requestUrl = String.Format(HENDRIX_SYSTEM_ROOM_URL_FORMAT, ipAddress, "current/");
                }
                else
                {
                    requestUrl = String.Format(HENDRIX_SYSTEM_ROOM_URL_FORMAT, ipAddress, "");
                }
                
                // The callback runs when the engine completes the request. An exception thrown
                // there is caught and logged by the engine, not by the surrounding try.
                m_HendrixEngine.AsyncGetHendrixInfoEx(ipAddress, requestUrl, string.Empty, delegate(string resultString)
                    {
                        HendrixRestData restData = (HendrixRestData)JsonHelper.ParseDetailResponse(resultString, typeof(HendrixRestData));
                        info = new HendrixInfo(ipAddress, restData);
                        if (resultCallback != null)
                        {
                            resultCallback(info);
                        }
                    });
            }
            catch (Exception exc)
            {
                LogManager.Exception(exc);
            }
        }
        /// <summary>
        /// Sends {"pinState": "true"}, where the value is the JSON string true rather than a
        /// boolean. The result of the engine call is not checked.
        /// </summary>
        public void TriggerPin(string hendrixIp)
        {
            LogManager.DebugMethodEnter();
            string requestURL = null;
            if (SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceVersion != null)
            {
                requestURL = String.Format(HENDRIX_TRIGGER_PIN_URL_FORMAT, hendrixIp, "current/");
            }
            else
            {
                requestURL = String.Format(HENDRIX_TRIGGER_PIN_URL_FORMAT, hendrixIp, "");
            }
            m_HendrixEngine.TriggerPin(requestURL, "{\"pinState\": \"true\"}");
            LogManager.DebugMethodExit();
        }
        
        public ContentLayoutState GetContentLayoutState(string ip, string id, PanelViewState state, string pinCode)
        {
            ContentLayoutState contentLayoutState = null;
            string data = String.Empty;

            // Enum.GetName returns the member name, so the query uses the state exactly as the
            // enum spells it.
            string strState = (state == PanelViewState.allState) ? String.Empty : Enum.GetName(typeof(PanelViewState), state);
            string url = String.Format(HENDRIX_GET_LAYOUTCONTROL_FORMAT, ip, id==null?String.Empty:id, strState, pinCode);
            m_HendrixEngine.GetContentLayoutStates(ip, url, string.Empty, out data);
            if (!String.IsNullOrEmpty(data))
            {
                try
                {
                    contentLayoutState = (ContentLayoutState)JsonHelper.ParseDetailResponse(data, typeof(ContentLayoutState));
                }
                catch { }
            }
            return contentLayoutState;
        }

        /// <summary>
        /// Reads the version string from the base current path. An empty reply becomes null, so
        /// callers need only test for null.
        /// </summary>
        public string GetHendrixCurrentVersion(string ip)
        {
            string url = String.Format(HENDRIX_SUPPORT_LAYOUT_CONTROL_INFO, ip);
            string ver = String.Empty;
            m_HendrixEngine.GetHendrixCurrentVersion(ip, url, out ver);            
            if (!String.IsNullOrEmpty(ver))
            {
                return ver;
            }
            return null;            
        }

        /// <summary>
        /// Posts the panel IDs and action as a SetPanelStateBody JSON object. A null id array makes
        /// ToList throw ArgumentNullException. The reply placed in data is not used.
        /// </summary>
        public void SetContentLayoutState(string ip, string[] id, PanelActions action, string pinCode)
        {

            string url = String.Format(HENDRIX_SET_LAYOUTCONTROL_FORMAT, ip, pinCode);
            string data = String.Empty;
            string body = JsonHelper.ConvertToJson(new SetPanelStateBody
            {
                panelIds = id.ToList(),
                Action = action
            });

            m_HendrixEngine.SetContentLayoutState(ip, url, body, out data);
        }

        /// <summary>
        /// Both 200 OK and 204 No Content count as a successful end. Any other status is still
        /// returned through statusCode.
        /// </summary>
        public bool EndSession(string ip, string pinCode, out System.Net.HttpStatusCode statusCode)
        {
            string url = String.Format(HENDRIX_END_SESSION, ip, pinCode);
            string data = String.Empty;
            statusCode = m_HendrixEngine.EndSession(ip, url, out data);
            return statusCode == HttpStatusCode.OK || statusCode == HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Only a 200 reply is parsed. The status field is compared after ToLower, so both the JSON
        /// boolean true, which JToken prints as True, and the string true count. Any other code
        /// gives false. A body that is not valid JSON makes JToken.Parse throw, and nothing here
        /// catches it.
        /// </summary>
        public bool GetPanoContentSavingAvailableFlag(string ip, string pinCode)
        {
            string url = String.Format(HENDRIX_CONTENT_SAVING_AVAILABLE, ip, pinCode);
            string data = String.Empty;
            var statusCode = m_HendrixEngine.GetPanoContentSavingAvailableFlag(ip, url, out data);
            LogManager.Debug("HendrixManager::GetPanoContentSavingAvailableFlag return code:{0}", statusCode.ToString());
            if (statusCode == HttpStatusCode.OK)
            {
                string flag = JToken.Parse(data)["status"].ToString();
                LogManager.Debug("HendrixManager::GetPanoContentSavingAvailableFlag status:{0}", flag);
                return flag.ToLower() == "true";
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the user name of the account running the process.
        /// </summary>
        public string GetUserNameForPair()
        {
            return Environment.UserName;
        }
        /// <summary>
        /// Support requires a paired device of type HENDRIX that answers the room-info request as
        /// DEVICE_HENDRIX and has a stored version with a major number of 2 or more. For example,
        /// 2.1.0 passes, while 1.9 and abc do not. The check makes a synchronous request, which
        /// also updates LastHttpErrCode.
        /// </summary>
        public bool GetLayoutControlSupportFlag()
        {
            
            bool support = false;
            string device = SmartPairingManager.SharedInstance().CurrentConnectItem.IP;
            if (!String.IsNullOrEmpty(device) && (SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceType == DEVICE_TYPE.HENDRIX))
            {
                var ret = GetHendrixInfo(device);

                LogManager.Debug("GetLayoutControlSupportFlag::Get device info, type is {0}", (ret == null ? "No info" : ret.Type.ToString()));

                if (ret != null && ret.Type == DeviceType.DEVICE_HENDRIX)
                {
                    LogManager.Debug("GetLayoutControlSupportFlag:: Pano version: {0}", SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceVersion);
                    // The major version, the number before the first dot, must be 2 or more; a
                    // null version is not supported.
                    string version = SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceVersion;
                    int major;
                    if (version != null && int.TryParse(version.Split('.')[0], out major) && major >= 2)
                    {
                        support = true;
                    }
                }
            }
            else
            {
                LogManager.Debug("GetLayoutControlSupportFlag::Not support, ip is {0}, device type is {1}",
                    String.IsNullOrEmpty(device)? "Empty": device,
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceType);
            }
            return support;
        }

        /// <summary>
        /// Subscribes the layout and error handlers once, then asks the engine to open the socket.
        /// Further calls only reopen.
        /// </summary>
        public void OpenWebSocket()
        {
            if (!bRegistEventHandler)
            {
                m_HendrixEngine.LayoutInfoNotified += HendrixManager_LayoutInfoNotified;
                m_HendrixEngine.OpenWebSocketErrorNotified += HendrixManager_OpenWebSocketErrorNotified;
                bRegistEventHandler = true;
            }
            m_HendrixEngine.OpenWebSocket();
        }

        /// <summary>
        /// Unsubscribes unconditionally, since removing a handler that is not attached does
        /// nothing, and clears the flag so a later OpenWebSocket subscribes again.
        /// </summary>
        public void CloseWebSocket()
        {
            m_HendrixEngine.LayoutInfoNotified -= HendrixManager_LayoutInfoNotified;
            m_HendrixEngine.OpenWebSocketErrorNotified -= HendrixManager_OpenWebSocketErrorNotified;
            bRegistEventHandler = false;
            m_HendrixEngine.CloseWebSocket();
        }

        /// <summary>
        /// True for vclan followed by one or more digits and nothing else: vclan3 and vclan042
        /// match, vclan and myvclan3 do not. The layout parsers treat matching IDs as local content
        /// panels.
        /// </summary>
        private bool IsLocalId(string sourceId)
        {
            string strLocal = @"^(vclan)\d{1,}$";
            if (Regex.IsMatch(sourceId, strLocal))
            {
                return true;
            }
            return false;
        }

        // Only new Pano Whiteboard may report this id.
        private bool IsWhiteBoardInPano(string sourceId)
        {
            // Digits only: 123 matches, 12a does not.
            string strLocal = @"^\d{1,}$";
            if (Regex.IsMatch(sourceId, strLocal))
            {
                return true;
            }
            return false;
        }
        

        /// <summary>
        /// Raises the panel-state event and then the switch-button enable event for one cloud file.
        /// bEnable feeds only the second event.
        /// </summary>
        private void changeCloudFileStatus(string fileId, PanelViewState state, bool restorable, bool bEnable)
        {
            if (CloudFileStateChangeDetected != null)
            {                
                CloudFileStateChangeDetected(this, new CloudFileEventArgs(fileId, state, restorable));
            }
            if(CloudFileSwitchBtnEnableStateChangeDetected != null)
            {
                CloudFileSwitchBtnEnableStateChangeDetected(this, new CloudFileSwitchBtnEnableEventArgs(fileId, bEnable)); 
            }
        }

        /// <summary>
        /// The main view and the toolbar share one local content state, so each call raises all
        /// four local events that have subscribers.
        /// </summary>
        private void changeLocalFileStatus(PanelViewState state, bool restorable, bool bEnable)
        {
            if (LocalFileStateChangeDetected != null)
            {
                LocalFileStateChangeDetected(this, new LocalFileEventArgs(state, restorable));
            }

            if (LocalFileToolBarStateChangeDetected != null)
            {
                LocalFileToolBarStateChangeDetected(this, new LocalFileEventArgs(state, restorable));
            }
            if (LocalFileSwitchBtnEnableStateChangeDetected != null)
            {
                LocalFileSwitchBtnEnableStateChangeDetected(this, new LocalFileSwitchBtnEnableEventArgs(bEnable));
            }
            if (LocalFileToolBarSwitchBtnEnableStateChangeDetected != null)
            {
                LocalFileToolBarSwitchBtnEnableStateChangeDetected(this, new LocalFileSwitchBtnEnableEventArgs(bEnable));
            }
        }

        /// <summary>
        /// Maps an old-format layout message onto each shared item. With no panels every item is
        /// minimized. With one panel, an item takes that panel's state if its ID matches. With
        /// several, each item looks for its own panel. Unmatched items are reported as minimized,
        /// not restorable and switch enabled, except for the multi-panel case with no stored local
        /// ID. Any exception is logged and stops processing of the remaining items.
        /// </summary>
        private void parseLayoutInfo(List<StateChangedPanelView> viewObjects) 
        {
            try{

                LogManager.Info("parseLayoutInfo - viewObjects.Count: {0} [cur shared item cnt: {1}]", viewObjects.Count, SharingManager.Instance.SharingItems.Count);

                // guest mode
                if (viewObjects.Count == 0)
                {
                    // A non-cloud item reports local status only while local content is being
                    // shared, and it does so once for each such item.
                    foreach (var item in SharingManager.Instance.SharingItems)
                    {
                        if (item is CloudFileItem)
                        {
                            string fileId = ((CloudFileItem)item).FileObject.id;
                            changeCloudFileStatus(fileId, PanelViewState.minimized, false, true);
                        }
                        else if (SharingManager.Instance.IsLocalContentSharing())
                        {
                            changeLocalFileStatus(PanelViewState.minimized, false, true);
                        }
                    }
                }
                // cloud sharing file
                // local content
                else if(1 == viewObjects.Count)
                {
                    foreach (var item in SharingManager.Instance.SharingItems)
                    {
                        if (item is CloudFileItem)
                        {
                            string fileId = ((CloudFileItem)item).FileObject.id;
                            // A cloud file's panel is identified by the content session ID that
                            // PholioManager returns for the file.
                            if (ModuleContext.Instance.PholioManager.GetContentSessionID(fileId).Equals(viewObjects[0].sourceId)) 
                            {
                                // With a single panel the restorable flag also sets the switch
                                // enable state. In the multi-panel case the switch is always
                                // enabled.
                                changeCloudFileStatus(fileId, viewObjects[0].State, viewObjects[0].restorable, viewObjects[0].restorable);
                            }
                            else
                            {
                                changeCloudFileStatus(fileId, PanelViewState.minimized, false, true);
                            }
                        }
                        else if (SharingManager.Instance.IsLocalContentSharing()) 
                        {
                            // The first vclan panel ID seen while none is stored becomes the local
                            // content ID, so later messages track only that panel.
                            if(null == SharingManager.Instance.LocalContentSharingId 
                                    && IsLocalId(viewObjects[0].sourceId)) 
                            {
                                SharingManager.Instance.LocalContentSharingId = viewObjects[0].sourceId;
                                LogManager.Info("parseLayoutInfo - new share id [currentId: {0}]", 
                                                        SharingManager.Instance.LocalContentSharingId);
                            }
                            
                            if(viewObjects[0].sourceId.Equals(SharingManager.Instance.LocalContentSharingId))
                            {
                                bool bRestorable = viewObjects[0].restorable;
                                changeLocalFileStatus(viewObjects[0].State, bRestorable, bRestorable);
                            }
                            else
                            {
                                changeLocalFileStatus(PanelViewState.minimized, false, true);
                            }
                        }
                    }
                }
                // hybrid mode
                else
                {
     
                    foreach (var item in SharingManager.Instance.SharingItems)
                    {
                        if (item is CloudFileItem)
                        {
                            bool bFind = false;
                            string fileId = ((CloudFileItem)item).FileObject.id;
                            string sessionId = ModuleContext.Instance.PholioManager.GetContentSessionID(fileId);
                            foreach (var viewObject in viewObjects)
                            { 
                                if (viewObject.sourceId.Equals(sessionId))
                                {
                                    bFind = true;
                                    changeCloudFileStatus(fileId, viewObject.State, viewObject.restorable, true);
                                    break;
                                }
                            }
                            if (!bFind)
                            {
                                changeCloudFileStatus(fileId, PanelViewState.minimized, false, true);
                            }
                        }
                        else if (SharingManager.Instance.IsLocalContentSharing())
                        {
                            // With no local ID yet, the first vclan panel is adopted. If none
                            // matches, the stored ID stays null and the events report
                            // PanelViewState.allState, not restorable, with the switch enabled.
                            if(null == SharingManager.Instance.LocalContentSharingId)
                            {
                                string panelId = null;
                                PanelViewState curpanelstate = PanelViewState.allState;
                                bool restorable = false;
                                foreach(var viewObject in viewObjects)
                                {
                                    LogManager.Debug("parseLayoutInfo: checking panel named: " 
                                                            + viewObject.sourceId);

                                    // The null check keeps the first match; later vclan panels are
                                    // ignored.
                                    if(IsLocalId(viewObject.sourceId) && null == panelId)
                                    {
                                        panelId = viewObject.sourceId;
                                        curpanelstate = viewObject.State;
                                        restorable = viewObject.restorable;
                                    }
                                }
                                
                                SharingManager.Instance.LocalContentSharingId = panelId;
                                LogManager.Info("parseLayoutInfo - LocalContentSharingId now: " + panelId);
                                changeLocalFileStatus(curpanelstate, restorable, true);    
                            }
                            else
                            {
                                bool bFind = false;
                                foreach(var viewObject in viewObjects)
                                {
                                    if(viewObject.sourceId.Equals(SharingManager.Instance.LocalContentSharingId))
                                    {
                                        bFind = true;
                                        changeLocalFileStatus(viewObject.State, viewObject.restorable, true);
                                        break;
                                    }
                                }
                                if(!bFind)
                                {
                                    changeLocalFileStatus(PanelViewState.minimized, false, true);
                                }
                            }
                        }
                    }
                }
            }catch (Exception ex) { LogManager.Exception(ex); }
        }

        /// <summary>
        /// Same mapping as parseLayoutInfo, for the message format that names panels by panelId
        /// instead of sourceId.
        /// </summary>
        private void parseNewVersionLayoutInfo(List<StateChangedPanelView_NewVersion> viewObjects) 
        {
            try{
  
                LogManager.Info("parseNewVersionLayoutInfo - viewObjects.Count: {0} [cur shared item cnt: {1}]", viewObjects.Count, SharingManager.Instance.SharingItems.Count);

                // guest mode
                if (viewObjects.Count == 0)
                {
                    foreach (var item in SharingManager.Instance.SharingItems)
                    {
                        if (item is CloudFileItem)
                        {
                            string fileId = ((CloudFileItem)item).FileObject.id;
                            changeCloudFileStatus(fileId, PanelViewState.minimized, false, true);
                        }
                        else if (SharingManager.Instance.IsLocalContentSharing())
                        {
                            changeLocalFileStatus(PanelViewState.minimized, false, true);
                        }
                    }
                }
                // cloud sharing file , only one layout
                // local content
                else if(1 == viewObjects.Count)
                {
                    foreach (var item in SharingManager.Instance.SharingItems)
                    {
                        if (item is CloudFileItem)
                        {
                            string fileId = ((CloudFileItem)item).FileObject.id;
                            if (ModuleContext.Instance.PholioManager.GetContentSessionID(fileId).Equals(viewObjects[0].panelId)) 
                            {
                                changeCloudFileStatus(fileId, viewObjects[0].State, viewObjects[0].restorable, viewObjects[0].restorable);
                            }
                            else
                            {
                                changeCloudFileStatus(fileId, PanelViewState.minimized, false, true);
                            }
                        }
                        else if (SharingManager.Instance.IsLocalContentSharing()) 
                        {
                            if(null == SharingManager.Instance.LocalContentSharingId 
                                    && IsLocalId(viewObjects[0].panelId)) 
                            {
                                SharingManager.Instance.LocalContentSharingId = viewObjects[0].panelId;
                                LogManager.Info("parseNewVersionLayoutInfo - new share id [currentId: {0}]", 
                                                        SharingManager.Instance.LocalContentSharingId);
                            }
                            
                            if(viewObjects[0].panelId.Equals(SharingManager.Instance.LocalContentSharingId))
                            {
                                bool bRestorable = viewObjects[0].restorable;
                                changeLocalFileStatus(viewObjects[0].State, bRestorable, bRestorable);
                            }
                            else
                            {
                                changeLocalFileStatus(PanelViewState.minimized, false, true);
                            }
                        }
                    }
                }
                // hybrid mode
                else
                {
    
                    foreach (var item in SharingManager.Instance.SharingItems)
                    {
                        if (item is CloudFileItem)
                        {
                            bool bFind = false;
                            string fileId = ((CloudFileItem)item).FileObject.id;
                            string sessionId = ModuleContext.Instance.PholioManager.GetContentSessionID(fileId);
                            foreach (var viewObject in viewObjects)
                            { 
                                if (viewObject.panelId.Equals(sessionId))
                                {
                                    bFind = true;
                                    changeCloudFileStatus(fileId, viewObject.State, viewObject.restorable, true);
                                    break;
                                }
                            }
                            if (!bFind)
                            {
                                changeCloudFileStatus(fileId, PanelViewState.minimized, false, true);
                            }
                        }
                        else if (SharingManager.Instance.IsLocalContentSharing())
                        {
                            if(null == SharingManager.Instance.LocalContentSharingId)
                            {
                                string panelId = null;
                                PanelViewState curpanelstate = PanelViewState.allState;
                                bool restorable = false;
                                foreach(var viewObject in viewObjects)
                                {
                                    LogManager.Debug("parseNewVersionLayoutInfo: checking panel named: " 
                                                            + viewObject.panelId);

                                    // With no null check, each later vclan panel overwrites the
                                    // earlier one. The last match is adopted here, whereas
                                    // parseLayoutInfo keeps the first.
                                    if(IsLocalId(viewObject.panelId))
                                    {
                                        panelId = viewObject.panelId;
                                        curpanelstate = viewObject.State;
                                        restorable = viewObject.restorable;
                                    }
                                }
                                
                                SharingManager.Instance.LocalContentSharingId = panelId;
                                LogManager.Info("parseNewVersionLayoutInfo - LocalContentSharingId now: " + panelId);
                                changeLocalFileStatus(curpanelstate, restorable, true);    
                            }
                            else
                            {
                                bool bFind = false;
                                foreach(var viewObject in viewObjects)
                                {
                                    if(viewObject.panelId.Equals(SharingManager.Instance.LocalContentSharingId))
                                    {
                                        bFind = true;
                                        changeLocalFileStatus(viewObject.State, viewObject.restorable, true);
                                        break;
                                    }
                                }
                                if(!bFind)
                                {
                                    changeLocalFileStatus(PanelViewState.minimized, false, true);
                                }
                            }
                        }
                    }
                }
            }catch (Exception ex) { LogManager.Exception(ex); }
        }


        /// <summary>
        /// Handles a raw layout message from the engine. The format is chosen by a plain substring
        /// search for panelId anywhere in the text. If it occurs, the new-version type is parsed
        /// and its nested panelViews list is passed on; otherwise the old type's list is used.
        /// </summary>
        private void HendrixManager_LayoutInfoNotified(object sender, string layoutInfo)
        {
            NotifiedPanelViewsState panelViewsState = null;
			NotifiedPanelViewsState_NewVersion panelViewsState_NewVersion = null;

            if(layoutInfo.IndexOf("panelId") >= 0) 
            {
                panelViewsState_NewVersion = 
                    (NotifiedPanelViewsState_NewVersion)JsonHelper.ParseDetailResponse(layoutInfo, typeof(NotifiedPanelViewsState_NewVersion));
                    
                parseNewVersionLayoutInfo(panelViewsState_NewVersion.panelViews.stateChangedObjs);
            }
            else
            {
                panelViewsState = (NotifiedPanelViewsState)JsonHelper.ParseDetailResponse(layoutInfo, typeof(NotifiedPanelViewsState));
                parseLayoutInfo(panelViewsState.stateChangedObjs);
            }
        }

        /// <summary>
        /// On a socket error the layout control is hidden. OpenWebSocketForCloudErrorNotified is
        /// raised only when the main window has no toolbar.
        /// </summary>
        private void HendrixManager_OpenWebSocketErrorNotified(object sender, OpenWebSocketEventArgs errorInfo)
        {
            LogManager.Debug("HendrixManager_OpenWebSocketErrorNotified:: error is {0}", errorInfo.ErrorInfo);
            SharingManager.Instance.LayoutControlVisible = false;
            if (ViewUtils.WPFWindow().ToolBar == null && OpenWebSocketForCloudErrorNotified != null)
            {
                OpenWebSocketForCloudErrorNotified(this, new OpenWebSocketForCloudEventArgs());
            }
        }
    }
}
