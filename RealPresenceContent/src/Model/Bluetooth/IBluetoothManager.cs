/*
 * Declares checks for whether Bluetooth is running and whether a BLE driver exists, plus a
 * turned-off event.
 */
using System;

using RealPresenceContent.Model.Hendrix;

namespace RealPresenceContent.Model.Bluetooth
{
    public interface IBluetoothManager
    {
        event EventHandler<EventArgs> BluetoothTurnedOff;

        bool IsBluetoothRunning();

        bool IsBleDriverExist();
    }
}
