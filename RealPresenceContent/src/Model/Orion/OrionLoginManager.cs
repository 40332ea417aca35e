/*
 * Sets the embedded browser emulation mode for a fixed executable name. It also checks for a newer
 * release through the IOrionEngine taken from ServiceEngineFactory in the constructor.
 */
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;
using RealPresenceContent.Model.Orion.JsonData;
namespace RealPresenceContent.Model.Orion
{
    class OrionLoginManager : IOrionLoginManager
    {
        private const string APPLICATION_NAME = @"LorleNix.exe";

        IOrionEngine m_orionEngine;
        public OrionLoginManager()
        {
            m_orionEngine = ServiceEngineFactory.Instance().GetOrionEngine();
        }

        public void SetBrowserEmulationVersion()
        {
            // Requests Version11Edge for that executable name; the boolean result from IEHelper is
            // not passed on.
            IEHelper.SetBrowserEmulationVersion(APPLICATION_NAME, BrowserEmulationVersion.Version11Edge);
        }

        public void PrepareTrustedSite()
        {
        }

        /// <summary>
        /// Both outputs start empty and are filled only when the engine call succeeds, which is
        /// also the only case returning true. The reply's version and URL.https become the outputs.
        /// </summary>
        public bool CheckUpdate(string currentVersion, out string newerVersion, out string newerPackageUrl)
        {
            bool bCheckRes = false;
            newerVersion = string.Empty;
            newerPackageUrl = string.Empty;
            string responseResult = string.Empty;
            if (m_orionEngine.CheckUpgrade("LorleNix for Win", currentVersion, out responseResult))
            {
                bCheckRes = true;
                CheckUpdateResponse response = JsonHelper.ParseDetailResponse(responseResult, typeof(CheckUpdateResponse)) as CheckUpdateResponse;
                newerVersion = response.version;
                newerPackageUrl = response.URL.https;

            }

            return bCheckRes;
        }
    }
}
