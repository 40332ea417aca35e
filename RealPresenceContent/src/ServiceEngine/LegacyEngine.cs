using System.Net;

namespace RealPresenceContent.ServiceEngine
{
    public interface ILegacyEngine
    {
        bool GetLegacyInfoEx(string ip, string restApiUrl, string requestData, out string responseMessage, out HttpStatusCode retCode);
    }

    /// <summary>
    /// REST queries to legacy rooms.
    /// </summary>
    public class LegacyEngine : ILegacyEngine
    {
        private static LegacyEngine _engine = new LegacyEngine();

        public static LegacyEngine Instance()
        {
            return _engine;
        }

        private LegacyEngine()
        {
        }

        /// <summary>
        /// The same GET as a room query, handing back the room's HTTP status on failure.
        /// </summary>
        public bool GetLegacyInfoEx(string ip, string restApiUrl, string requestData, out string responseMessage, out HttpStatusCode retCode)
        {
            return HendrixEngine.Instance().GetHendrixInfoEx(ip, restApiUrl, requestData, out responseMessage, out retCode);
        }
    }
}
