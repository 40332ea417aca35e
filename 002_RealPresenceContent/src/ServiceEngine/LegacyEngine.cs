using System;
using System.IO;
using System.Net;
using RealPresenceContent.Utilities;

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
        /// A GET of the URL; on failure the room's HTTP status is handed back when it answered.
        /// </summary>
        public bool GetLegacyInfoEx(string ip, string restApiUrl, string requestData, out string responseMessage, out HttpStatusCode retCode)
        {
            responseMessage = string.Empty;
            retCode = HttpStatusCode.OK;
            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Timeout = 2000;

                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    responseMessage = reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
                WebException webException = exception as WebException;
                if (webException != null && webException.Response != null)
                {
                    retCode = ((HttpWebResponse)webException.Response).StatusCode;
                }
                return false;
            }
        }
    }
}
