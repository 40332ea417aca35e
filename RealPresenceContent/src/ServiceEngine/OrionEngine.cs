using System;
using System.Configuration;
using System.Net;
using RealPresenceContent.Model.Orion.JsonData;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.ServiceEngine
{
    public interface IOrionEngine
    {
        bool CheckUpgrade(string product, string version, out string response);
    }

    /// <summary>
    /// Hands out the service engines.
    /// </summary>
    public class ServiceEngineFactory
    {
        private static ServiceEngineFactory _factory = new ServiceEngineFactory();

        private IOrionEngine m_orionEngine = new OrionEngine();

        public static ServiceEngineFactory Instance()
        {
            return _factory;
        }

        public IOrionEngine GetOrionEngine()
        {
            return m_orionEngine;
        }
    }

    /// <summary>
    /// The update check service, at the ORION_CHECK_UPDATE_URL address of App.config.
    /// </summary>
    public class OrionEngine : IOrionEngine
    {
        /// <summary>
        /// Posts CheckUpdateRequest and hands back the answer's body; false unless the service
        /// answered 200.
        /// </summary>
        public bool CheckUpgrade(string product, string version, out string response)
        {
            LogManager.DebugMethodEnter();
            response = string.Empty;
            bool ret = false;
            try
            {
                string url = ConfigurationManager.AppSettings["ORION_CHECK_UPDATE_URL"];
                string body = JsonHelper.ConvertToJson(new CheckUpdateRequest(product, version));
                ret = CloudServiceClient.Send("POST", url, body, out response) == HttpStatusCode.OK;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }

            LogManager.DebugMethodExit();
            return ret;
        }
    }
}
