// Stand-in for the cloud services the program calls, on 127.0.0.1 over plain http and ws:
// the location and pairing service (REST and a websocket), the update check and the usage upload.
//   GET  /pholio/locations?locatorId=N   LocationsObject (first locator's id in hex)
//   GET  /pholio/devices/ID              DeviceObject with properties.ipv4, or 404
//   POST /pholio/locations/ID/pair       LocationPairRequest -> 200 LocationPairResponse with the
//                                        session name, or 403 with LOCATION_INVALID_PIN or
//                                        LOCATION_REQUIRE_PIN
//   ws   /pholio/ws                      JoinSessionRequest -> EndpointState; EndpointLeft at "end"
//   POST /orion/checkupdate              CheckUpdateRequest -> CheckUpdateResponse
//   POST /usage                          DataCollectionRecord list -> 200
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using RealPresenceContent.Model.DataCollection;
using RealPresenceContent.Model.Orion.JsonData;
using RealPresenceContent.Model.Pholio.JsonData;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Cloud
{
    /// <summary>
    /// A location as given on the command line.
    /// </summary>
    public class CloudLocation
    {
        public string Id;
        public string Name;
        public int LocatorId;
        public string Pin;
        public string MasterDeviceId;
    }

    /// <summary>
    /// A pairing session: made by a pairing request, joined over the websocket, ended by "end".
    /// </summary>
    public class CloudSession
    {
        public CloudLocation Location;
        public string EndpointId;
        public List<SessionSocket> Sockets = new List<SessionSocket>();
    }

    /// <summary>
    /// One websocket client. JoinSessionRequest is answered with the session's EndpointState.
    /// </summary>
    public class SessionSocket : WebSocketBehavior
    {
        public CloudServer Server;

        protected override void OnMessage(MessageEventArgs e)
        {
            JoinSessionRequest request = CloudServer.Read<JoinSessionRequest>(e.Data);
            if (request == null || request.name != "JoinSessionRequest" || request.data == null
                || !Server.Join(request.data.sessionName, this))
            {
                Context.WebSocket.Close(CloseStatusCode.PolicyViolation, "unknown session");
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Server.Leave(this);
        }

        public void SendText(string text)
        {
            Send(text);
        }
    }

    public class CloudServer
    {
        private readonly HttpServer m_server;
        private readonly int m_port;
        private readonly string m_version;
        private readonly List<CloudLocation> m_locations;
        private readonly Dictionary<string, string> m_devices;
        private readonly Dictionary<string, CloudSession> m_sessions = new Dictionary<string, CloudSession>();
        private int m_sessionCount;

        public CloudServer(int port, string version, List<CloudLocation> locations, Dictionary<string, string> devices)
        {
            m_port = port;
            m_version = version;
            m_locations = locations;
            m_devices = devices;
            m_server = new HttpServer(IPAddress.Loopback, port);
            m_server.AddWebSocketService<SessionSocket>("/pholio/ws", s => s.Server = this);
            m_server.OnGet += OnGet;
            m_server.OnPost += OnPost;
        }

        public void Start()
        {
            m_server.Start();
        }

        public void Stop()
        {
            m_server.Stop();
        }

        private void OnGet(object sender, HttpRequestEventArgs e)
        {
            string path = e.Request.Url.AbsolutePath;
            if (path == "/pholio/locations")
            {
                int locatorId;
                int.TryParse(e.Request.QueryString["locatorId"], out locatorId);
                LocationsObject found = new LocationsObject { locations = m_locations.Where(l => l.LocatorId == locatorId).Select(ToLocation).ToList() };
                Answer(e, 200, found);
            }
            else if (path.StartsWith("/pholio/devices/") && m_devices.ContainsKey(Uri.UnescapeDataString(path.Substring(16))))
            {
                string id = Uri.UnescapeDataString(path.Substring(16));
                Answer(e, 200, new DeviceObject { _id = id, deviceId = id, properties = new DeviceProperties { ipv4 = m_devices[id] } });
            }
            else
            {
                Answer(e, 404, null);
            }
        }

        private void OnPost(object sender, HttpRequestEventArgs e)
        {
            string path = e.Request.Url.AbsolutePath;
            string body;
            using (StreamReader reader = new StreamReader(e.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            if (path.StartsWith("/pholio/locations/") && path.EndsWith("/pair"))
            {
                string id = Uri.UnescapeDataString(path.Substring(18, path.Length - 23));
                CloudLocation location = m_locations.FirstOrDefault(l => l.Id == id);
                LocationPairRequest request = Read<LocationPairRequest>(body);
                if (location == null || request == null)
                {
                    Answer(e, 404, null);
                }
                else if (!string.IsNullOrEmpty(location.Pin) && string.IsNullOrEmpty(request.pin))
                {
                    Answer(e, 403, new LocationPairResponse { error = "LOCATION_REQUIRE_PIN" });
                }
                else if (!string.IsNullOrEmpty(location.Pin) && request.pin != location.Pin)
                {
                    Answer(e, 403, new LocationPairResponse { error = "LOCATION_INVALID_PIN" });
                }
                else
                {
                    string name;
                    lock (m_sessions)
                    {
                        name = "session-" + (++m_sessionCount);
                        m_sessions[name] = new CloudSession { Location = location, EndpointId = "endpoint-" + m_sessionCount };
                    }
                    Answer(e, 200, new LocationPairResponse { sessionName = name });
                }
            }
            else if (path == "/orion/checkupdate" && m_version != null && Read<CheckUpdateRequest>(body) != null)
            {
                Answer(e, 200, new CheckUpdateResponse
                {
                    version = m_version,
                    URL = new URL { https = string.Format("http://127.0.0.1:{0}/orion/download/{1}", m_port, m_version) }
                });
            }
            else if (path == "/usage" && Read<List<DataCollectionRecord>>(body) != null)
            {
                foreach (DataCollectionRecord record in Read<List<DataCollectionRecord>>(body))
                {
                    Console.WriteLine("USAGE {0} {1} {2} {3}", record.type, record.action, record.count, record.duration);
                }
                Answer(e, 200, null);
            }
            else
            {
                Answer(e, path == "/usage" ? 400 : 404, null);
            }
        }

        /// <summary>
        /// Adds the socket to the session and sends it the session's endpoints: the master device.
        /// </summary>
        public bool Join(string sessionName, SessionSocket socket)
        {
            CloudSession session;
            lock (m_sessions)
            {
                if (sessionName == null || !m_sessions.TryGetValue(sessionName, out session))
                {
                    return false;
                }
                session.Sockets.Add(socket);
            }

            Connection master = new Connection
            {
                id = session.EndpointId,
                type = "device",
                device = new Device { deviceId = session.Location.MasterDeviceId, deviceName = session.Location.Name },
                context = new Context(),
            };
            EndpointState state = new EndpointState
            {
                name = "EndpointState",
                type = "client",
                channel = "EndpointRoster",
                data = new EndpointStateData { connections = new List<Connection> { master } },
                ts = Now(),
            };
            socket.SendText(Write(state));
            return true;
        }

        /// <summary>
        /// A closed socket leaves its session; a session nobody is in is forgotten.
        /// </summary>
        public void Leave(SessionSocket socket)
        {
            lock (m_sessions)
            {
                foreach (KeyValuePair<string, CloudSession> pair in m_sessions.ToList())
                {
                    if (pair.Value.Sockets.Remove(socket) && pair.Value.Sockets.Count == 0)
                    {
                        m_sessions.Remove(pair.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the location's sessions: each joined socket is told the master endpoint left.
        /// </summary>
        public void EndSessions(string locationId)
        {
            List<CloudSession> ended;
            lock (m_sessions)
            {
                ended = m_sessions.Values.Where(s => s.Location.Id == locationId).ToList();
                foreach (string name in m_sessions.Where(p => p.Value.Location.Id == locationId).Select(p => p.Key).ToList())
                {
                    m_sessions.Remove(name);
                }
            }

            foreach (CloudSession session in ended)
            {
                EndpointLeft left = new EndpointLeft
                {
                    name = "EndpointLeft",
                    type = "client",
                    channel = "EndpointRoster",
                    ts = Now(),
                    data = new EndpointLeftData { id = session.EndpointId },
                };
                foreach (SessionSocket socket in session.Sockets.ToList())
                {
                    socket.SendText(Write(left));
                }
            }
        }

        private static Location ToLocation(CloudLocation l)
        {
            return new Location
            {
                _id = l.Id,
                locationId = l.Id,
                locationName = l.Name,
                pinLength = l.Pin == null ? 0 : l.Pin.Length,
                masterDeviceId = l.MasterDeviceId,
                devices = new List<DeviceInLocation> { new DeviceInLocation { deviceId = l.MasterDeviceId, master = true } },
                locators = new List<Locator> { new Locator { locatorType = "ble", locatorId = l.LocatorId.ToString("x") } },
            };
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        private static void Answer(HttpRequestEventArgs e, int status, object body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body == null ? string.Empty : Write(body));
            e.Response.StatusCode = status;
            e.Response.ContentType = "application/json";
            e.Response.WriteContent(content);
        }

        /// <summary>
        /// Null when the text is not JSON of the type.
        /// </summary>
        public static T Read<T>(string json) where T : class
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return new DataContractJsonSerializer(typeof(T)).ReadObject(stream) as T;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string Write(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
