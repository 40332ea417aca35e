/*
 * Fetches a device's system information over HTTPS and deserializes the JSON into LegacyRestData.
 * The request itself goes to the singleton legacy engine obtained in the constructor.
 */
using System;
using RealPresenceContent.Utilities;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Model.Orion;
using System.Net;
using System.Net.NetworkInformation;
namespace RealPresenceContent.Model.Legacy
{
    public class LegacyManager : ILegacyManager
    {
        #region Constants.
        private const string LEGACY_SYSTEM_INFO_URL_FORMAT = @"https://{0}/rest/system";
        #endregion

        private ILegacyEngine m_legacyEngine;
        public LegacyManager()
        {
            m_legacyEngine = LegacyEngine.Instance();
        }

        /// <summary>
        /// Returns null when the engine reports failure or when building, fetching or parsing
        /// throws; exceptions are logged, not rethrown. The HTTP status code is received but not
        /// examined, so success depends only on the engine's boolean result.
        /// </summary>
        public LegacyRestData GetLegacySystemInfo(string ipAddress)
        {
            string resultJsonContent = string.Empty;
            LegacyRestData legacyData = null;
            try
            {

                #region Parse legacy rest body.
                // An IPv6 address would need brackets to form a valid host.
                string systemInfoUrl = string.Format(LEGACY_SYSTEM_INFO_URL_FORMAT, ipAddress);
                HttpStatusCode responseHttpStatusCode;
                if (m_legacyEngine.GetLegacyInfoEx(ipAddress, systemInfoUrl, string.Empty, out resultJsonContent, out responseHttpStatusCode))
                {
                    // Parsing runs only after the engine returns true; a false result leaves
                    // legacyData null.
                    legacyData = (LegacyRestData)JsonHelper.ParseDetailResponse(resultJsonContent, typeof(LegacyRestData));
                }
                #endregion

            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            return legacyData;
        }
    }
}
