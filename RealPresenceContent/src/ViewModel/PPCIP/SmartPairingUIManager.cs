/*
 * Forwards connection status and authentication changes from SmartPairingManager's PPCIP object to
 * view subscribers, queuing each raise on the dispatcher captured when the single instance was
 * built. A one-shot timer is armed when the status becomes CONNECTING and disarmed on CONNECTED or
 * DISCONNECTED. If it fires while the manager still reports Connecting, the connect is cancelled
 * and RoomDeviceConnectTimeout is raised.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.ViewModel.PPCIP
{
    /// <summary>
    /// The connection's changes, raised for the views on the UI thread.
    /// </summary>
    public interface ISmartPairingUIManager
    {
        SmartPairingManager SmartPairingManager { get; }
        event EventHandler RoomDeviceConnectTimeout;
        event EventHandler RoomDeviceConnecting;
        event EventHandler RoomDeviceConnected;
        event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
        event EventHandler RoomDeviceDisconnected;
    }

    /// <summary>
    /// Re-raises PPCIPManager's connection changes, which come on the library's thread, on the
    /// dispatcher of the thread that created it (the UI thread), and times a connect out.
    /// </summary>
    public class SmartPairingUIManager : ISmartPairingUIManager
    {
        /// <summary>
        /// How long a connect may stay Connecting before it is cancelled.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 15000;

        /// <summary>
        /// Built by the field initializer, whose constructor subscribes to PPCIP. Those
        /// subscriptions exist from the class's first use and are never removed.
        /// </summary>
        private static SmartPairingUIManager _manager = new SmartPairingUIManager();

        public static ISmartPairingUIManager SharedInstance()
        {
            return _manager;
        }

        private readonly Dispatcher m_dispatcher;
        private readonly Timer m_connectTimer;

        private SmartPairingUIManager()
        {
            // CurrentDispatcher belongs to the thread that runs the constructor and is created if
            // that thread has none. If the class were first used off the UI thread, every raise
            // would go to that other thread.
            m_dispatcher = Dispatcher.CurrentDispatcher;
            // This constructor leaves the timer disarmed; only Change in the status handler arms
            // it.
            m_connectTimer = new Timer(ConnectTimer_Elapsed);
            SmartPairingManager.PPCIP.RoomDeviceConnectionStatusChanged += PPCIP_RoomDeviceConnectionStatusChanged;
            SmartPairingManager.PPCIP.RoomDeviceConnectionAuthenticationChanged += PPCIP_RoomDeviceConnectionAuthenticationChanged;
        }

        public event EventHandler RoomDeviceConnectTimeout;
        public event EventHandler RoomDeviceConnecting;
        public event EventHandler RoomDeviceConnected;
        public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
        public event EventHandler RoomDeviceDisconnected;

        public SmartPairingManager SmartPairingManager
        {
            // Each read returns the shared manager, so this class keeps no connection state of its
            // own.
            get { return SmartPairingManager.SharedInstance(); }
        }

        private void PPCIP_RoomDeviceConnectionStatusChanged(object sender, RoomDeviceConnectionStatusChangedEventArgs e)
        {
            LogManager.Debug("SmartPairingUIManager - connection status: {0}", e.Status);
            switch (e.Status)
            {
                case STATUS.CONNECTING:
                    // A due time of 15000 ms with an infinite period fires once. A second
                    // CONNECTING restarts the full countdown.
                    m_connectTimer.Change(CONNECT_TIMEOUT_MS, Timeout.Infinite);
                    RaiseOnDispatcher(() => RoomDeviceConnecting?.Invoke(this, EventArgs.Empty));
                    break;
                case STATUS.CONNECTED:
                    // Disarming here keeps a later tick from cancelling a connect that has already
                    // finished.
                    m_connectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    RaiseOnDispatcher(() => RoomDeviceConnected?.Invoke(this, EventArgs.Empty));
                    break;
                case STATUS.DISCONNECTED:
                    m_connectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    RaiseOnDispatcher(() => RoomDeviceDisconnected?.Invoke(this, EventArgs.Empty));
                    break;
                // Other statuses are only logged: nothing is raised and the timer is untouched.
                default:
                    break;
            }
        }

        private void PPCIP_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
        {
            // The PPCIP event args object is passed on unchanged.
            RaiseOnDispatcher(() => RoomDeviceConnectionAuthenticationChanged?.Invoke(this, e));
        }

        /// <summary>
        /// A connect still Connecting is cancelled (LastConnectionStatus is then Connecting) and
        /// RoomDeviceConnectTimeout raised.
        /// </summary>
        private void ConnectTimer_Elapsed(object state)
        {
            // Runs on a thread-pool thread. Checking the status again means a tick that arrives
            // after the connect ended cancels nothing.
            if (SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connecting)
            {
                return;
            }
            LogManager.Error("SmartPairingUIManager - connect timed out, cancelling");
            SmartPairingManager.CancelConnect();
            RaiseOnDispatcher(() => RoomDeviceConnectTimeout?.Invoke(this, EventArgs.Empty));
        }

        private void RaiseOnDispatcher(Action raise)
        {
            // BeginInvoke queues the call and returns at once, so the PPCIP thread never waits for
            // view handlers. Raises at the same priority run in the order they were queued.
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, raise);
        }
    }
}
