using System;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.SmartPairing.PPCIP;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// The program's view of the connection to a room, over PPCIPManager.
    /// </summary>
    public class SmartPairingManager
    {
        private static SmartPairingManager _manager = new SmartPairingManager();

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
            get { throw new NotImplementedException(); }
        }

        public RoomDeviceConnectionStatus LastConnectionStatus
        {
            get { throw new NotImplementedException(); }
        }

        public PlayContentStatus PlayContentStatus
        {
            get { throw new NotImplementedException(); }
        }

        public PPCIP_COMMUNICATION_MODE LastCommunicationMode
        {
            get { throw new NotImplementedException(); }
        }

        public void Connect(string clientName, string password, string ip, DEVICE_TYPE deviceType)
        {
            throw new NotImplementedException();
        }

        public void Disconnect()
        {
            throw new NotImplementedException();
        }

        public void CancelConnect()
        {
            throw new NotImplementedException();
        }
    }
}
