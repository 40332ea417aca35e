/*
 * Declares device kinds, plus lookups by device IP for a system name and an HDX check.
 */
namespace RealPresenceContent.Model.GsHdxDevice
{
    public enum DEVICE_TYPE
    {
        UNKONWN = 0,
        LEGACY,
        HENDRIX,
        HDX,
        USB,
        TRIO,
    };

    public interface IGsHdxDeviceManager
    {
        string GetSystemName(string deviceIp);
        bool isHDX(string deviceIp);
    }
}
