using System;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// The program's view of the connection to a room, over PPCIPManager.
    /// </summary>
    public class SmartPairingManager
    {
        private static SmartPairingManager _manager = new SmartPairingManager();

        private PPCIP_COMMUNICATION_MODE m_lastCommunicationMode = PPCIP_COMMUNICATION_MODE.PPCIP_COMMUNICATION_IP;

        public static SmartPairingManager SharedInstance()
        {
            return _manager;
        }

        private SmartPairingManager()
        {
        }

        public PPCIPManager PPCIP
        {
            get { return PPCIPManager.SharedInstance(); }
        }

        public ConnectItem CurrentConnectItem
        {
            get { return PPCIP.CurrentConnectItem; }
        }

        public RoomDeviceConnectionStatus ConnectionStatus
        {
            get { return PPCIP.CurrentConnectionStatus; }
        }

        /// <summary>
        /// The status before the latest change.
        /// </summary>
        public RoomDeviceConnectionStatus LastConnectionStatus
        {
            get { return PPCIP.LastConnectionStatus; }
        }

        public PlayContentStatus PlayContentStatus
        {
            get { return PPCIP.CurrentPlayContentStatus; }
        }

        /// <summary>
        /// How the latest connect reached the room: USB for a USB device, else IP.
        /// </summary>
        public PPCIP_COMMUNICATION_MODE LastCommunicationMode
        {
            get { return m_lastCommunicationMode; }
        }

        /// <summary>
        /// Starts connecting; the outcome comes through PPCIP's events.
        /// </summary>
        public void Connect(string clientName, string password, string ip, DEVICE_TYPE deviceType)
        {
            LogManager.Debug("SmartPairingManager::Connect - ip: {0}, type: {1}", ip, deviceType);
            m_lastCommunicationMode = (deviceType == DEVICE_TYPE.USB) ? PPCIP_COMMUNICATION_MODE.PPCIP_COMMUNICATION_USB : PPCIP_COMMUNICATION_MODE.PPCIP_COMMUNICATION_IP;
            PPCIP.Connect(clientName, password, ip, deviceType);
        }

        public void Disconnect()
        {
            LogManager.DebugMethodEnter();
            PPCIP.Disconnect();
        }

        public void CancelConnect()
        {
            LogManager.DebugMethodEnter();
            PPCIP.CancelConnect();
        }
    }
}
