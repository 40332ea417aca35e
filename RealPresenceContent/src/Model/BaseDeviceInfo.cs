namespace RealPresenceContent.Model
{
    /// <summary>
    /// A room to pair with, known by its address and name.
    /// </summary>
    public class BaseDeviceInfo
    {
        public string IpAddress { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A room paired over the legacy protocol, with the password the user typed.
    /// </summary>
    public class LegacyDeviceInfo : BaseDeviceInfo
    {
        public LegacyDeviceInfo(string ip)
        {
            IpAddress = ip;
        }

        public string Password { get; set; }
    }

    /// <summary>
    /// A room attached by USB, known by its device path.
    /// </summary>
    public class USBDeviceInfo : BaseDeviceInfo
    {
        public string DevicePath { get; set; }
    }
}
