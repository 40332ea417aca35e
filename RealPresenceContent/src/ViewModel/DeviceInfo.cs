using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.Hendrix;

namespace RealPresenceContent.ViewModel
{
    /// <summary>
    /// The room a pairing view works on: its name, address and kind.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string roomName, string ip, DEVICE_TYPE deviceType)
        {
            RoomName = roomName;
            IpAddress = ip;
            DeviceType = deviceType;
        }

        /// <summary>
        /// A room found over REST is a Hendrix; its service flag comes from the room's data.
        /// </summary>
        public DeviceInfo(HendrixInfo hendrixInfo)
            : this(hendrixInfo.Name, hendrixInfo.IpAddress, DEVICE_TYPE.HENDRIX)
        {
            IsServiceEnable = hendrixInfo.Data != null && hendrixInfo.Data.serviceEnabled;
        }

        public string RoomName { get; set; }
        public string IpAddress { get; set; }
        public DEVICE_TYPE DeviceType { get; set; }
        public bool IsServiceEnable { get; set; }
    }
}
