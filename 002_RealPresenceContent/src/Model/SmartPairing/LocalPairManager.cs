using System;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.ServiceEngine;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// Pairs with a room on the local network, waiting for the outcome or in the background.
    /// </summary>
    public class LocalPairManager
    {
        public event EventHandler<PPCIPErrorEventArgs> PairCompleted;

        public PPCIPError Pair(string ip, string clientOrDevicePath, string password, DEVICE_TYPE deviceType)
        {
            throw new NotImplementedException();
        }

        public void StartPair(string ip, string clientOrDevicePath, string password, DEVICE_TYPE deviceType)
        {
            throw new NotImplementedException();
        }
    }
}
