using System;
using System.Threading;
using System.Threading.Tasks;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// Pairs with a room on the local network, waiting for the outcome or in the background.
    /// </summary>
    public class LocalPairManager
    {
        /// <summary>
        /// Longer than the library takes to give up on a room that does not answer.
        /// </summary>
        private const int PAIR_TIMEOUT_MS = 20000;

        public event EventHandler<PPCIPErrorEventArgs> PairCompleted;

        /// <summary>
        /// Connects and waits for the outcome: NONE once connected, INVALID_PASSWORD when the room
        /// asks for a password or PIN or refuses the one given, FAREND_BUSY, INCORRECT_VERSION,
        /// CONNECTION_FAILED when the room does not answer, else UNKNOWN.
        /// </summary>
        public PPCIPError Pair(string ip, string clientOrDevicePath, string password, DEVICE_TYPE deviceType)
        {
            LogManager.DebugMethodEnter();
            ModuleContext.Instance.DataCollectionInfoManager.localPairStartTime = DateTime.Now;

            SmartPairingManager smartPairingManager = SmartPairingManager.SharedInstance();
            PPCIP.PPCIPManager ppcip = smartPairingManager.PPCIP;
            PPCIPError result = PPCIPError.PPCIP_ERROR_UNKNOWN;
            // Not disposed: a late event may still set it after the wait has ended.
            ManualResetEventSlim outcome = new ManualResetEventSlim(false);

            EventHandler<PPCIP.RoomDeviceConnectionStatusChangedEventArgs> statusChanged = (s, e) =>
            {
                if (e.Status == PPCIP.STATUS.CONNECTED)
                {
                    result = PPCIPError.PPCIP_ERROR_NONE;
                    outcome.Set();
                }
            };
            EventHandler<RoomDeviceConnectionAuthenticationEventArgs> authenticationChanged = (s, e) =>
            {
                result = PPCIPError.PPCIP_ERROR_INVALID_PASSWORD;
                outcome.Set();
            };
            EventHandler<RoomDeviceConnectErrorEventArgs> connectErrored = (s, e) =>
            {
                result = MapError(e.Error);
                outcome.Set();
            };

            ppcip.RoomDeviceConnectionStatusChanged += statusChanged;
            ppcip.RoomDeviceConnectionAuthenticationChanged += authenticationChanged;
            ppcip.RoomDeviceConnectErrored += connectErrored;
            try
            {
                smartPairingManager.Connect(clientOrDevicePath, password, ip, deviceType);
                if (!outcome.Wait(PAIR_TIMEOUT_MS))
                {
                    LogManager.Error("LocalPairManager::Pair - no outcome from {0}", ip);
                    smartPairingManager.CancelConnect();
                    result = PPCIPError.PPCIP_ERROR_CONNECTION_FAILED;
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
            finally
            {
                ppcip.RoomDeviceConnectionStatusChanged -= statusChanged;
                ppcip.RoomDeviceConnectionAuthenticationChanged -= authenticationChanged;
                ppcip.RoomDeviceConnectErrored -= connectErrored;
            }

            LogManager.Debug("LocalPairManager::Pair - ip: {0}, result: {1}", ip, result);
            LogManager.DebugMethodExit();
            return result;
        }

        /// <summary>
        /// Pairs in the background and raises PairCompleted with the outcome.
        /// </summary>
        public void StartPair(string ip, string clientOrDevicePath, string password, DEVICE_TYPE deviceType)
        {
            LogManager.DebugMethodEnter();
            Task.Factory.StartNew(() =>
            {
                PPCIPError result = Pair(ip, clientOrDevicePath, password, deviceType);
                PairCompleted?.Invoke(this, new PPCIPErrorEventArgs(result));
            });
            LogManager.DebugMethodExit();
        }

        private static PPCIPError MapError(PPCIP.PPCIPError error)
        {
            switch (error)
            {
                case PPCIP.PPCIPError.ppcipErrorConnectFailed:
                    return PPCIPError.PPCIP_ERROR_CONNECTION_FAILED;
                case PPCIP.PPCIPError.ppcipErrorFarEndBusy:
                    return PPCIPError.PPCIP_ERROR_FAREND_BUSY;
                case PPCIP.PPCIPError.ppcipErrorIncorrectVersion:
                    return PPCIPError.PPCIP_ERROR_INCORRECT_VERSION;
                case PPCIP.PPCIPError.ppcipErrorInvalidPassword:
                    return PPCIPError.PPCIP_ERROR_INVALID_PASSWORD;
                default:
                    return PPCIPError.PPCIP_ERROR_UNKNOWN;
            }
        }
    }
}
