using System.IO;
using System.Net;
using System.Text;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.ServiceEngine
{
    /// <summary>
    /// JSON requests to the cloud services, whose addresses come from App.config.
    /// </summary>
    public static class CloudServiceClient
    {
        /// <summary>
        /// Sends the request and reads the answer's body, also when the status is an error.
        /// Returns 0 when no answer came; other faults, such as a malformed URL, are thrown.
        /// </summary>
        public static HttpStatusCode Send(string method, string url, string body, out string response)
        {
            LogManager.Debug("CloudServiceClient {0} {1}", method, url);
            response = string.Empty;
            HttpWebResponse webResponse;
            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(url);
                httpWebRequest.Method = method;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Timeout = 5000;
                if (body != null)
                {
                    using (StreamWriter writer = new StreamWriter(httpWebRequest.GetRequestStream(), new UTF8Encoding(false)))
                    {
                        writer.Write(body);
                    }
                }

                webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException exception)
            {
                LogManager.Exception(exception);
                webResponse = exception.Response as HttpWebResponse;
                if (webResponse == null)
                {
                    return 0;
                }
            }

            using (webResponse)
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
            {
                response = reader.ReadToEnd();
                return webResponse.StatusCode;
            }
        }
    }
}
