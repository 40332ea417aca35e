using System;
using RealPresenceContent.Model.SmartPairing;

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

    public class SmartPairingUIManager : ISmartPairingUIManager
    {
        private static SmartPairingUIManager _manager = new SmartPairingUIManager();

        public static ISmartPairingUIManager SharedInstance()
        {
            return _manager;
        }

        private SmartPairingUIManager()
        {
        }

        public event EventHandler RoomDeviceConnectTimeout;
        public event EventHandler RoomDeviceConnecting;
        public event EventHandler RoomDeviceConnected;
        public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
        public event EventHandler RoomDeviceDisconnected;

        public SmartPairingManager SmartPairingManager
        {
            get { return SmartPairingManager.SharedInstance(); }
        }
    }
}
