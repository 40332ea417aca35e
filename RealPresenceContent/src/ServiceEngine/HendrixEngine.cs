/*
 * Talks to a device over three channels: HTTP requests against REST URLs that callers build, one
 * secure WebSocket that reports layout changes, and a native library that looks up a device's
 * system name. Each REST method builds its request through HttpWebRequestUtil and logs the
 * exceptions it catches, turning them into an empty response, a false result or a status code. The
 * WebSocket is created by OpenWebSocket and logs in with the PIN of the current connection once it
 * opens. A 50-second ping timer keeps it alive. It is torn down by CloseWebSocket or by its close
 * and error handlers, each of which clears the socket field so a later OpenWebSocket can build a
 * new one. Name lookups come back through a native callback that posts the result to the UI
 * thread.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows;
using System.Timers;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using RealPresenceContent.Utilities;
using RealPresenceContent.Model.SmartPairing;

namespace RealPresenceContent.ServiceEngine
{

    public class LayoutInfoEventArgs : EventArgs
    {
        public LayoutInfoEventArgs(string info)
        {
            LayoutInfo = info;
        }

        public string LayoutInfo { get; private set; }
    }

    public class OpenWebSocketEventArgs : EventArgs
    {
        public OpenWebSocketEventArgs(string info)
        {
            ErrorInfo = info;
        }

        public string ErrorInfo { get; private set; }
    }

    public class PPCIPSysNameEventArgs : EventArgs
    {
        private string sysName;
        private string ipAddress;
        public PPCIPSysNameEventArgs(string _sysName, string _ipAddress)
        {
            SysName = _sysName;
            IpAddress = _ipAddress;
        }

        public string SysName
        {
            get { return sysName; }
            set
            {
                if (sysName != value)
                {
                    sysName = value;
                }
            }
        }

        public string IpAddress
        {
            get { return ipAddress; }
            set
            {
                if (ipAddress != value)
                {
                    ipAddress = value;
                }
            }
        }

    }

    public class HendrixEngine : IHendrixEngine
    {
        public event EventHandler<string> LayoutInfoNotified;
        public event EventHandler<OpenWebSocketEventArgs> OpenWebSocketErrorNotified;
        public event EventHandler<PPCIPSysNameEventArgs> PPCIPSysNameGot;

        private WebSocket m_layoutWebSocket = null;
        /// <summary>
        /// 50 * 1000 ms gives one ping every 50 seconds, inside the one-minute limit.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer m_keepLiveTimer = new Timer(50 * 1000);

        /// <summary>
        /// The native library receives only a function pointer to this delegate. Holding it in a
        /// field of the singleton keeps it reachable, so the garbage collector cannot reclaim it
        /// while native code may still call it.
        /// </summary>
        private PPCIPSysNameCB ppcipSysNameCallback;

        #region DllImports

        /// <summary>
        /// Cdecl must match how the native export was built. The string parameter uses the default
        /// ANSI marshalling.
        /// </summary>
        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PPCIPGetSysName(string pszSystemName, int nTimeOut, PPCIPSysNameCB pGetSysNFunc);
        #endregion

        private static HendrixEngine _engine = new HendrixEngine();

        public static HendrixEngine Instance()
        {
            return _engine;
        }

        private HendrixEngine()
        {
            // Created once and reused for every lookup, so every native call gets the same
            // long-lived delegate.
            ppcipSysNameCallback = new PPCIPSysNameCB(OnGetSysNameCallback);
        }

        /// <summary>
        /// Get Hendrix information though sending HTTP POST
        /// </summary>
        /// <param name="restApiUrl">the url of API</param>
        /// <param name="requestData">request body</param>
        /// <param name="responseMessage">output: the response body if POST successed</param>
        /// <returns>whether or not to get response successfully</returns>
        public bool GetHendrixInfo(string ip, string restApiUrl, string requestData, out string responseMessage)
        {
            bool ret = false;
            responseMessage = string.Empty;
            try
            {
                // Any failure returns false with an empty response. This includes an HTTP error
                // status, which GetResponse reports as a WebException.
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                // The body is encoded as ASCII, so characters outside that range are sent as '?'.
                // Closing the writer ends the request body and has to happen before GetResponse.
                StreamWriter requestWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.ASCII);
                requestWriter.Write(requestData);
                requestWriter.Close();

                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    responseMessage = reader.ReadToEnd();
                    reader.Close();
                }
                
                ret = true;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }

            return ret;
        }

        /// <summary>
        /// Get Hendrix information though GET
        /// </summary>
        /// <param name="restApiUrl">the url of API</param>
        /// <param name="responseMessage">output: the response body if GET successed</param>
        /// <returns>whether or not to get response successfully</returns>
        public bool GetHendrixInfoEx(string ip, string restApiUrl, string requestData, out string responseMessage, out HttpStatusCode retCode)
        {
            // retCode changes only when the server replied with an error status. A timeout or
            // refused connection returns false with OK still set, so check the bool first. For
            // example, a 404 reply gives false and NotFound.
            bool ret = false;
            responseMessage = string.Empty;
            retCode = HttpStatusCode.OK;

            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";
                // 2000 ms bounds the wait in GetResponse. On expiry, a WebException without a
                // response is logged and the method returns false.
                httpWebRequest.Timeout = 2000;

                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    responseMessage = reader.ReadToEnd();

                    reader.Close();
                }
                ret = true;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
                if (exception is WebException && ((WebException)exception).Response != null)
                {
                    retCode = (((WebException)exception).Response as HttpWebResponse).StatusCode;
                }
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// The callback runs on a thread-pool thread, and only on success. An error raised inside
        /// the async lambda is logged there, and the callback is not called.
        /// </summary>
        public void AsyncGetHendrixInfoEx(string ip, string restApiUrl, string requestData, Action<string> resultCallback)
        {
            // This method returns as soon as the request is started. Failures in building or
            // starting it are logged by the outer catch, and the caller gets no callback.
            string responseMessage = string.Empty;

            try
            {
                var request = HttpWebRequestUtil.Create(restApiUrl);
                request.Method = "GET";
                request.ContentType = "application/json";

                // The lambda captures request directly for EndGetResponse. responseMessage is a
                // captured local that reaches the caller only as the callback's argument.
                request.BeginGetResponse(r =>
                {
                    try
                    {
                        using (var responseObj = request.EndGetResponse(r) as HttpWebResponse)
                        {
                            StreamReader reader = new StreamReader(responseObj.GetResponseStream());
                            responseMessage = reader.ReadToEnd();
                            reader.Close();
                            if (resultCallback != null)
                            {
                                resultCallback(responseMessage);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        LogManager.Exception(exception);
                    }
                }, request);
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        /// <summary>
        /// Fire and forget: the response is only closed. Errors inside the completion lambda are
        /// logged there.
        /// </summary>
        public void TriggerPin(string restApiUrl, string requestData)
        {
            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                // Getting the request stream and writing the body run synchronously on the calling
                // thread; only the wait for the response is asynchronous.
                StreamWriter requestWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.ASCII);
                requestWriter.Write(requestData);
                requestWriter.Close();

                httpWebRequest.BeginGetResponse(r =>
                    {
                        try
                        {
                            ((HttpWebRequest)r.AsyncState).EndGetResponse(r).Close();
                        }
                        catch (Exception exception)
                        {
                            LogManager.Exception(exception);
                        }
                    },
                    httpWebRequest  // ensure httpWebRequest won't be collected by GC when BeginGetResponse to prevent crash issue
                );               
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        /// <summary>
        /// Get Hendrix current version attributes
        /// </summary>
        /// <param name="restApiUrl">@GET https://{master}/api/rest/current/version</param>
        /// <param name="responseMessage">output: the response body if GET successed</param>
        /// <returns>no need to check result</returns>
        public void GetHendrixCurrentVersion(string ip, string restApiUrl, out string responseMessage)
        {
            // Nothing is returned, so an empty responseMessage is the only sign that the request
            // failed.
            responseMessage = string.Empty;
            try
            {
                HttpWebRequest webRequest = HttpWebRequestUtil.Create(restApiUrl);
                webRequest.Method = "GET";
                webRequest.ContentType = "application/json";

                using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    responseMessage = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        #region content layout managment

        public void GetContentLayoutStates(string ip, string restApiUrl, string requestData, out string responseMessage)
        {
            responseMessage = string.Empty;
            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";

                // A null or empty requestData skips the request stream, so no body is sent.
                if (!string.IsNullOrEmpty(requestData))
                {
                    StreamWriter requestWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.ASCII);
                    requestWriter.Write(requestData);
                    requestWriter.Close();
                }

                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    responseMessage = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        public void SetContentLayoutState(string ip, string restApiUrl, string requestData, out string responseMessage)
        {
            responseMessage = string.Empty;
            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

          
                // The body is always written, even when requestData is an empty string.
                StreamWriter requestWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.ASCII);
                requestWriter.Write(requestData);
                requestWriter.Close();

                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    responseMessage = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        #endregion

        public HttpStatusCode EndSession(string ip, string restApiUrl, out string responseMessage)
        {
            responseMessage = string.Empty;
            // Replaced by the actual status on success, so any 2xx code comes back unchanged.
            HttpStatusCode retCode = HttpStatusCode.OK;

            try
            {
                HttpWebRequest httpWebRequest = HttpWebRequestUtil.Create(restApiUrl);
                httpWebRequest.Method = "DELETE";

                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    responseMessage = reader.ReadToEnd();
                    reader.Close();
                    retCode = webResponse.StatusCode;
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
                // A failure with no HTTP reply, such as a refused connection, is reported as
                // BadRequest. When the server did reply, its real status replaces that, e.g.
                // NotFound for a 404.
                retCode = HttpStatusCode.BadRequest;
                if (exception is WebException && ((WebException)exception).Response != null)
                {
                    retCode = (((WebException)exception).Response as HttpWebResponse).StatusCode;
                }
            }

            return retCode;
        }

        /// <summary>
        /// get Pano content covering status.
        /// </summary>
        /// <param name="restApiUrl"></param>
        /// <param name="responseMessage"></param>
        /// <returns></returns>
        public HttpStatusCode GetPanoContentSavingAvailableFlag(string ip, string restApiUrl, out string responseMessage)
        {
            responseMessage = string.Empty;
            // Unused marks "no usable status". It comes back, with an empty body, when a success
            // status other than 200 arrives or a WebException carries no response.
            HttpStatusCode retCode = HttpStatusCode.Unused;

            try
            {
                HttpWebRequest webRequest = HttpWebRequestUtil.Create(restApiUrl);
                webRequest.Method = "GET";

                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                        responseMessage = reader.ReadToEnd();
                        retCode = webResponse.StatusCode;
                        reader.Close();
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught, so other exceptions, unlike in the methods above,
                // reach the caller.
                if (ex.Response != null)
                {
                    retCode = (ex.Response as HttpWebResponse).StatusCode;
                }
                LogManager.Exception(ex);
            }

            return retCode;
        }

        #region websocket operation

        public void OpenWebSocket()
        {
            // A call while m_layoutWebSocket is set does nothing, so this engine holds at most one
            // socket.
            if (m_layoutWebSocket == null)
            {
                // The IP of the current pairing is preferred; the IPv4 address of the target
                // master ID from PholioManager is the fallback.
                string ip = SmartPairingManager.SharedInstance().CurrentConnectItem.IP;
                if (string.IsNullOrEmpty(ip))
                {
                    string masterID = ModuleContext.Instance.PholioManager.GetTargetMasterId();
                    ip = ModuleContext.Instance.PholioManager.GetIpv4Address(masterID);
                }

                // With no IP from either source, subscribers get the text "ip is null" and no
                // socket is created.
                if (string.IsNullOrEmpty(ip))
                {
                    if (OpenWebSocketErrorNotified != null)
                    {
                        OpenWebSocketErrorNotified(this, new OpenWebSocketEventArgs("ip is null"));
                    }
                    LogManager.Debug("IP is null, can not open websocket!");
                    return;
                }

                try
                {
                    string serverUrl = String.Format("wss://{0}/ws/", ip);
                    m_layoutWebSocket = new WebSocket(serverUrl);
                    // The TLS handshake may use TLS 1.2 only.
                    m_layoutWebSocket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                    // Handlers are attached before Connect, which blocks until the handshake
                    // completes or fails, so OnOpen and early errors are not missed.
                    m_layoutWebSocket.OnMessage += layoutWebSocket_OnMessage;
                    m_layoutWebSocket.OnError += layoutWebSocket_OnError;
                    m_layoutWebSocket.OnClose += layoutWebSocket_OnClose;
                    m_layoutWebSocket.OnOpen += layoutWebSocket_OnOpen;
                    m_layoutWebSocket.Connect();
                }
                catch
                {
                    LogManager.Debug("open layout control websocket error!");
                }
            }
        }

        //keep connection timer
        private void Timers_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The null check covers a tick that arrives after the socket was cleared, since the
            // timer runs on its own thread.
            if (m_layoutWebSocket != null)
            {
                LogManager.Debug("layoutControl WebSocket send Ping");
                m_layoutWebSocket.Ping();
            }
        }

        private void layoutWebSocket_OnOpen(object sender, System.EventArgs e)
        {
            LogManager.Debug("layoutControl WebSocket WSS OnOpen");
            
            // websoket verify password 
            string pinPassword = SmartPairingManager.SharedInstance().CurrentConnectItem.PPCIPPassword;
            // The login message has the form {"login":{"pin":"..."}}.
            JObject jobjLayoutControl = new JObject();
            jobjLayoutControl["pin"] = pinPassword;

            JObject jobj = new JObject()
            {
                ["login"] = jobjLayoutControl
            };
            String message = jobj.ToString();
            m_layoutWebSocket.Send(message);

            //Send ping immediately after connect otherwise ws will be disconnected because timeout in 1 minute
            m_layoutWebSocket.Ping();

            // The first tick comes 50 seconds after Start, so adding the handler right after is
            // early enough. Each open adds one Elapsed handler, and each close, error or
            // CloseWebSocket removes one.
            m_keepLiveTimer.Start();
            m_keepLiveTimer.Elapsed += new ElapsedEventHandler(Timers_Timer_Elapsed);
        }

        private void layoutWebSocket_OnClose(object sender, CloseEventArgs e)
        {
            LogManager.Debug("layoutControl WebSocket WSS closed");

            m_keepLiveTimer.Stop();
            // A new delegate removes the earlier subscription, because delegates compare equal
            // when they wrap the same method on the same object.
            m_keepLiveTimer.Elapsed -= new ElapsedEventHandler(Timers_Timer_Elapsed);

            if (m_layoutWebSocket != null)
            {
                // Clearing the field lets the next OpenWebSocket build a fresh socket instead of
                // reusing the closed one.
                m_layoutWebSocket = null;
            }

            if (!string.IsNullOrEmpty(e.Reason))
            {
                LogManager.Error(String.Format("[layoutControl websocket] WSS Close Reason: {0}, code = {1}", e.Reason, e.Code));
            }
        }

        private void layoutWebSocket_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            m_keepLiveTimer.Stop();
            m_keepLiveTimer.Elapsed -= new ElapsedEventHandler(Timers_Timer_Elapsed);

            if (m_layoutWebSocket != null)
            {
                // Unlike the close handler, the error path also closes the socket itself before
                // clearing the field.
                m_layoutWebSocket.Close();
                m_layoutWebSocket = null;
            }
            if (!string.IsNullOrEmpty(e.Message))
            {
                LogManager.Error(String.Format("[layoutControl websocket] WSS Error: {0}", e.Message));
            }
        }

        private void layoutWebSocket_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                // Empty frames are ignored. Text is passed on unparsed, on the socket's callback
                // thread, with no switch to the UI thread.
                if (!string.IsNullOrEmpty(e.Data))
                {
                    LogManager.Info("OnWsMessage - data: " + e.Data);

                    if (LayoutInfoNotified != null)
                    {
                        LayoutInfoNotified(this, e.Data);
                    }
                }
            }
            catch(Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        public void CloseWebSocket()
        {
            // The same teardown as the error handler. Running these steps again, for example from
            // a following close handler, leaves the state as it is.
            m_keepLiveTimer.Stop();
            m_keepLiveTimer.Elapsed -= new ElapsedEventHandler(Timers_Timer_Elapsed);

            if (m_layoutWebSocket != null)
            {
                m_layoutWebSocket.Close();
                m_layoutWebSocket = null;
            }
        }

        #endregion

        #region query device systemname

        /// <summary>
        /// Triggers systemname feedback from mediasoft
        /// </summary>
        private void OnGetSysNameCallback(IntPtr rawSysname, string ipAdress)
        {
            try
            {
                // The native side passes a zero-terminated byte string, whose length is found by
                // scanning for the zero. For example, three bytes followed by a zero give a length
                // of 3.
                int rawSysnameLen = 0;
                while (Marshal.ReadByte(rawSysname, rawSysnameLen) != 0) rawSysnameLen++;
                byte[] rawSysnameBuffer = new byte[rawSysnameLen];
                Marshal.Copy(rawSysname, rawSysnameBuffer, 0, rawSysnameLen);
                // The bytes are decoded here as UTF-8 instead of going through default string
                // marshalling.
                string sysName = Encoding.UTF8.GetString(rawSysnameBuffer);

                if (PPCIPSysNameGot != null)
                {
                    // BeginInvoke queues the event on the UI dispatcher and returns at once, so
                    // subscribers run on the UI thread rather than the native caller's thread.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PPCIPSysNameGot(this, new PPCIPSysNameEventArgs(sysName, ipAdress));
                    }));
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        /// <summary>
        /// Send systemname query request to mediasoft
        /// </summary>
        /// <param name="ipAddress">the ipaddress of the mediasoft</param>
        /// <returns>0: success, -1 : failure</returns>
        public int GetDeviceSystemName(string ipAddress)
        {
            try
            {
                // 1000 is the timeout handed to the native call. The native result is returned as
                // is, and -1 is also returned when the call throws in managed code, for example
                // when the DLL cannot be loaded.
                return PPCIPGetSysName(ipAddress, 1000, ppcipSysNameCallback);
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
            return -1;
        }
        
        #endregion
    }
}
