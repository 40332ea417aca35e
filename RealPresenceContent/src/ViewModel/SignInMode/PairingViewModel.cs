/*
 * Drives pairing of this PC with a room device (Hendrix, legacy or Trio, USB, or a device of
 * unknown type) and turns each outcome into navigation. StartPair resets per-attempt state and
 * hands the device to a background task that picks a pairing path by its runtime type. The legacy,
 * stand-alone Hendrix and status-handler paths end by raising the private PairCompelteEvent, whose
 * one handler moves to a paired view, to a PIN or password view, or back with an error text. Cloud
 * Hendrix pairing starts local and cloud pairing in parallel and learns the outcome from
 * LocalPairManager.PairCompleted and PholioManager.PairStatusChanged, which
 * RegisterPairStatusChangedEvent attaches and the handlers detach. The moveToTheViewPrePairingView
 * flag, m_CancelPairFlag and the cancel timer are shared by the background work, the timer tick
 * and the handler, and the move-back paths that check them avoid navigating twice.
 */
using System;
using System.Windows.Forms;
using RealPresenceContent.Model;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.Legacy;
using RealPresenceContent.Model.Pholio;
using RealPresenceContent.Model.Pholio.JsonData;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Utilities;
using RealPresenceContent.ServiceEngine;
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;
using RealPresenceContent.Model.DataCollection;

namespace RealPresenceContent.ViewModel.SignInMode
{
    /// <summary>
    /// ViewModel for Pairing View
    /// </summary>
    public class PairingViewModel : ViewModelBase
    {

        //Used to record trio device in pairing process
        private bool bTrioDevice = false;

        /// <summary>
        /// Backing field for PairingInformation; StartPair sets it to the localized connecting text
        /// at the start of every attempt, before any work is queued.
        /// </summary>
        private string m_pairingInformation;
        /// <summary>
        /// Pairing process information
        /// </summary>
        public string PairingInformation
        {
            get { return m_pairingInformation; }
            set
            {
                m_pairingInformation = value;
                OnPropertyChanged("PairingInformation");
            }
        }

        /// <summary>
        /// Address of the device being paired on the legacy path. PairLegacyDevice sets it, and
        /// HendrixManager_SystemNameGot compares the address in the event against it before
        /// accepting a reported name.
        /// </summary>
        private string m_pairIpAddress;
        public string PairIpAddress
        {
            get { return m_pairIpAddress; }
            set
            {
                m_pairIpAddress = value;
                OnPropertyChanged("PairIpAddress");
            }
        }

        /// <summary>
        /// Display name of the legacy device being paired. PairLegacyDevice clears it first, then
        /// fills it from the device's own name, the SystemNameGot event, legacy REST data, the
        /// GsHdx manager, or finally the IP address; the same value is written to pair history.
        /// </summary>
        private string m_pairSystemName;
        public string PairSystemName
        {
            get { return m_pairSystemName; }
            set
            {
                m_pairSystemName = value;
                OnPropertyChanged("PairSystemName");
            }
        }

        /// <summary>
        /// Source of the token for the current attempt. StartPair replaces it on every call, so
        /// CancelPair and ResetPair act only on the most recent attempt.
        /// </summary>
        private CancellationTokenSource m_cancelTokenSource;

        /// <summary>
        /// Set by CancelPair just before its timer starts. While it is set, the completion handler
        /// treats any completion as the end of the cancel. It is cleared by the handler or by the
        /// timer tick, whichever runs first.
        /// </summary>
        private bool m_CancelPairFlag = false;//cancel in progress or not

        /// <summary>
        /// Created by CancelPair with a 5-second interval. If no completion arrives in that time,
        /// the tick moves back itself; the handler and the connection-failed branches of StartPair
        /// stop it, so a stopped timer never ticks.
        /// </summary>
        private DispatcherTimer cancelTimeoutTimer;//set a timer to check the automatically move back

        /// <summary>
        /// flag whether have moved to view pre-pairing page
        /// </summary>
        public bool moveToTheViewPrePairingView = false;

        /// <summary>
        /// Pairs with a cloud location by resolving its master device ID to an IPv4 address and
        /// reusing the Hendrix entry known for that address. A known entry gets the location
        /// attached and its PIN cleared, so a PIN from an earlier attempt is not resent; an unknown
        /// address gets a new entry built from the address and location. Either way the device
        /// overload does the work.
        /// </summary>
        public void StartPair(Location targetLocation)
        {
            var ipv4 = ModuleContext.Instance.PholioManager.GetIpv4Address(targetLocation.masterDeviceId);
            var hendrix = ModuleContext.Instance.HendrixManager.GetHendrixInfo(ipv4);
            if (hendrix != null)
            {
                hendrix.CloudLocation = targetLocation;
                hendrix.PinCode = string.Empty;
            }
            else
            {
                hendrix = new HendrixInfo(ipv4, targetLocation);
            }

            StartPair(hendrix);
        }

        /// <summary>
        /// Hendrix device of the current attempt, read by the completion and cloud-status handlers
        /// for the name and address used in the connect item and history. The legacy, USB and
        /// unknown-device paths set it to null.
        /// </summary>
        HendrixInfo m_currentPairHendrix = null;

