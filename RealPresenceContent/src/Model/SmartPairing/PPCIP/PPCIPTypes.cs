using System;

namespace RealPresenceContent.Model.SmartPairing.PPCIP
{
    /// <summary>
    /// Why the room refused or dropped a connection attempt.
    /// </summary>
    public enum PPCIPError
    {
        ppcipErrorConnectFailed,
        ppcipErrorFarEndBusy,
        ppcipErrorIncorrectVersion,
        ppcipErrorInvalidPassword,
        ppcipErrorUnknown,
    }

    /// <summary>
    /// The connection states the room-connection library reports.
    /// </summary>
    public enum STATUS
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
        DISCONNECTING,
    }

    public class RoomDeviceConnectionStatusChangedEventArgs : EventArgs
    {
        public RoomDeviceConnectionStatusChangedEventArgs(STATUS status)
        {
            Status = status;
        }

        public STATUS Status { get; private set; }
    }
}
