using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using Newtonsoft.Json.Linq;
using RealPresenceContent.Model.Pholio.JsonData;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;
using WebSocketSharp;

namespace RealPresenceContent.Model.Pholio
{
    public enum PholioError
    {
        CLOUD_OK,
        LOCATION_INVALID_PIN,
        LOCATION_REQUIRE_PIN,
    }

    public class CloudPairStatusChangedEventArgs : EventArgs
    {
        public CloudPairStatusChangedEventArgs(CLOUD_PAIR_STATUS oldPairStatus, CLOUD_PAIR_STATUS newPairStatus)
        {
            OldPairStatus = oldPairStatus;
            NewPairStatus = newPairStatus;
        }

        public CLOUD_PAIR_STATUS OldPairStatus { get; private set; }
        public CLOUD_PAIR_STATUS NewPairStatus { get; private set; }
    }

    /// <summary>
    /// The cloud side of pairing: locations, devices and the pairing session. A pairing request
    /// gives a session name; the session's websocket then tells when the location's master device
    /// is in the session (PAIRED) and when it leaves (UNPAIRED).
    /// </summary>
    public class PholioManager
    {
        public static PholioManager Instance { get; } = new PholioManager();

        private readonly object m_lock = new object();
        private readonly string m_serviceUrl;
        private readonly string m_webSocketUrl;
        private CLOUD_PAIR_STATUS m_pairStatus = CLOUD_PAIR_STATUS.UNPAIRED;
        private PholioError m_latestError = PholioError.CLOUD_OK;
        private string m_masterDeviceId = string.Empty;
        private string m_hendrixEndpointId = string.Empty;
        private WebSocket m_webSocket = null;

        /// <summary>
        /// Content session ids the cloud gave, by cloud file id.
        /// </summary>
        private readonly Dictionary<string, string> m_contentSessionIds = new Dictionary<string, string>();

        /// <summary>
        /// The service addresses come from App.config: PHOLIO_SERVICE_URL (the REST base, ending
        /// in a slash) and PHOLIO_WEBSOCKET_URL.
        /// </summary>
        private PholioManager()
        {
            m_serviceUrl = ConfigurationManager.AppSettings["PHOLIO_SERVICE_URL"];
            m_webSocketUrl = ConfigurationManager.AppSettings["PHOLIO_WEBSOCKET_URL"];
        }

        /// <summary>
        /// Raised on every change of CurrentPairStatus, on the thread that made it.
        /// </summary>
        public event EventHandler<CloudPairStatusChangedEventArgs> PairStatusChanged;

        public CLOUD_PAIR_STATUS CurrentPairStatus
        {
            get { return m_pairStatus; }
        }

        /// <summary>
        /// The error of the last StartPair; CLOUD_OK unless the PIN was refused or missing.
        /// </summary>
        public PholioError LatestError
        {
            get { return m_latestError; }
        }

