/*
 * Declares a lookup of legacy system info by IP address.
 */
namespace RealPresenceContent.Model.Legacy
{
    public interface ILegacyManager
    {
        LegacyRestData GetLegacySystemInfo(string ipAddress);
    }
}
