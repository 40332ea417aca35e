/*
 * Pairs with a room device by address or host name and turns the smart pairing manager's
 * connection events into view state and navigation. ConnectPPCIP drops any current link and hands
 * the address to StartPair. StartPair's worker task probes the target and asks it for Hendrix
 * info, then connects as a Hendrix device, opens the PIN view, or falls back to a legacy or Trio
 * connection. Handlers attached by RegisterEvents then react to a timeout, an error, an
 * authentication request or success by updating IsPairing and ErrorMessage, changing views and
 * counting the pairing. CancelPair, the error handler and a five-second DispatcherTimer share
 * m_cancelFlag to decide how a failure is reported. Separately, TriggerInSessionQuery runs an
 * in-session check on a worker task and EndSession acts on its result, and editing the address or
 * name resets that result.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RealPresenceContent.Utilities;
using System.Windows;
using RealPresenceContent.Model;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using System.Windows.Threading;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.Legacy;
using RealPresenceContent.Model.DataCollection;

namespace RealPresenceContent.ViewModel.PPCIP
{
    public class PPCIPViewModel : ViewModelBase
    {
        /// <summary>
        /// An empty string means no error is shown; handlers set it from string resources or clear
        /// it.
        /// </summary>
        private string _errorMessage = String.Empty;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsPairing
        {
            get { return m_isPairing; }
            set
            {
                m_isPairing = value;
                OnPropertyChanged("IsPairing");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public string PairIpAddress
        {
            get
            {
                return m_pairIpAddress;
            }
            set
            {
                // Only a real change resets state: the old error is cleared, and
                // TriggerInSessionQuery false drops any cached in-session result, so EndSession
                // cannot act on a device found for a different address.
                if (value != m_pairIpAddress)
                {
                    m_pairIpAddress = value;
                    OnPropertyChanged("PairIpAddress");
                    ErrorMessage = String.Empty;
                    TriggerInSessionQuery = false;
                }
            }
        }

        public GsHdxDevice.DEVICE_TYPE PairDeviceType
        {
            get
            {
                return m_pairDeviceType;
            }

            set
            {
                if (value != m_pairDeviceType)
                {
                    m_pairDeviceType = value;
                    OnPropertyChanged("PairDeviceType");
                }
            }
        }

        public string PairDeviceName
        {
            get
            {
                return m_pairDeviceName;
            }
            set
            {
                if (value != m_pairDeviceName)
                {
                    m_pairDeviceName = value;
                    OnPropertyChanged("PairDeviceName");
                    // Same reset as PairIpAddress, so a new name also discards the cached
                    // in-session result, including when HendrixManager_SystemNameGot sets the
                    // name.
                    ErrorMessage = String.Empty;
                    TriggerInSessionQuery = false;
                }
            }
        }

        /// <summary>
        /// Write-only switch. True starts a worker task whose lambda reads PairIpAddress when the
        /// task runs, not when the property is set. False clears the in-session flag and the cached
        /// device and address that EndSession uses.
        /// </summary>
        public bool TriggerInSessionQuery
        {
            set
            {
                if (value == true)
                {
                    // The setter returns before the query finishes; QueryPanoInSession itself
                    // drops an answer that no longer matches PairIpAddress.
                    new Task(() =>
                    {
                        QueryPanoInSession(PairIpAddress);
                    }).Start();
                }
                else
                {
                    IsPanoInSession = false;
                    endSessionIp = String.Empty;
                    endSessionPano = null;
                }

                OnPropertyChanged("TriggerInSessionQuery");
            }
        }

        /// <summary>
        /// Notifies only on a real change; it is written from QueryPanoInSession's worker task as
        /// well as from the setters on this class.
        /// </summary>
        public bool IsPanoInSession
        {
            get
            {
                return m_isPanoInSession;
            }
            set
            {
                if (m_isPanoInSession != value)
                {
                    m_isPanoInSession = value;
                    OnPropertyChanged("IsPanoInSession");
                }
            }
        }

        /// <summary>
        /// The device being paired. StartPair sets it to null before each probe and sets it again
        /// before each Connect call it makes; the connected and authentication handlers read it.
        /// </summary>
        public DeviceInfo SelectedInfo
        {
            get;
            set;
        }

        /// <summary>
        /// When false, failures move back to the previous view and are reported to the device list;
        /// when true, they are shown through ErrorMessage on the PPCIP view.
        /// </summary>
        public bool IsPairFromManualInput
        {
            get;
            set;
        }

        /// <summary>
        /// Set by CancelPair and cleared by the error handler or the timer's Tick, whichever runs
        /// first. While it is set, the error handler does not forward a failure to the device list.
        /// </summary>
        private bool m_cancelFlag;
        /// <summary>
        /// Created anew by each CancelPair call; the error handler stops it if the cancelled
        /// connect reports its error in time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_cancelPairTimeoutTimer = null;
        private bool m_isPairing;
        private String m_pairingInformation;
        public string PairingInformation
        {
            get
            {
                return m_pairingInformation;
            }

            set
            {
                m_pairingInformation = value;
                OnPropertyChanged("PairingInformation");
            }
        }
        private bool m_isPanoInSession;
        private string m_pairIpAddress = String.Empty;
        /// <summary>
        /// StartPair's legacy branch reads this value to choose LEGACY or TRIO, and ClearStatus
        /// puts it back to HENDRIX.
        /// </summary>
        private GsHdxDevice.DEVICE_TYPE m_pairDeviceType = GsHdxDevice.DEVICE_TYPE.HENDRIX;
        private string m_pairDeviceName = String.Empty;
        private string endSessionIp = String.Empty;
        /// <summary>
        /// Data-collection action for the pairing in progress, set by StartPair or
        /// HendrixManager_SystemNameGot and counted when the connection succeeds.
        /// </summary>
        private DataCollectionAction PairedDeviceType
        {
            get;
            set;
        }

        public PPCIPViewModel()
        {
            // smartPairingUIMgr is set by a field initializer, which runs before this body. A view
            // model created while the PPCIP channel is still connecting starts in the pairing
            // state.
            IsPairing = this.smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connecting;
        }

        public void UnregisterEvents()
        {
            this.smartPairingUIMgr.RoomDeviceConnectTimeout -= smartPairingUIMgr_RoomDeviceConnectTimeout;
            this.smartPairingUIMgr.RoomDeviceConnecting -= this.smartPairingUIMgr_RoomDeviceConnecting;
            this.smartPairingUIMgr.RoomDeviceConnected -= this.smartPairingMgr_RoomDeviceConnected;
            this.smartPairingUIMgr.RoomDeviceConnectionAuthenticationChanged -= this.smartPairingMgr_RoomDeviceConnectionAuthenticationChanged;
            this.smartPairingUIMgr.SmartPairingManager.PPCIP.RoomDeviceConnectErrored -= this.PPCIP_RoomDeviceConnectErrored;
        }

        public void RegisterEvents()
        {
            // Removing the handlers first means repeated calls leave each handler attached once,
            // because removing a handler that is not attached does nothing.
            this.UnregisterEvents();
            this.smartPairingUIMgr.RoomDeviceConnectTimeout += smartPairingUIMgr_RoomDeviceConnectTimeout;
            this.smartPairingUIMgr.RoomDeviceConnecting += this.smartPairingUIMgr_RoomDeviceConnecting;
            this.smartPairingUIMgr.RoomDeviceConnected += this.smartPairingMgr_RoomDeviceConnected;
            this.smartPairingUIMgr.RoomDeviceConnectionAuthenticationChanged += this.smartPairingMgr_RoomDeviceConnectionAuthenticationChanged;
            this.smartPairingUIMgr.SmartPairingManager.PPCIP.RoomDeviceConnectErrored += this.PPCIP_RoomDeviceConnectErrored;
        }

        private void smartPairingUIMgr_RoomDeviceConnectTimeout(object sender, EventArgs e)
        {
            // Ignores the timeout unless the manager's last status was Connecting, so a timeout
            // after the link was set up or dropped changes nothing here.
            if (this.smartPairingUIMgr.SmartPairingManager.LastConnectionStatus == RoomDeviceConnectionStatus.Connecting)
            {
                this.IsPairing = false;
                this.ErrorMessage = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                // Auto or recent pairing returns to the previous view and shows the error on the
                // device list; manual input keeps the message on this view model.
                if (!this.IsPairFromManualInput)
                {
                    ViewUtils.MoveBackView();
                    ViewUtils.NotifyErrorToDeviceListView(this.ErrorMessage);
                }
            }
        }

        private void smartPairingUIMgr_RoomDeviceConnecting(object sender, EventArgs e)
        {
            // Each new connect attempt starts with no error shown.
            this.ErrorMessage = String.Empty;
        }

        /// <summary>
        /// Runs for connection errors reported by the PPCIP channel, including those caused by
        /// CancelPair. Any exception is swallowed, and the device list is then shown with the
        /// connection-failed message.
        /// </summary>
        private void PPCIP_RoomDeviceConnectErrored(object sender, RoomDeviceConnectErrorEventArgs e)
        {
            try
            {
                LogManager.DebugMethodEnter();
                LogManager.Debug("Pair errored, error is {0}", e.Error.ToString());

                this.IsPairing = false;
                LogManager.Debug("Set pairing to false");

                // Stops a pending CancelPair fallback, so its Tick does not navigate a second time
                // after this handler has dealt with the cancelled connect.
                if (this.m_cancelPairTimeoutTimer != null && this.m_cancelPairTimeoutTimer.IsEnabled)
                {
                    this.m_cancelPairTimeoutTimer.Stop();
                }
                LogManager.Debug("Stop cancel pair timer, cancel flag is {0}", this.m_cancelFlag.ToString());

                // After a user cancel, the message is mapped from the reported error; otherwise
                // the message that is already set is kept here.
                if (this.m_cancelFlag)
                {
                    UpdateErrorMessage(e.Error);
                    LogManager.Debug("PPCIP_RoomDeviceConnectErrored:: User canceled");
                }

                // Taken before InitializePpcipView runs below, so the message can be restored
                // afterwards on the manual path.
                string errorString = this.ErrorMessage;
                LogManager.Debug("Set up error message, pair from manual : {0}", this.IsPairFromManualInput);
                // On the auto or recent path, e.Error is mapped only after a cancel, so a
                // non-cancelled failure sends the device list whatever message was already set.
                if (!this.IsPairFromManualInput)
                {
                    ViewUtils.MoveBackView();
                    if (!this.m_cancelFlag)
                    {
                        ViewUtils.NotifyErrorToDeviceListView(errorString);
                    }
                }
                else
                {
                    ViewUtils.InitializePpcipView(true, null);
                    if (!this.m_cancelFlag)
                    {
                        this.ErrorMessage = errorString;
                    }

                    // Manual-path fallback. Example: with an empty message and
                    // ppcipErrorFarEndBusy, the PPA_PPCIP_FAREND_BUSY string is shown; an error
                    // outside the five mapped values leaves the message empty.
                    if (string.IsNullOrEmpty(this.ErrorMessage))
                    {
                        UpdateErrorMessage(e.Error);
                    }
                }

                this.m_cancelFlag = false;
            }
            catch
            { 
                /*You should aviod exception here. */
                ViewUtils.NavigateToTargetView(CentralViewType.DeviceListView, null);
                ViewUtils.NotifyErrorToDeviceListView(StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED"));
            }
            finally
            {
                this.m_cancelFlag = false;
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Maps the five known PPCIP errors to resource strings and any other value to an empty
        /// string, then ends the pairing state.
        /// </summary>
        private void UpdateErrorMessage(PPCIPError reason)
        {
            string errorString = "";

            if (reason == PPCIPError.ppcipErrorConnectFailed)
            {
                errorString = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
            }
            else if (reason == PPCIPError.ppcipErrorFarEndBusy)
            {
                errorString = StringUtils.GetString("PPA_PPCIP_FAREND_BUSY");
            }
            else if (reason == PPCIPError.ppcipErrorIncorrectVersion)
            {
                errorString = StringUtils.GetString("PPA_PPCIP_INCORRECT_VERSION");
            }
            else if (reason == PPCIPError.ppcipErrorInvalidPassword)
            {
                errorString = StringUtils.GetString("PPA_PPCIP_INVALID_PASSWORD");
            }
            else if (reason == PPCIPError.ppcipErrorUnknown)
            {
                errorString = StringUtils.GetString("PPA_PPCIP_UNKNOWN");
            }
            else
            {
                errorString = "";
            }

            this.IsPairing = false;
            this.ErrorMessage = errorString;

        }

        private void smartPairingMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            try
            {
                // History and the connected item's name are updated only when an address was
                // entered; without one, only the counts and navigation below run.
                if (!string.IsNullOrEmpty(this.PairIpAddress))
                {
                    // Uses the room name, or the address if the room name is null or empty.
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = this.SelectedInfo.RoomName;
                    if (string.IsNullOrEmpty(this.SelectedInfo.RoomName))
                    {
                        SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = this.PairIpAddress;
                    }
                    // The room name fills both name fields, even when it is empty and the
                    // connected item shows the address instead.
                    ModuleContext.Instance.HistoryPairManager.UpdatePairInfo(new PairHistoryInfo(this.SelectedInfo.RoomName, this.SelectedInfo.RoomName, this.PairIpAddress, DateTime.Now));
                   
                }
                // Each success is counted twice: once for the protocol chosen in StartPair and
                // once for how the pairing was started. A PairFrom value other than AUTO, MANUAL
                // or RECENT adds only the first count.
                ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, PairedDeviceType);
                if (ViewUtils.PairFrom == PairFrom.AUTO) {
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairAuto);
                }
                else if(ViewUtils.PairFrom == PairFrom.MANUAL) {
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairManual);
                }
                else if(ViewUtils.PairFrom == PairFrom.RECENT) {
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairRecent);
                }

                // A device with its service enabled goes to the signed-in paired view; a null
                // SelectedInfo, or one without the service, goes to the stand-alone paired view.
                if (this.SelectedInfo != null && this.SelectedInfo.IsServiceEnable)
                {
                    ViewUtils.NavigateToTargetView(CentralViewType.SignInModePairedView, null);
                }
                else
                {
                    ViewUtils.NavigateToTargetView(CentralViewType.StandAlonePairedView, null);
                }

                // Detaches all five handlers once paired, so RegisterEvents must run again before
                // another pairing can report to this view model. An exception above skips this
                // step, and the catch swallows it.
                this.UnregisterEvents();
            }
            catch
            { 
                /*You should aviod exception here. */
            }
        }

        private void smartPairingMgr_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
        {
            // Reads SelectedInfo with no null check, so it expects the value that StartPair or
            // HendrixManager_SystemNameGot sets before calling Connect. Trio devices are asked for
            // a PIN and all others for a password; the address goes to the target view.
            if (SelectedInfo.DeviceType == GsHdxDevice.DEVICE_TYPE.TRIO)
            {
                ViewUtils.NavigateToTargetView(CentralViewType.PinCodeView, PairIpAddress);
                ViewUtils.InitializePinCodeView(SelectedInfo, IsPairFromManualInput, false);
            }
            else
            {
                ViewUtils.NavigateToTargetView(CentralViewType.PasswordView, PairIpAddress);
                ViewUtils.InitializePassWordView(SelectedInfo, IsPairFromManualInput);
            }
        }

        public void ConnectPPCIP()
        {

            ModuleContext.Instance.DataCollectionInfoManager.localPairStartTime = DateTime.Now;
            LogManager.DebugMethodEnter();
            try
            {
                this.IsPairing = true;
                this.PairingInformation = StringUtils.GetString("PPA_PARING_CONNECTING_INFORMATION");
                this.ErrorMessage = String.Empty;
                
                // Any link that is not already down or going down is dropped before the new
                // attempt.
                if ((this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected) && (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnecting))
                {
                    this.smartPairingUIMgr.SmartPairingManager.Disconnect();
                }
                // Returns as soon as the worker task is queued; results arrive through the
                // registered events or through the task's own navigation.
                this.StartPair(PairIpAddress);
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Only dotted IPv4 input is queried. A host name leaves IsPanoInSession false and
        /// endSessionPano unchanged, and so does an answer that comes after the address was
        /// edited. Runs on a worker task started by TriggerInSessionQuery.
        /// </summary>
        private void QueryPanoInSession(string targetIpOrName)
        {
            // Cleared before the query, so the indicator shows not-in-session while the query
            // runs.
            IsPanoInSession = false;
            if (Util.IsValidIpv4Address(targetIpOrName))
            {
                HendrixInfo hendrixInfo = ModuleContext.Instance.HendrixManager.GetHendrixInfo(targetIpOrName);
                // Compares with PairIpAddress as it is after the query, to discard an answer for
                // an address that has since been replaced.
                if (hendrixInfo != null && targetIpOrName == PairIpAddress)
                {
                    IsPanoInSession = hendrixInfo.Data.inSession;
                    endSessionPano = hendrixInfo;
                    endSessionIp = targetIpOrName;
                }
            }
        }

        private void HendrixManager_SystemNameGot(object sender, SystemNameGotEventArgs e)
        {
            // Detaches itself first, so it handles only one notification per subscription made in
            // StartPair.
            ModuleContext.Instance.HendrixManager.SystemNameGot -= this.HendrixManager_SystemNameGot;
            // A notification for another address, or null arguments, makes the address serve as
            // the device name.
            if (e != null && e.IpAdress.Equals(PairIpAddress))
            {
                PairDeviceName = e.SysName;
                // A null SysName stores null, so it is replaced with an empty string; each changed
                // value also runs the PairDeviceName reset.
                if (string.IsNullOrEmpty(PairDeviceName))
                {
                    PairDeviceName = "";
                }
                SelectedInfo = new DeviceInfo(PairDeviceName, PairIpAddress, GsHdxDevice.DEVICE_TYPE.TRIO);
            }
            else
            {
                SelectedInfo = new DeviceInfo(PairIpAddress, PairIpAddress, GsHdxDevice.DEVICE_TYPE.TRIO);
            }
            // This path always connects as a Trio device, whatever PairDeviceType holds, and
            // counts the result as a legacy pair.
            this.smartPairingUIMgr.SmartPairingManager.Connect("RPD-WIN", String.Empty, PairIpAddress, GsHdxDevice.DEVICE_TYPE.TRIO);
            PairedDeviceType = DataCollectionAction.pairLegacy;
        }

        private void StartPair(string deviceIp)
        {
            // A new token source for each attempt; CancelPair cancels only the latest one.
            m_cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = m_cancelTokenSource.Token;
            // Cleared so that handlers do not read the previous device while the probe runs.
            SelectedInfo = null;
            // Because the token is passed here, a cancel before the task starts keeps it from
            // running; once it runs, the token is checked only after the Hendrix query.
            Task.Factory.StartNew(() =>
            {
                if (Util.IsTargetAlive(deviceIp))
                {
                    //check first whether target support hendrix or not
                    HendrixInfo _hendrixInfo = ModuleContext.Instance.HendrixManager.GetHendrixInfo(deviceIp);
                    // A cancel during the probe or the query ends the task silently, and
                    // CancelPair's timer or the error handler then updates the view.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_hendrixInfo != null)
                    {
                        SelectedInfo = new DeviceInfo(_hendrixInfo);
                        // For a device that needs a PIN, the task stops here: the PIN view takes
                        // over and this task makes no Connect call.
                        if (_hendrixInfo.Data.pinRequired)
                        {
                            ViewUtils.NavigateToTargetView(CentralViewType.PinCodeView, null);
                            ViewUtils.InitializePinCodeView(new DeviceInfo(_hendrixInfo), this.IsPairFromManualInput, false);
                        }
                        else
                        {
                            string deviceName = ModuleContext.Instance.HendrixManager.GetUserNameForPair(); 
                            smartPairingUIMgr.SmartPairingManager.Connect(deviceName, string.Empty, deviceIp, GsHdxDevice.DEVICE_TYPE.HENDRIX);
                        }
                        // Counted as a Hendrix pair whether or not a PIN was needed.
                        PairedDeviceType = DataCollectionAction.pairHendrix;
                    }
                    else //otherwise legacy protocol is used
                    {
                        string deviceName = string.Empty;
                        // A name that was already entered skips every lookup.
                        if (!string.IsNullOrEmpty(PairDeviceName))
                        {
                            deviceName = PairDeviceName;
                        }
                        else
                        {                            
                            ModuleContext.Instance.HendrixManager.SystemNameGot += this.HendrixManager_SystemNameGot;
                            // If GetTrioInfo returns 0, the task ends with the handler still
                            // attached, and HendrixManager_SystemNameGot makes the connection. Any
                            // other result detaches the handler, and the name is looked up below.
                            if (ModuleContext.Instance.HendrixManager.GetTrioInfo(deviceIp) == 0)
                            {
                                return;
                            }

                            ModuleContext.Instance.HendrixManager.SystemNameGot -= this.HendrixManager_SystemNameGot;
                            // Name order: the legacy REST system name, then the device manager's
                            // name, then the address itself.
                            LegacyRestData _legacyInfo = ModuleContext.Instance.LegacyManager.GetLegacySystemInfo(deviceIp);
                            if (_legacyInfo != null && !string.IsNullOrEmpty(_legacyInfo.systemName))
                            {
                                deviceName = _legacyInfo.systemName;
                            }
                            else
                            {
                                deviceName = ModuleContext.Instance.GsHdxDeviceManager.GetSystemName(deviceIp);
                                if (string.IsNullOrEmpty(deviceName))
                                {
                                    deviceName = deviceIp;
                                }
                            }
                        }

                        // Example: after ClearStatus the type is HENDRIX, so a non-Hendrix device
                        // pairs as LEGACY. The property keeps that value, so a second run without
                        // ClearStatus finds LEGACY and picks TRIO.
                        if (PairDeviceType == GsHdxDevice.DEVICE_TYPE.HENDRIX)
                        {
                            PairDeviceType = GsHdxDevice.DEVICE_TYPE.LEGACY;
                        }
                        else
                        {
                            PairDeviceType = GsHdxDevice.DEVICE_TYPE.TRIO;
                        }
                        SelectedInfo = new DeviceInfo(deviceName, deviceIp, PairDeviceType);
                        smartPairingUIMgr.SmartPairingManager.Connect("RPD-WIN", string.Empty, deviceIp, PairDeviceType);
                        PairedDeviceType = DataCollectionAction.pairLegacy;
                    }
                }
                else
                {
                    // Runs on the worker task; only the auto or recent path navigates and notifies
                    // the device list.
                    this.IsPairing = false;
                    this.ErrorMessage = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                    if (!this.IsPairFromManualInput)
                    {
                        ViewUtils.MoveBackView();
                        ViewUtils.NotifyErrorToDeviceListView(StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED"));
                    }
                }
            }, cancelToken);
        }

        /// <summary>
        /// The device that the last matching in-session query found for PairIpAddress; set to null
        /// after any address or name change.
        /// </summary>
        private HendrixInfo endSessionPano;
        /// <summary>
        /// Does nothing unless a QueryPanoInSession for the address shown has set endSessionPano.
        /// If a PIN is required, the end request is left to the PIN view, opened in end-session
        /// mode. Otherwise the session counts as ended only on 200 or 204, and any other status
        /// leaves the flags as they were.
        /// </summary>
        public void EndSession()
        {
            // Always true, so the PIN view opens as if the address had been entered by hand.
            bool isManualInput = true;

            if (endSessionPano == null)
            {
                return;
            }

            if (endSessionPano.pinRequired)
            {
                ViewUtils.NavigateToTargetView(CentralViewType.PinCodeView, null);
                ViewUtils.InitializePinCodeView(endSessionPano, isManualInput, true);
            }
            else
            {
                System.Net.HttpStatusCode httpCode = System.Net.HttpStatusCode.OK;
                // The callee must assign the out parameter, so the OK placed in it first does not
                // decide the result.
                ModuleContext.Instance.HendrixManager.EndSession(endSessionPano.IpAddress, String.Empty, out httpCode);
                if (httpCode == System.Net.HttpStatusCode.OK || httpCode == System.Net.HttpStatusCode.NoContent)
                {
                    // Clears both the cached data and the bound flag; endSessionPano itself is
                    // kept.
                    endSessionPano.Data.inSession = false;
                    IsPanoInSession = false;
                }
            }
        }

        /// <summary>
        /// The address and name are reset through their setters, which also clear the in-session
        /// cache when either value changes; StartPair's legacy branch relies on the type returning
        /// to HENDRIX.
        /// </summary>
        public void ClearStatus()
        {
            IsPairing = false;
            ErrorMessage = "";
            PairIpAddress = String.Empty;
            PairDeviceName = String.Empty;
            PairDeviceType = GsHdxDevice.DEVICE_TYPE.HENDRIX;
        }

        CancellationTokenSource m_cancelTokenSource = null;
        /// <summary>
        /// Shared manager instance; this class attaches its handlers to it and to its PPCIP
        /// channel.
        /// </summary>
        ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        /// <summary>
        /// Cancels the connection in progress.
        /// </summary>
        public void CancelPair()
        {
            LogManager.DebugMethodEnter();
            try
            {
                // Set first, so that the error raised after CancelConnect is treated as a user
                // cancel.
                this.m_cancelFlag = true;
                // A DispatcherTimer ticks on the dispatcher of the thread that calls CancelPair.
                this.m_cancelPairTimeoutTimer = new DispatcherTimer();
                this.m_cancelPairTimeoutTimer.Interval = TimeSpan.FromSeconds(5.0);
                
                // Fallback if the error handler has not stopped the timer within five seconds:
                // auto or recent pairing moves back, and manual input returns to a fresh PPCIP
                // view with no error.
                this.m_cancelPairTimeoutTimer.Tick += (object s, EventArgs e) =>
                {
                    ((DispatcherTimer)s).Stop();
                    if (!this.IsPairFromManualInput)
                    {
                        ViewUtils.MoveBackView();
                    }
                    else
                    {
                        this.IsPairing = false;
                        this.ErrorMessage = string.Empty;
                        ViewUtils.InitializePpcipView(true, null);
                    }
                    // Once cleared, a later error for the cancelled connect is handled as an
                    // ordinary failure.
                    this.m_cancelFlag = false;

                    LogManager.Debug("PPCIPViewModule::Cancel pair timeout");
                };
                
                // Cancels the probe task before asking the manager to drop any connection already
                // started. m_cancelTokenSource is null until StartPair has run at least once, and
                // then there is no probe to cancel.
                this.m_cancelTokenSource?.Cancel();
                this.smartPairingUIMgr.SmartPairingManager.CancelConnect();
                this.m_cancelPairTimeoutTimer.Start();
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Runs the probe and the Hendrix query on the calling thread with no cancellation token,
        /// and sets neither SelectedInfo nor PairedDeviceType.
        /// </summary>
        public void AutoPairForCommandLine(string deviceIp, string password)
        {
            try
            {
                // Setting the address also resets the error and the in-session cache when the
                // value differs.
                this.PairIpAddress = deviceIp;
                this.IsPairing = true;
                this.ErrorMessage = "";
                // to handle connected status.
                if ((this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnected) && (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Disconnecting))
                {
                    this.smartPairingUIMgr.SmartPairingManager.Disconnect();
                }

                if (Util.IsTargetAlive(deviceIp))
                {
                    //check first whether target support hendrix or not
                    HendrixInfo _hendrixInfo = ModuleContext.Instance.HendrixManager.GetHendrixInfo(deviceIp);
                    if (_hendrixInfo != null)
                    {
                        if(_hendrixInfo.Data.pinRequired)
                        {
                            ViewUtils.NavigateToTargetView(CentralViewType.PinCodeView, null);
                            ViewUtils.InitializePinCodeView(new DeviceInfo(_hendrixInfo), this.IsPairFromManualInput, false);
                        }
                        else
                        {
                            string _deviceName = ModuleContext.Instance.HendrixManager.GetUserNameForPair();
                            smartPairingUIMgr.SmartPairingManager.Connect(_deviceName, string.Empty, deviceIp, GsHdxDevice.DEVICE_TYPE.HENDRIX);
                        }
                    }
                    else //otherwise legacy protocol is used
                    {
                        // Non-Hendrix targets always connect as LEGACY here, without the name
                        // lookups that StartPair makes.
                        smartPairingUIMgr.SmartPairingManager.Connect("RPD-WIN", string.Empty, deviceIp, GsHdxDevice.DEVICE_TYPE.LEGACY);
                    }

                }
                else
                {
                    // An unreachable target only sets the flags; unlike StartPair, this path
                    // neither changes view nor notifies the device list.
                    this.IsPairing = false;
                    this.ErrorMessage = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

    }

}
