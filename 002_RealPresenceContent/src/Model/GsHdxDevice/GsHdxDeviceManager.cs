using System;

namespace RealPresenceContent.Model.GsHdxDevice
{
    /// <summary>
    /// Asks HDX rooms about themselves over their line control port.
    /// </summary>
    public class GsHdxDeviceManager : IGsHdxDeviceManager
    {
        public string GetSystemName(string deviceIp)
        {
            throw new NotImplementedException();
        }

        public bool isHDX(string deviceIp)
        {
            throw new NotImplementedException();
        }
    }
}
