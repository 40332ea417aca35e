using System;

namespace RealPresenceContent.ServiceEngine
{
    /// <summary>
    /// Scans Bluetooth LE beacons and reports each one.
    /// </summary>
    public interface IBeaconEngine
    {
        event EventHandler<BeaconDetectedEventArgs> BeaconDetected;
        bool StartBeaconScan();
        bool StopBeaconScan();
    }
}
