using System;
using System.Runtime.Serialization;
using RealPresenceContent.Model.Pholio.JsonData;

namespace RealPresenceContent.Model.Hendrix
{
    /// <summary>
    /// A room found by beacon, by address or through the cloud, with what it said about itself.
    /// </summary>
    public class HendrixInfo : BaseDeviceInfo
    {
        public HendrixInfo(string ip, HendrixRestData data)
        {
            IpAddress = ip;
            Data = data;
            Name = data == null ? null : data.roomName;
        }

        /// <summary>
        /// A room known only from the cloud: no REST data yet, named after its location.
        /// </summary>
        public HendrixInfo(string ip, Location location)
        {
            IpAddress = ip;
            CloudLocation = location;
            Name = location == null ? null : location.locationName;
        }

        public HendrixRestData Data { get; set; }
        public DeviceType Type { get; set; }
        public bool IsPanoDevice { get; set; }
        public short Rssi { get; set; }
        public DateTime LastDetectedTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public Location CloudLocation { get; set; }
        public string PinCode { get; set; }

        public bool pinRequired
        {
            get { return Data != null && Data.pinRequired; }
        }
    }

    /// <summary>
    /// The reply of GET rest/system/room.
    /// </summary>
    [DataContract]
    public class HendrixRestData
    {
        [DataMember(IsRequired = false)]
        public string model { get; set; }

        [DataMember(IsRequired = false)]
        public string roomName { get; set; }

        [DataMember(IsRequired = false)]
        public bool inSession { get; set; }

        [DataMember(IsRequired = false)]
        public bool pinRequired { get; set; }

        [DataMember(IsRequired = false)]
        public bool serviceEnabled { get; set; }

        [DataMember(IsRequired = false)]
        public string locationId { get; set; }

        [DataMember(IsRequired = false)]
        public int locatorId { get; set; }
    }

    /// <summary>
    /// An address seen in a beacon, and when it was last handled.
    /// </summary>
    public class BLEDetectedInfo
    {
        public BLEDetectedInfo(string ip, DetectedType detectedType, DateTime lastDetectedTime)
        {
            DetectedIpAddress = ip;
            DetectedType = detectedType;
            LastDetectedTime = lastDetectedTime;
        }

        public string DetectedIpAddress { get; private set; }
        public DetectedType DetectedType { get; private set; }
        public DateTime LastDetectedTime { get; set; }
    }
}
