/*
 * Holds the value types that pass between the room connection, sharing and pairing code: status
 * and mode enums, the room being connected to, and the payloads of their events. Two different
 * PPCIPError enums are in reach here, and which one an event carries depends on how its type name
 * is written.
 */
using System;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.ServiceEngine;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// Members run in the same order, and so have the same values 0 to 3, as the room-connection
    /// library's STATUS.
    /// </summary>
    public enum RoomDeviceConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }

    public enum PlayContentStatus
    {
        /// <summary>
        /// On Stopped, SharingManager drops the local item from its list and forgets its panel id.
        /// </summary>
        Stopped,
        Playing,
        ContentCovered,
    }

    public enum ContentType
    {
        CONTENT_TYPE_MONITOR,
        CONTENT_TYPE_APPLICATION,
    }

    /// <summary>
    /// SmartPairingManager.Connect picks USB for a USB device and IP for every other device type.
    /// </summary>
    public enum PPCIP_COMMUNICATION_MODE
    {
        PPCIP_COMMUNICATION_IP,
        PPCIP_COMMUNICATION_USB,
    }

    /// <summary>
    /// The room being connected to or connected: its address, kind, name, version and password.
    /// </summary>
    public class ConnectItem
    {
        public string IP { get; set; }
        public string DeviceName { get; set; }
        public string DeviceVersion { get; set; }
        public DEVICE_TYPE DeviceType { get; set; }
        public string PPCIPPassword { get; set; }
    }

    public class PlayContentStatusChangedEventArgs : EventArgs
    {
        public PlayContentStatusChangedEventArgs(PlayContentStatus status)
        {
            PlayContentStatus = status;
        }

        public PlayContentStatus PlayContentStatus { get; private set; }
    }

    public class RoomDeviceConnectErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Written as PPCIP.PPCIPError, this is the room-connection enum, which has no success
        /// member.
        /// </summary>
        public RoomDeviceConnectErrorEventArgs(PPCIP.PPCIPError error)
        {
            Error = error;
        }

        public PPCIP.PPCIPError Error { get; private set; }
    }

    /// <summary>
    /// The room asks for a password or PIN before it accepts the connection.
    /// </summary>
    public class RoomDeviceConnectionAuthenticationEventArgs : EventArgs
    {
    }

    public class PairCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Unqualified, PPCIPError resolves through the using directive to ServiceEngine's enum,
        /// which starts at PPCIP_ERROR_NONE = 0.
        /// </summary>
        public PairCompleteEventArgs(BaseDeviceInfo device, PPCIPError error, bool isInCloud)
        {
            Device = device;
            Error = error;
            IsInCloud = isInCloud;
        }

        public BaseDeviceInfo Device { get; private set; }
        public PPCIPError Error { get; private set; }
        public bool IsInCloud { get; private set; }
    }

    /// <summary>
    /// A cloud file being shared to the room.
    /// </summary>
    public class CloudFileItem
    {
        public class CloudFile
        {
            public string id { get; set; }
        }

        public CloudFile FileObject { get; set; }
    }
}