        /// <summary>
        /// The locations with this locator; empty when none or when the service cannot be reached.
        /// </summary>
        public List<Location> SearchByLocatorId(int locatorId)
        {
            LogManager.DebugMethodEnter();
            List<Location> locations = new List<Location>();
            try
            {
                string responseMessage;
                string url = String.Format("{0}locations?locatorId={1}", m_serviceUrl, locatorId);
                if (CloudServiceClient.Send("GET", url, null, out responseMessage) == HttpStatusCode.OK)
                {
                    LocationsObject locationsObject = JsonHelper.ParseDetailResponse(responseMessage, typeof(LocationsObject)) as LocationsObject;
                    if (locationsObject.locations != null)
                    {
                        locations = locationsObject.locations;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            LogManager.DebugMethodExit();
            return locations;
        }

        /// <summary>
        /// The master device of the location paired last.
        /// </summary>
        public string GetTargetMasterId()
        {
            return m_masterDeviceId;
        }

        /// <summary>
        /// The device's IPv4 address; empty when the device is unknown or the service cannot be
        /// reached.
        /// </summary>
        public string GetIpv4Address(string deviceId)
        {
            LogManager.DebugMethodEnter();
            string ipv4 = string.Empty;
            try
            {
                string responseMessage;
                string url = String.Format("{0}devices/{1}", m_serviceUrl, Uri.EscapeDataString(deviceId));
                if (CloudServiceClient.Send("GET", url, null, out responseMessage) == HttpStatusCode.OK)
                {
                    DeviceObject device = JsonHelper.ParseDetailResponse(responseMessage, typeof(DeviceObject)) as DeviceObject;
                    ipv4 = device.GetIpv4Address();
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            LogManager.DebugMethodExit();
            return ipv4;
        }

        /// <summary>
        /// The content session id the cloud gave for the file; empty when it gave none.
        /// </summary>
        public string GetContentSessionID(string fileId)
        {
            string sessionId;
            lock (m_lock)
            {
                if (fileId == null || !m_contentSessionIds.TryGetValue(fileId, out sessionId))
                {
                    sessionId = string.Empty;
                }
            }

            return sessionId;
        }

        /// <summary>
        /// Closes the session's websocket; the status becomes UNPAIRED.
        /// </summary>
        public void CalcelPairing()
        {
            LogManager.DebugMethodEnter();
            CloseWebSocket();
            ChangePairStatus(CLOUD_PAIR_STATUS.UNPAIRED);
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Sends the pairing request, then joins the session it names over the websocket. Returns
        /// once the session is joined or the request failed; PAIRED comes later through
        /// PairStatusChanged. A refused or missing PIN is returned, kept in LatestError, and the
        /// status goes back to UNPAIRED.
        /// </summary>
        public PholioError StartPair(string locationId, string pin, string masterDeviceId)
        {
            LogManager.DebugMethodEnter();
            CloseWebSocket();
            m_masterDeviceId = masterDeviceId;
            m_hendrixEndpointId = string.Empty;
            m_latestError = PholioError.CLOUD_OK;
            ChangePairStatus(CLOUD_PAIR_STATUS.PAIRING);
            try
            {
                LocationPairRequest request = new LocationPairRequest();
                request.pin = pin;
                string responseMessage;
                string url = String.Format("{0}locations/{1}/pair", m_serviceUrl, Uri.EscapeDataString(locationId));
                HttpStatusCode status = CloudServiceClient.Send("POST", url, JsonHelper.ConvertToJson(request), out responseMessage);
                LocationPairResponse response = null;
                if (!string.IsNullOrEmpty(responseMessage))
                {
                    response = JsonHelper.ParseDetailResponse(responseMessage, typeof(LocationPairResponse)) as LocationPairResponse;
                }

                if (status == HttpStatusCode.OK && response != null && !string.IsNullOrEmpty(response.sessionName))
                {
                    JoinSession(response.sessionName);
                }
                else
                {
                    LogManager.Error("Cloud pairing refused: {0} {1}", status, responseMessage);
                    if (response != null && response.error == PholioError.LOCATION_INVALID_PIN.ToString())
                    {
                        m_latestError = PholioError.LOCATION_INVALID_PIN;
                    }
                    else if (response != null && response.error == PholioError.LOCATION_REQUIRE_PIN.ToString())
                    {
                        m_latestError = PholioError.LOCATION_REQUIRE_PIN;
                    }

                    ChangePairStatus(CLOUD_PAIR_STATUS.UNPAIRED);
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
                CloseWebSocket();
                ChangePairStatus(CLOUD_PAIR_STATUS.UNPAIRED);
            }

            LogManager.DebugMethodExit();
            return m_latestError;
        }

        #region websocket operation

        /// <summary>
        /// Opens the websocket and sends JoinSessionRequest, unless the pairing was cancelled
        /// during the request.
        /// </summary>
        private void JoinSession(string sessionName)
        {
            WebSocket webSocket = new WebSocket(m_webSocketUrl);
            webSocket.OnMessage += webSocket_OnMessage;
            webSocket.OnClose += webSocket_OnClose;
            lock (m_lock)
            {
                if (m_pairStatus != CLOUD_PAIR_STATUS.PAIRING)
                {
                    return;
                }
                m_webSocket = webSocket;
            }

            webSocket.Connect();
            if (webSocket.ReadyState == WebSocketState.Open)
            {
                webSocket.Send(JsonHelper.ConvertToJson(new JoinSessionRequest(sessionName)));
            }
            else
            {
                EndSession(webSocket);
            }
        }

        /// <summary>
        /// EndpointState or EndpointJoined naming the master device makes it PAIRED; EndpointLeft
        /// of that endpoint ends the session.
        /// </summary>
        private void webSocket_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                LogManager.Debug("Pholio websocket message: {0}", e.Data);
                if (sender != m_webSocket)
                {
                    return;
                }

                string name = (string)JObject.Parse(e.Data)["name"];
                string endpointId;
                if (name == "EndpointState")
                {
                    EndpointState state = JsonHelper.ParseDetailResponse(e.Data, typeof(EndpointState)) as EndpointState;
                    if (state.IsHendrixJoinedSession(m_masterDeviceId, out endpointId))
                    {
                        m_hendrixEndpointId = endpointId;
                        ChangePairStatus(CLOUD_PAIR_STATUS.PAIRED);
                    }
                }
                else if (name == "EndpointJoined")
                {
                    EndpointJoined joined = JsonHelper.ParseDetailResponse(e.Data, typeof(EndpointJoined)) as EndpointJoined;
                    if (joined.IsHendrixJoinedSession(m_masterDeviceId))
                    {
                        m_hendrixEndpointId = joined.data.id;
                        ChangePairStatus(CLOUD_PAIR_STATUS.PAIRED);
                    }
                }
                else if (name == "EndpointLeft")
                {
                    EndpointLeft left = JsonHelper.ParseDetailResponse(e.Data, typeof(EndpointLeft)) as EndpointLeft;
                    if (left.data != null && !string.IsNullOrEmpty(m_hendrixEndpointId) && m_hendrixEndpointId == left.data.id)
                    {
                        EndSession((WebSocket)sender);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        private void webSocket_OnClose(object sender, CloseEventArgs e)
        {
            LogManager.Debug("Pholio websocket closed: {0} {1}", e.Code, e.Reason);
            EndSession((WebSocket)sender);
        }

        /// <summary>
        /// The session of this websocket ended: UNPAIRED. Does nothing for a websocket that is
        /// no longer the current one.
        /// </summary>
        private void EndSession(WebSocket webSocket)
        {
            lock (m_lock)
            {
                if (webSocket != m_webSocket)
                {
                    return;
                }
                m_webSocket = null;
            }

            webSocket.CloseAsync();
            ChangePairStatus(CLOUD_PAIR_STATUS.UNPAIRED);
        }

        /// <summary>
        /// Closes the current websocket, whose close then changes nothing.
        /// </summary>
        private void CloseWebSocket()
        {
            WebSocket webSocket;
            lock (m_lock)
            {
                webSocket = m_webSocket;
                m_webSocket = null;
            }

            if (webSocket != null)
            {
                webSocket.Close();
            }
        }

        #endregion

        /// <summary>
        /// Sets the status and, when it changed, raises PairStatusChanged; PAIRED also starts the
        /// cloud pairing time of the usage data.
        /// </summary>
        private void ChangePairStatus(CLOUD_PAIR_STATUS newStatus)
        {
            CLOUD_PAIR_STATUS oldStatus;
            lock (m_lock)
            {
                oldStatus = m_pairStatus;
                m_pairStatus = newStatus;
            }

            if (oldStatus == newStatus)
            {
                return;
            }

            LogManager.Info("Cloud pair status {0} -> {1}", oldStatus, newStatus);
            if (newStatus == CLOUD_PAIR_STATUS.PAIRED)
            {
                ModuleContext.Instance.DataCollectionInfoManager.cloudPairStartTime = DateTime.Now;
            }

            EventHandler<CloudPairStatusChangedEventArgs> handler = PairStatusChanged;
            if (handler != null)
            {
                handler(this, new CloudPairStatusChangedEventArgs(oldStatus, newStatus));
            }
        }
    }
}
