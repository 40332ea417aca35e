using System.Net;

namespace RealPresenceContent.Utilities
{
    public static class HttpWebRequestUtil
    {
        /// <summary>
        /// Rooms carry self-signed certificates, so each request made here accepts the server's
        /// certificate; TLS 1.2 is enabled for every request of the process.
        /// </summary>
        public static HttpWebRequest Create(string url)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            return request;
        }
    }
}
