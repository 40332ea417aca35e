using System;
using System.Collections.Generic;
using RealPresenceContent.Model.Pholio.JsonData;
using RealPresenceContent.ServiceEngine;

namespace RealPresenceContent.Model.Pholio
{
    public enum PholioError
    {
        CLOUD_OK,
        LOCATION_INVALID_PIN,
        LOCATION_REQUIRE_PIN,
    }

    public class CloudPairStatusChangedEventArgs : EventArgs
    {
        public CloudPairStatusChangedEventArgs(CLOUD_PAIR_STATUS oldPairStatus, CLOUD_PAIR_STATUS newPairStatus)
        {
            OldPairStatus = oldPairStatus;
            NewPairStatus = newPairStatus;
        }

        public CLOUD_PAIR_STATUS OldPairStatus { get; private set; }
        public CLOUD_PAIR_STATUS NewPairStatus { get; private set; }
    }

    /// <summary>
    /// The cloud side of pairing: locations, devices and the pairing session.
    /// </summary>
    public class PholioManager
    {
        public static PholioManager Instance { get; } = new PholioManager();

        private PholioManager()
        {
        }

        public event EventHandler<CloudPairStatusChangedEventArgs> PairStatusChanged;

        public CLOUD_PAIR_STATUS CurrentPairStatus
        {
            get { throw new NotImplementedException(); }
        }

        public PholioError LatestError
        {
            get { throw new NotImplementedException(); }
        }

        public List<Location> SearchByLocatorId(int locatorId)
        {
            throw new NotImplementedException();
        }

        public string GetTargetMasterId()
        {
            throw new NotImplementedException();
        }

        public string GetIpv4Address(string deviceId)
        {
            throw new NotImplementedException();
        }

        public string GetContentSessionID(string fileId)
        {
            throw new NotImplementedException();
        }

        public void CalcelPairing()
        {
            throw new NotImplementedException();
        }

        public PholioError StartPair(string locationId, string pin, string masterDeviceId)
        {
            throw new NotImplementedException();
        }
    }
}