        /// <summary>
        /// Entry point for every pairing attempt. It resets per-attempt state, subscribes the
        /// completion handler (removing it first so repeated calls leave one subscription), and
        /// queues a background task that dispatches by runtime type: Hendrix, legacy after a Trio
        /// probe, USB, or anything else as an unknown device. It returns before pairing finishes;
        /// results arrive through PairCompelteEvent.
        /// </summary>
        public void StartPair(BaseDeviceInfo targetDevice)
        {
            // Reset both flags so a Trio result or move-back from a previous attempt does not
            // carry into this one.
            bTrioDevice = false;
            moveToTheViewPrePairingView = false;
            LogManager.DebugMethodEnter();
            try
            {
                PairCompelteEvent -= PairingViewModel_PairCompelteEvent;
                PairCompelteEvent += PairingViewModel_PairCompelteEvent;

                PairingInformation = StringUtils.GetString("PPA_PARING_CONNECTING_INFORMATION");
                // Clears any message left by the previous attempt.
                m_errorMessage = string.Empty;
                m_cloudPairResult = PholioError.CLOUD_OK;
                m_cancelTokenSource = new CancellationTokenSource();
                CancellationToken ct = m_cancelTokenSource.Token;
                PPCIPError pairResult = PPCIPError.PPCIP_ERROR_UNKNOWN;

                // The pairing work runs off the calling thread. The token only stops the task if
                // it is cancelled before the task starts; after that, cancellation depends on the
                // managers being told to stop. An exception in the work is logged and moves back
                // with the connection-failed message.
                Task.Factory.StartNew(() =>
                {
                    // Hendrix devices skip the reachability check here; PairHendrix chooses
                    // between the cloud and stand-alone routes.
                    if (targetDevice is HendrixInfo)
                    {
                        var hendrix = targetDevice as HendrixInfo;
                        pairResult = PairHendrix(hendrix);
                    }
                    else if (targetDevice is LegacyDeviceInfo)
                    {
                        // Legacy devices are checked for reachability first; an unreachable one
                        // moves back with the connection-failed text and no pairing call is made.
                        if (Util.IsTargetAlive(targetDevice.IpAddress))
                        {
                            var legacyDevice = targetDevice as LegacyDeviceInfo;

                            // The Trio probe runs with the Trio callback removed, and the callback
                            // is added back straight after, before the result is used.
                            ModuleContext.Instance.HendrixManager.RemoveTrioCallBack();
                            int result = ModuleContext.Instance.HendrixManager.GetTrioInfo(targetDevice.IpAddress);
                            ModuleContext.Instance.HendrixManager.AddTrioCallBack();

                            // Example: GetTrioInfo returning 0 sets bTrioDevice and pairs with
                            // DEVICE_TYPE.TRIO, which later routes an invalid-password result to
                            // the PIN view; any other value pairs as LEGACY and routes it to the
                            // password view.
                            if (result == 0)
                            {
                                bTrioDevice = true;
                                pairResult = PairLegacyDevice(legacyDevice,true);
                            }
                            else
                            {
                                bTrioDevice = false;
                                pairResult = PairLegacyDevice(legacyDevice,false);
                            }
                        }
                        else
                        {
                            // Stopping a pending cancel timer keeps its tick from moving back a
                            // second time after this failure.
                            if (cancelTimeoutTimer != null)
                            {
                                cancelTimeoutTimer.Stop();
                            }

                            // Only the first path that sets this flag navigates back; later ones
                            // see it set and stay put.
                            if (!moveToTheViewPrePairingView)
                            {
                                moveToTheViewPrePairingView = true;
                                m_errorMessage = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                                ViewUtils.MoveBackLastView(m_errorMessage);
                            }
                        }
                    }
                    else if (targetDevice is USBDeviceInfo)
                    {
                        // if USB pair
                        LogManager.Debug("PairingViewModel:targetDevice is USB Device");
                        var usbDevice = targetDevice as USBDeviceInfo;
                        // USB pairing uses the device path rather than a reachability check; see
                        // PairUSBDevice.
                        pairResult = PairUSBDevice(usbDevice);
                    }
                    else
                    {
                        if (Util.IsTargetAlive(targetDevice.IpAddress))
                        {
                            // Any other device type is checked for reachability, then typed by
                            // PairUnknownDevice from its address and name.
                            pairResult = PairUnknownDevice(targetDevice.IpAddress, targetDevice.Name);
                        }
                        else
                        {
                            if (cancelTimeoutTimer != null)
                            {
                                cancelTimeoutTimer.Stop();
                            }

                            if (!moveToTheViewPrePairingView)
                            {
                                moveToTheViewPrePairingView = true;
                                m_errorMessage = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                                // No Target device found.
                                ViewUtils.MoveBackLastView(m_errorMessage);
                            }
                           
                        }
                    }
                }, m_cancelTokenSource.Token).ContinueWith(task =>
                {
                    LogManager.Exception(task.Exception);
                    // The flag check keeps this from navigating again when the work had already
                    // moved back before it threw.
                    if (!moveToTheViewPrePairingView)
                    {
                        moveToTheViewPrePairingView = true;
                        m_errorMessage = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                        ViewUtils.MoveBackLastView(m_errorMessage);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
               
            }
            catch (Exception ex)
            {
                // Catches only errors raised while setting up and queuing the task; failures
                // inside the task reach the continuation instead.
                LogManager.Exception(ex);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Private event raised by the pairing paths when a result is known; only this class
        /// subscribes, with PairingViewModel_PairCompelteEvent. RaisePairCompleteEvent does nothing
        /// when no handler is attached, so results raised after ResetPair or after the cancel tick
        /// are dropped.
        /// </summary>
        private event EventHandler<PairCompleteEventArgs> PairCompelteEvent;

        /// <summary>
        /// Abandons the attempt without navigating: cancels the token, detaches the completion
        /// handler and both manager subscriptions, and asks SmartPairingManager and PholioManager
        /// to stop. The handlers call it after an invalid-PIN or failed result has already been
        /// raised, so later manager events reach no handler.
        /// </summary>
        public void ResetPair()
        {
            LogManager.DebugMethodEnter();
            try
            {
                m_cancelTokenSource.Cancel();
                PairCompelteEvent -= PairingViewModel_PairCompelteEvent;
                UnRegisterPairStatusChangedEvent();
                SmartPairingManager.SharedInstance().CancelConnect();
                ModuleContext.Instance.PholioManager.CalcelPairing();
                
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// User cancel. Unlike ResetPair it keeps the completion handler attached and sets
        /// m_CancelPairFlag, so a completion that arrives afterwards only moves back with no error
        /// text. If none arrives within 5 seconds, the timer tick detaches the handler and moves
        /// back itself.
        /// </summary>
        public void CancelPair()
        {
            LogManager.DebugMethodEnter();
            try
            {
                /*start a timer to check the automatically move back*/
                cancelTimeoutTimer = new DispatcherTimer();
                // Five seconds is how long the cancel waits for a completion before moving back
                // regardless.
                cancelTimeoutTimer.Interval = TimeSpan.FromSeconds(5);
                cancelTimeoutTimer.Tick += (s, e) =>
                {
                    ((DispatcherTimer)s).Stop();
                    // Detaching first makes any completion arriving after the tick do nothing.
                    PairCompelteEvent -= PairingViewModel_PairCompelteEvent;
                    LogManager.Debug("cancelTimeoutTimer tick, move back");
                    //we need check whether the target view has been moved,if not we move back
                    if (!moveToTheViewPrePairingView)
                    {
                        moveToTheViewPrePairingView = true;
                        // Empty text: a user cancel is not shown as an error.
                        ViewUtils.MoveBackLastView(string.Empty);
                    }
                    m_CancelPairFlag = false;
                };

                m_cancelTokenSource.Cancel();
                UnRegisterPairStatusChangedEvent();
                SmartPairingManager.SharedInstance().CancelConnect();
                ModuleContext.Instance.PholioManager.CalcelPairing();

                // Set after the stop requests; from here on the completion handler treats any
                // result as the end of the cancel.
                m_CancelPairFlag = true;
                cancelTimeoutTimer.Start();
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// One consumer of PairCompelteEvent; turns a result into navigation. It first drops the
        /// manager subscriptions, then handles, in order: a pending cancel, success, far-end busy,
        /// a needed PIN or password, and any other failure. Each branch that navigates returns, so
        /// later checks never run for the same event.
        /// </summary>
        private void PairingViewModel_PairCompelteEvent(object sender, PairCompleteEventArgs e)
        {
            UnRegisterPairStatusChangedEvent();

            // When a cancel is pending, this only moves back; the result checks below are skipped,
            // so one event causes one navigation.
            if (m_CancelPairFlag)
            {
                // Stopping the timer keeps its tick from moving back again after this branch has.
                if (cancelTimeoutTimer != null && cancelTimeoutTimer.IsEnabled)
                {
                    cancelTimeoutTimer.Stop();
                }

                PairCompelteEvent -= PairingViewModel_PairCompelteEvent;
                LogManager.Debug("Pair canceled successfully, move back");
                ViewUtils.MoveBackLastView(string.Empty);
                m_CancelPairFlag = false;
                return;
            }

            if (e.Error == PPCIPError.PPCIP_ERROR_NONE)
            {
                SharingManager.Instance.SetLayoutControlVisibleState();

                if (m_currentPairHendrix != null && !string.IsNullOrEmpty(m_currentPairHendrix.Name))
                {
                    // On success the current Hendrix name replaces whatever device name the
                    // pairing path wrote to the connect item.
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = m_currentPairHendrix.Name;
                }

                //if find in cloud
                if (e.IsInCloud)
                {
                    // Cloud results go to the sign-in paired view, and its toolbar shows the
                    // Hendrix name as the location name, unless the connect item is USB, which
                    // uses the stand-alone view.
                    if (SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceType
                        == GsHdxDevice.DEVICE_TYPE.USB)
                    {
                        ViewUtils.NavigateToTargetView(CentralViewType.StandAlonePairedView, null);
                    }
                    else
                    {
                        ViewUtils.NavigateToTargetView(CentralViewType.SignInModePairedView, null);
                         if (m_currentPairHendrix != null)
                            ViewUtils.WPFWindow().SignInModePairedView.PairToolBar.CloudLocationName =
                                 m_currentPairHendrix.Name;
                    }
                }
                else
                {
                    // Results not in the cloud use the stand-alone paired view whatever the device
                    // kind.
                    ViewUtils.NavigateToTargetView(CentralViewType.StandAlonePairedView, null);
                }

                //count
                if (ViewUtils.PairFrom == PairFrom.AUTO)
                {
                    // Each success adds two counts: one for how pairing was started (auto, manual
                    // or recent) and one for the device kind (legacy or Hendrix); USB and other
                    // kinds add only the first.
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairAuto);
                }
                else if (ViewUtils.PairFrom == PairFrom.MANUAL)
                {
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairManual);
                }
                else if (ViewUtils.PairFrom == PairFrom.RECENT)
                {
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairRecent);
                }

                if (e.Device is LegacyDeviceInfo)
                {
                    //count
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairLegacy);
                }
                else if (e.Device is HendrixInfo)
                {
                    //count
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairHendrix);
                }
                return;

            }

            // A busy far end clears a Hendrix PIN so the next attempt does not resend it, then
            // moves back with the busy text.
            if (e.Error == PPCIPError.PPCIP_ERROR_FAREND_BUSY)
            {
                if (e.Device is HendrixInfo)
                {
                    ((HendrixInfo)(e.Device)).PinCode = string.Empty;
                }

                ViewUtils.MoveBackLastView(GetErrorMessage(e.Error));
                return;
            }

            // A PIN is needed when local pairing reports an invalid password, or when the cloud
            // side ended unpaired with a PIN error saved by the cloud task. Example: local
            // CONNECTION_FAILED with PholioManager UNPAIRED and m_cloudPairResult
            // LOCATION_REQUIRE_PIN still leads to the PIN view.
            if (e.Error == PPCIPError.PPCIP_ERROR_INVALID_PASSWORD || (PholioManager.Instance.CurrentPairStatus == CLOUD_PAIR_STATUS.UNPAIRED &&
                (m_cloudPairResult == PholioError.LOCATION_INVALID_PIN || m_cloudPairResult == PholioError.LOCATION_REQUIRE_PIN)))
            {
                if (e.Device is LegacyDeviceInfo)
                {
                    // Trio devices get PIN entry and other legacy devices password entry; each
                    // view is initialized with the device after navigating to it.
                    if (bTrioDevice)
                    {
                        ViewUtils.NavigateToTargetView(CentralViewType.SignInModePinCodeView, null);
                        ViewUtils.InitializeSignInModePinCodeView(e.Device as LegacyDeviceInfo);
                    }
                    else
                    {
                        ViewUtils.NavigateToTargetView(CentralViewType.SignInModePasswordView, null);
                        ViewUtils.InitializeSignInModePasswordView(e.Device as LegacyDeviceInfo);
                    }
                    return;
                }

                if (e.Device is HendrixInfo)
                {
                    ViewUtils.NavigateToTargetView(CentralViewType.SignInModePinCodeView, null);
                    ViewUtils.InitializeSignInModePinCodeView(e.Device as HendrixInfo);
                    return;
                }
            }
            else
            {
                // Other Hendrix failures clear the PIN and move back with the text mapped from the
                // error.
                if (e.Device is HendrixInfo)
                {
                    ((HendrixInfo)(e.Device)).PinCode = string.Empty;
                    ViewUtils.MoveBackLastView(GetErrorMessage(e.Error));
                    return;
                }

                // For a USB connect item, only connection-failed moves back; other USB errors
                // leave the view where it is.
                if (SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceType == GsHdxDevice.DEVICE_TYPE.USB)
                {
                    if (e.Error == PPCIPError.PPCIP_ERROR_CONNECTION_FAILED)
                    {
                        moveToTheViewPrePairingView = true;
                        ViewUtils.MoveBackLastView(GetErrorMessage(e.Error));
                    }
                }
                else
                {
                    // Remaining failures move back once, guarded by the flag.
                    if (!moveToTheViewPrePairingView)
                    {
                        moveToTheViewPrePairingView = true;
                        ViewUtils.MoveBackLastView(GetErrorMessage(e.Error));
                    }
                }
            }
        }

        /// <summary>
        /// local device [legacy or hdx] or cloud device maybe failed
        /// token use for cancel the task when pair status changed
        /// </summary>
        private Task localPairSubTask = null;
        /// <summary>
        /// Task of the cloud half of a cloud Hendrix pairing; replaced on each cloud attempt.
        /// </summary>
        private Task cloudPairSubTask = null;
        /// <summary>
        /// Last local pairing result, written by LocalPairManager_PairCompletedEvent, or set to
        /// UNKNOWN when a cloud Hendrix has no valid IPv4 address.
        /// </summary>
        private PPCIPError m_localPairResult = PPCIPError.PPCIP_ERROR_UNKNOWN;
        /// <summary>
        /// Read by the completion handler to tell that a cloud failure needs a PIN. StartPair resets
        /// it, so a value from an earlier cloud pairing does not apply to a later attempt.
        /// </summary>
        private PholioError m_cloudPairResult = PholioError.CLOUD_OK;

        /// <summary>
        /// Localized text set before move-backs in StartPair and in the PIN-conflict branches;
        /// StartPair clears it at the start of each attempt.
        /// </summary>
        private string m_errorMessage = string.Empty;

        #region Pair Unknow Device
        /// <summary>
        /// Pair target device which is not defined as Legacy or HDX based on IP Adress/Sysnmae.
        /// The device type is unknown during pair.we need get device type at fist. 
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="sysName"></param>
        /// <returns></returns>
        public PPCIPError PairUnknownDevice(string ipAddress, string sysName)
        {
            // Tries Hendrix first: a Hendrix entry known for the address is paired as Hendrix.
            // Otherwise a 502 from the last Hendrix request ends the attempt with
            // connection-failed; any other case probes for Trio and pairs as legacy under the
            // given system name.
            bTrioDevice = false;
            LogManager.DebugMethodEnter();
            m_currentPairHendrix = null;
            PPCIPError pairResult = PPCIPError.PPCIP_ERROR_UNKNOWN;
            try
            {
                var hendrixInfo = ModuleContext.Instance.HendrixManager.GetHendrixInfo(ipAddress);

                if (hendrixInfo != null)
                {
                    pairResult = PairHendrix(hendrixInfo);
                }
                else
                {
                    // if htt request return bad gate 502 .let user known the device is not in kypdn and move back
                    if (ModuleContext.Instance.HendrixManager.LastHttpErrCode == HttpStatusCode.BadGateway)
                    {
                        // This path moves back directly and raises no completion event.
                        ViewUtils.MoveBackLastView(GetErrorMessage(PPCIPError.PPCIP_ERROR_CONNECTION_FAILED));
                        return PPCIPError.PPCIP_ERROR_CONNECTION_FAILED;
                    }

                    ModuleContext.Instance.HendrixManager.RemoveTrioCallBack();
                    int result = ModuleContext.Instance.HendrixManager.GetTrioInfo(ipAddress);
                    ModuleContext.Instance.HendrixManager.AddTrioCallBack();

                    var legacyDeviceInfo = new LegacyDeviceInfo(ipAddress);
                    legacyDeviceInfo.Name = sysName;
                    // Same Trio probe as the legacy branch of StartPair: zero means Trio, and
                    // bTrioDevice records it for the completion handler.
                    if (result == 0)
                    {
                        bTrioDevice = true;
                        pairResult = PairLegacyDevice(legacyDeviceInfo, true);
                    }
                    else
                    {
                        bTrioDevice = false;
                        pairResult = PairLegacyDevice(legacyDeviceInfo,false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            LogManager.DebugMethodExit();
            // Returns UNKNOWN if an exception was caught before a result was set.
            return pairResult;
        }
        #endregion

        #region PairLegacy
        /// <summary>
        /// Pairs a legacy or Trio device locally, blocking until LocalPairManager.Pair returns, and
        /// raises the completion event with isInCloud false whatever the result. It settles
        /// PairSystemName first; on success it names the connect item and records pair history.
        /// </summary>
        private PPCIPError PairLegacyDevice(LegacyDeviceInfo targetDevice,bool bTrio)
        {
            PairSystemName = string.Empty;
            LogManager.DebugMethodEnter();
            m_currentPairHendrix = null;
            PairIpAddress = targetDevice.IpAddress;
            if (!string.IsNullOrEmpty(targetDevice.Name) && !targetDevice.Name.Equals(targetDevice.IpAddress))
            {
                PairSystemName = targetDevice.Name;
            }
            else
            {
                // Subscribed before GetTrioInfo so a name the Trio query reports through
                // SystemNameGot is caught; the handler removes itself.
                ModuleContext.Instance.HendrixManager.SystemNameGot += HendrixManager_SystemNameGot;
                int result = ModuleContext.Instance.HendrixManager.GetTrioInfo(targetDevice.IpAddress);
                //if is not trio get legacy system nmae
                if (result != 0)
                {
                    // Not Trio: drop the subscription and fall back through legacy REST data, then
                    // the GsHdx manager, then the IP address.
                    ModuleContext.Instance.HendrixManager.SystemNameGot -= HendrixManager_SystemNameGot;
                    LegacyRestData legacyInfo = ModuleContext.Instance.LegacyManager.GetLegacySystemInfo(targetDevice.IpAddress);
                    if (legacyInfo != null && !string.IsNullOrEmpty(legacyInfo.systemName))
                    {
                        PairSystemName = legacyInfo.systemName;
                    }
                    else
                    {
                        PairSystemName = ModuleContext.Instance.GsHdxDeviceManager.GetSystemName(targetDevice.IpAddress);

                        if (string.IsNullOrEmpty(PairSystemName))
                        {
                            PairSystemName = targetDevice.IpAddress;
                        }
                    }
                }
            }

            //only local pair
            PPCIPError pairResult = PPCIPError.PPCIP_ERROR_NONE;
            if (bTrio)
            {
                // "RPD-WIN" is passed where the Hendrix path passes the user name, for both Trio
                // and legacy; the password comes from the device info.
                pairResult = ModuleContext.Instance.LocalPairManager.Pair(targetDevice.IpAddress, "RPD-WIN", targetDevice.Password,  GsHdxDevice.DEVICE_TYPE.TRIO);
            }
            else
            {
                pairResult = ModuleContext.Instance.LocalPairManager.Pair(targetDevice.IpAddress, "RPD-WIN", targetDevice.Password, GsHdxDevice.DEVICE_TYPE.LEGACY);
            }
            if (pairResult == PPCIPError.PPCIP_ERROR_NONE)
            {
                SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = PairSystemName;

                // An empty name on success, as when a Trio name event reported nothing or has not
                // arrived, falls back to the address for the connect item, but history still gets
                // the empty name.
                if (string.IsNullOrEmpty(PairSystemName))
                {
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = targetDevice.IpAddress;
                }
                //update history
                ModuleContext.Instance.HistoryPairManager.UpdatePairInfo(new PairHistoryInfo(PairSystemName, PairSystemName, targetDevice.IpAddress, DateTime.Now));
            }

            RaisePairCompleteEvent(targetDevice, pairResult, false);
            LogManager.DebugMethodExit();
            return pairResult;
        }

        /// <summary>
        /// Accepts the reported name only if the event is for the address being paired; any other
        /// event sets the name to that address. The handler removes itself, so it acts on one event
        /// per subscription.
        /// </summary>
        private void HendrixManager_SystemNameGot(object sender, SystemNameGotEventArgs e)
        {
            ModuleContext.Instance.HendrixManager.SystemNameGot -= HendrixManager_SystemNameGot;
            if (e != null && e.IpAdress.Equals(PairIpAddress))
            {
                PairSystemName = e.SysName;
                // Turns a null name into an empty string.
                if (string.IsNullOrEmpty(PairSystemName))
                {
                    PairSystemName = string.Empty;
                }
            }
            else
            {
                PairSystemName = PairIpAddress;
            }
        }

        #endregion

        #region PairUSBDevice -- ForStand Alone Device only
        /// <summary>
        /// USB pairing for stand-alone devices: attaches the status handlers, then pairs with the
        /// device path in the user-name position and no password, naming the connect item "USB" on
        /// success. No completion event is raised here directly; with the handlers attached,
        /// LocalPairManager_PairCompletedEvent can report the result with m_currentPairHendrix
        /// null.
        /// </summary>
        private PPCIPError PairUSBDevice(USBDeviceInfo usbDevice)
        {
            LogManager.DebugMethodEnter();
            PPCIPError pairResult = PPCIPError.PPCIP_ERROR_UNKNOWN;
            try
            {
                m_currentPairHendrix = null;
                RegisterPairStatusChangedEvent();
                pairResult = ModuleContext.Instance.LocalPairManager.Pair(usbDevice.IpAddress, usbDevice.DevicePath, null, GsHdxDevice.DEVICE_TYPE.USB);
                if (pairResult == PPCIPError.PPCIP_ERROR_NONE)
                {
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = "USB";
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
            LogManager.DebugMethodExit();
            return pairResult;
        }
        #endregion

        #region PairHendrix
        /// <summary>
        /// For auto pairing of a device that has data, the current entry for its address is looked
        /// up and the caller's PIN copied onto it; with no entry found, the passed device is used.
        /// Example: PairFrom MANUAL skips the lookup and keeps the passed device.
        /// </summary>
        private PPCIPError PairHendrix(HendrixInfo hendrix)
        {
            LogManager.DebugMethodEnter();

            PPCIPError result = PPCIPError.PPCIP_ERROR_UNKNOWN;
            var hendrixDevice = hendrix;
            if (ViewUtils.PairFrom == PairFrom.AUTO && hendrix.Data != null)
            {
                hendrixDevice = ModuleContext.Instance.HendrixManager.GetHendrixInfo(hendrix.IpAddress);
            }
            if (hendrixDevice != null)
            {
                hendrixDevice.PinCode = hendrix.PinCode;
            }
            else
            {
                hendrixDevice = hendrix;
            }

            // The cloud route needs both a location and serviceEnabled in the device data;
            // anything else pairs stand-alone.
            if (hendrixDevice.CloudLocation != null && hendrixDevice.Data.serviceEnabled)
            {
                result = PairCloudHendrixDevice(hendrixDevice);
            }
            else
            {
                result = PairStandAloneHendrixDevice(hendrixDevice);
            }

            LogManager.DebugMethodExit();
            return result;
        }

        /// <summary>
        /// Stand-alone Hendrix: one blocking local pair with the Hendrix user name and current PIN,
        /// history on success, and a completion event with isInCloud false.
        /// </summary>
        private PPCIPError PairStandAloneHendrixDevice(HendrixInfo hendrixDevice)
        {
            LogManager.DebugMethodEnter();

            m_currentPairHendrix = hendrixDevice;
            var username = ModuleContext.Instance.HendrixManager.GetUserNameForPair();
            var pairResult = ModuleContext.Instance.LocalPairManager.Pair(hendrixDevice.IpAddress, username, hendrixDevice.PinCode, GsHdxDevice.DEVICE_TYPE.HENDRIX);
            if (pairResult == PPCIPError.PPCIP_ERROR_NONE)
            {
                SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = hendrixDevice.Name;

                if (string.IsNullOrEmpty(hendrixDevice.Name))
                {
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = hendrixDevice.IpAddress;
                }

                //update history
                ModuleContext.Instance.HistoryPairManager.UpdatePairInfo(new PairHistoryInfo(hendrixDevice.Name, hendrixDevice.Name, hendrixDevice.IpAddress, DateTime.Now));
            }

            RaisePairCompleteEvent(hendrixDevice, pairResult, false);
            LogManager.DebugMethodExit();
            return pairResult;
        }

        /// <summary>
        /// Starts local and cloud pairing as two parallel tasks and returns at once, so its NONE
        /// means only that both were started. The outcome comes back through
        /// LocalPairManager_PairCompletedEvent and PholioManager_PairStatusChanged, which are
        /// attached before either task starts so neither misses an early result.
        /// </summary>
        private PPCIPError PairCloudHendrixDevice(HendrixInfo hendrixDevice)
        {
            LogManager.DebugMethodEnter();
            PPCIPError pairResult = PPCIPError.PPCIP_ERROR_NONE;

            try
            {
                m_currentPairHendrix = hendrixDevice;
                RegisterPairStatusChangedEvent();

                localPairSubTask =
                Task.Factory.StartNew(() =>
                {
                    // An address that is not valid IPv4 skips local pairing and records UNKNOWN as
                    // the local result; only the cloud side proceeds.
                    if (Util.IsValidIpv4Address(hendrixDevice.IpAddress))
                    {
                        var username = ModuleContext.Instance.HendrixManager.GetUserNameForPair();
                        ModuleContext.Instance.LocalPairManager.StartPair(hendrixDevice.IpAddress, username,
                            hendrixDevice.PinCode, GsHdxDevice.DEVICE_TYPE.HENDRIX);
                    }
                    else
                    {
                        pairResult = PPCIPError.PPCIP_ERROR_UNKNOWN;
                        m_localPairResult = PPCIPError.PPCIP_ERROR_UNKNOWN;
                    }
                });

                cloudPairSubTask = Task.Factory.StartNew(() =>
                {
                    if (hendrixDevice.CloudLocation == null)
                    {
                        // A missing location is looked up by the device's locator ID and the first
                        // match taken; no match leaves cloud pairing unstarted.
                        var arrLocation = ModuleContext.Instance.PholioManager.SearchByLocatorId(hendrixDevice.Data.locatorId);
                        if (arrLocation.Count > 0)
                        {
                            hendrixDevice.CloudLocation = arrLocation[0];
                        }
                    }

                    if (hendrixDevice.CloudLocation != null && !string.IsNullOrEmpty(hendrixDevice.CloudLocation.locationId) && !string.IsNullOrEmpty(hendrixDevice.CloudLocation.masterDeviceId))
                    {
                        // The result is kept for the completion handler's PIN check; cloud pairing
                        // starts only with location and master device IDs both present.
                        m_cloudPairResult = ModuleContext.Instance.PholioManager.StartPair(hendrixDevice.CloudLocation.locationId, hendrixDevice.PinCode, hendrixDevice.CloudLocation.masterDeviceId);
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            LogManager.DebugMethodExit();
            return pairResult;
        }

        /// <summary>
        /// Local half of a cloud Hendrix or USB pairing. Success is reported only once the connect
        /// status is Connected; invalid password reports a PIN prompt, or a config conflict when
        /// the device data says no PIN is needed, then resets; connection failure is reported as
        /// not in cloud; other errors are settled by the cloud pairing status.
        /// </summary>
        private void LocalPairManager_PairCompletedEvent(object sender, PPCIPErrorEventArgs e)
        {
            m_localPairResult = e.Result;
            if (m_localPairResult == PPCIPError.PPCIP_ERROR_NONE)
            {
                if (m_currentPairHendrix != null)
                {
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = m_currentPairHendrix.Name;
                    if (string.IsNullOrEmpty(m_currentPairHendrix.Name))
                    {
                        SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = m_currentPairHendrix.IpAddress;
                    }

                    //update history
                    ModuleContext.Instance.HistoryPairManager.UpdatePairInfo(new PairHistoryInfo(m_currentPairHendrix.Name, m_currentPairHendrix.Name, m_currentPairHendrix.IpAddress, DateTime.Now));

                    // Success is not reported unless SmartPairingManager is already Connected;
                    // otherwise the subscriptions stay, so the cloud status handler can still
                    // report.
                    if (SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connected)
                    {
                        UnRegisterPairStatusChangedEvent();
                        RaisePairCompleteEvent(m_currentPairHendrix,PPCIPError.PPCIP_ERROR_NONE,true);
                                            
                    }
                }
                else
                {
                    // Without a current Hendrix device, as on the USB path, success is reported as
                    // not in cloud, which leads to the stand-alone paired view.
                    if (SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connected)
                    {
                        UnRegisterPairStatusChangedEvent();
                        RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_NONE, false);
                    }
                }
            }
            else if (m_localPairResult == PPCIPError.PPCIP_ERROR_INVALID_PASSWORD)
            {
                //rooms configuration chanege,pincode is no longer required
                if (m_currentPairHendrix.Data != null && !m_currentPairHendrix.Data.pinRequired)
                {
                    // The device data says no PIN is needed yet the device rejected one, so this
                    // is reported as a connection failure with the conflict text set.
                    m_errorMessage = StringUtils.GetString("PPA_PIN_CODE_CONFIG_CONFLICT");
                    RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_CONNECTION_FAILED, true);
                }
                else
                {
                    RaisePairCompleteEvent(m_currentPairHendrix, m_localPairResult, true);
                }

                // Reset after raising: the handler has already navigated, and later manager events
                // reach no handler.
                ResetPair();
            }
            else if (m_localPairResult == PPCIPError.PPCIP_ERROR_CONNECTION_FAILED)
            {
                UnRegisterPairStatusChangedEvent();
                RaisePairCompleteEvent(m_currentPairHendrix, e.Result, false);
            }
            else
            {
                // Other local errors defer to the cloud: PAIRED counts as success, UNPAIRED or
                // unknown passes the local error on, and any other status leaves the subscriptions
                // in place to wait.
                if (ModuleContext.Instance.PholioManager.CurrentPairStatus == CLOUD_PAIR_STATUS.PAIRED)
                {
                    UnRegisterPairStatusChangedEvent();
                    RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_NONE, true);

                }
                else if (ModuleContext.Instance.PholioManager.CurrentPairStatus == CLOUD_PAIR_STATUS.UNPAIRED ||
                         ModuleContext.Instance.PholioManager.CurrentPairStatus == CLOUD_PAIR_STATUS.CLOUD_PAIR_STATUS_UNKNOWN)
                {
                    UnRegisterPairStatusChangedEvent();
                    RaisePairCompleteEvent(m_currentPairHendrix, e.Result, true);
                }
            }

        }


        /// <summary>
        /// Detaches both manager handlers. With standard event accessors, removing a handler that
        /// is not attached does nothing, so this can run any number of times.
        /// </summary>
        private void UnRegisterPairStatusChangedEvent()
        {
            ModuleContext.Instance.LocalPairManager.PairCompleted -=
                LocalPairManager_PairCompletedEvent;
            ModuleContext.Instance.PholioManager.PairStatusChanged -= 
                PholioManager_PairStatusChanged;
        }

        /// <summary>
        /// Removes before adding so repeated registration leaves one subscription on each manager.
        /// </summary>
        private void RegisterPairStatusChangedEvent()
        {
            UnRegisterPairStatusChangedEvent();
            ModuleContext.Instance.LocalPairManager.PairCompleted +=
                        LocalPairManager_PairCompletedEvent;
            ModuleContext.Instance.PholioManager.PairStatusChanged += PholioManager_PairStatusChanged;
        }

        /// <summary>
        /// Cloud half: PAIRED reports success in the cloud, with the same connect item name and
        /// history as the local handler. A change from PAIRING to UNPAIRED reports a PIN conflict,
        /// an invalid PIN, or a connection failure; except for the conflict, these are reported
        /// only while the connect status is Connected and are followed by ResetPair.
        /// </summary>
        void PholioManager_PairStatusChanged(object sender, CloudPairStatusChangedEventArgs e)
        {
            if (e.NewPairStatus == CLOUD_PAIR_STATUS.PAIRED)
            {
                SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = m_currentPairHendrix.Name;
                if (string.IsNullOrEmpty(m_currentPairHendrix.Name))
                {
                    SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName = m_currentPairHendrix.IpAddress;
                }
                //update history
                ModuleContext.Instance.HistoryPairManager.UpdatePairInfo(new PairHistoryInfo(m_currentPairHendrix.Name, m_currentPairHendrix.Name, m_currentPairHendrix.IpAddress, DateTime.Now));
                UnRegisterPairStatusChangedEvent();
                RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_NONE, true);
                
            }
            else if (e.OldPairStatus == CLOUD_PAIR_STATUS.PAIRING && e.NewPairStatus == CLOUD_PAIR_STATUS.UNPAIRED)
            {
                if (ModuleContext.Instance.PholioManager.LatestError == PholioError.LOCATION_INVALID_PIN
                    || ModuleContext.Instance.PholioManager.LatestError == PholioError.LOCATION_REQUIRE_PIN)
                {
                    //rooms configuration chanege,pincode is no longer required
                    if (m_currentPairHendrix.Data != null && !m_currentPairHendrix.Data.pinRequired)
                    {
                        m_errorMessage = StringUtils.GetString("PPA_PIN_CODE_CONFIG_CONFLICT");
                        RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_CONNECTION_FAILED, true);
                    }
                    else
                    {
                        if (SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connected)
                        {
                            RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_INVALID_PASSWORD, true);
                            ResetPair();
                        }
                    }
                }
                else
                {
                    if (SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connected)
                    {
                        RaisePairCompleteEvent(m_currentPairHendrix, PPCIPError.PPCIP_ERROR_CONNECTION_FAILED, true);
                        ResetPair();
                    }
                }
            }

        }

        /// <summary>
        /// The handler is copied before the check, so an unsubscribe on another thread cannot leave
        /// it null between the check and the call.
        /// </summary>
        private void RaisePairCompleteEvent(BaseDeviceInfo targetDevice, PPCIPError error, bool isInCloud)
        {
            EventHandler<PairCompleteEventArgs> handler = PairCompelteEvent;
            if (handler != null)
            {
                handler(this, new PairCompleteEventArgs(targetDevice, error, isInCloud));
            }
        }
        #endregion
        /// <summary>
        /// Get device pair error message based on PPCIPError code
        /// </summary>
        /// <param name="reason"> PPCIP Error code </param>
        /// <returns>Message string for display </returns>
        private string GetErrorMessage(PPCIPError reason)
        {
            string errorMsg = "";
            // Connection-failed text depends on the last communication mode: USB gets its own
            // message.
            if (reason == PPCIPError.PPCIP_ERROR_CONNECTION_FAILED)
            {
                if (SmartPairingManager.SharedInstance().LastCommunicationMode == PPCIP_COMMUNICATION_MODE.PPCIP_COMMUNICATION_USB)
                {
                    // if pair failed caused by USB communication issue.
                    errorMsg = StringUtils.GetString("PPA_PPCIP_ERROR_USB_CONNECTION_FAILED");
                }
                else
                {
                    errorMsg = StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED");
                }
            }
            else if (reason == PPCIPError.PPCIP_ERROR_FAREND_BUSY)
            {
                errorMsg = StringUtils.GetString("PPA_PPCIP_FAREND_BUSY");
            }
            else if (reason == PPCIPError.PPCIP_ERROR_INCORRECT_VERSION)
            {
                errorMsg = StringUtils.GetString("PPA_PPCIP_INCORRECT_VERSION");
            }
            else if (reason == PPCIPError.PPCIP_ERROR_INVALID_PASSWORD)
            {
                errorMsg = StringUtils.GetString("PPA_PPCIP_INVALID_PASSWORD");
            }
            else if (reason == PPCIPError.PPCIP_ERROR_UNKNOWN)
            {
                errorMsg = StringUtils.GetString("PPA_PPCIP_UNKNOWN");
            }
            else
            {
                // Any code not listed above, NONE included, maps to the same unknown text as
                // UNKNOWN.
                errorMsg = StringUtils.GetString("PPA_PPCIP_UNKNOWN");
            }

            return errorMsg;
        }

    }

}
