// Stand-in for a room's REST interface (pano and legacy calls; every other path, and every path
// of hdx and trio rooms, answers 404) and a pano room's websocket /ws/, which tells logged-in
// clients about each change of the room's content panels. Both are served over HTTPS on port 443
// by RoomHttps.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RoomDevice
{
    partial class Room
    {
        private static readonly DateTime s_started = DateTime.UtcNow;
        private static readonly HashSet<string> s_panoCalls = new HashSet<string>
        {
            "GET /rest/system/room", "GET /rest/current/system/room",
            "POST /rest/clustercontrol/pin", "POST /rest/current/clustercontrol/pin",
            "GET /rest/current",
            "GET /rest/current/uicontrol/panel", "POST /rest/current/uicontrol/panel",
            "DELETE /rest/current/collaboration/session",
            "GET /rest/collaboration/contentsavestatus",
        };

        private readonly List<RoomSocket> m_loggedIn = new List<RoomSocket>();

        /// <summary>
        /// Called under Sync: answers one call with its HTTP status and reply body.
        /// </summary>
        private int Route(string call, Dictionary<string, string> query, string body, out string reply)
        {
            reply = null;
            if (Kind == "legacy" && call == "GET /rest/system")
            {
                reply = LegacySystem();
                return 200;
            }
            if (Kind != "pano" || !s_panoCalls.Contains(call))
            {
                return 404;
            }
            string pin;
            if (PinRequired && query.TryGetValue("pin", out pin) && pin != Pin)
            {
                return 401;
            }
            switch (call)
            {
                case "GET /rest/system/room":
                case "GET /rest/current/system/room":
                    reply = Json(new JObject
                    {
                        ["model"] = "Dratavia Pano", ["roomName"] = Name, ["inSession"] = InSession,
                        ["pinRequired"] = PinRequired, ["serviceEnabled"] = ServiceEnabled,
                        ["locationId"] = LocationId, ["locatorId"] = LocatorId,
                    });
                    return 200;
                case "POST /rest/clustercontrol/pin":
                case "POST /rest/current/clustercontrol/pin":
                    if ((string)JObject.Parse(body)["pinState"] != "true")
                    {
                        return 400;
                    }
                    ShowFreshPin();
                    return 200;
                case "GET /rest/current":
                    reply = Version;
                    return 200;
                case "GET /rest/current/uicontrol/panel":
                    string id, state;
                    query.TryGetValue("id", out id);
                    query.TryGetValue("state", out state);
                    IEnumerable<Panel> panels = Panels.Where(p => string.IsNullOrEmpty(id) || p.Id == id)
                        .Where(p => string.IsNullOrEmpty(state) || state == "allState" || p.State == state);
                    reply = Json(new JObject { ["panels"] = PanelArray(panels) });
                    return 200;
                case "POST /rest/current/uicontrol/panel":
                    return SetPanels(JObject.Parse(body));
                case "DELETE /rest/current/collaboration/session":
                    InSession = false;
                    Panels.Clear();
                    NotifyPanels();
                    EndLaptopSession();
                    return 204;
                default: // GET /rest/collaboration/contentsavestatus
                    reply = Json(new JObject { ["status"] = Panels.Count > 0 ? "true" : "false" });
                    return 200;
            }
        }

        /// <summary>
        /// Applies the action to each named panel the room shows; the laptop hears when its own
        /// panel is minimized (COVERED) or closed (STOPPED).
        /// </summary>
        private int SetPanels(JObject body)
        {
            string action = (string)body["action"];
            List<string> ids = body["panelIds"] == null ? new List<string>() : body["panelIds"].Select(t => (string)t).ToList();
            if (!new[] { "MAXIMIZE_TO_FULL_SCREEN", "RESTORE_FROM_FULL_SCREEN", "MINIMIZE_TO_TRAY", "ADD_TO_STAGE", "CLOSE" }.Contains(action))
            {
                return 400;
            }
            foreach (Panel panel in Panels.Where(p => ids.Contains(p.Id)).ToList())
            {
                switch (action)
                {
                    case "MAXIMIZE_TO_FULL_SCREEN":
                        panel.State = "onstage";
                        panel.Restorable = true;
                        break;
                    case "RESTORE_FROM_FULL_SCREEN":
                    case "ADD_TO_STAGE":
                        panel.State = "onstage";
                        panel.Restorable = false;
                        break;
                    case "MINIMIZE_TO_TRAY":
                        panel.State = "minimized";
                        panel.Restorable = false;
                        if (panel.Id == LocalPanelId)
                        {
                            TellLaptop("COVERED");
                        }
                        break;
                    default: // CLOSE
                        Panels.Remove(panel);
                        if (panel.Id == LocalPanelId)
                        {
                            TellLaptop("STOPPED");
                        }
                        break;
                }
            }
            NotifyPanels();
            return 200;
        }

        private string LegacySystem()
        {
            return Json(new JObject
            {
                ["model"] = "Dratavia Room System", ["systemName"] = Name, ["softwareVersion"] = Version,
                ["build"] = Version + ".1", ["buildType"] = "release", ["hardwareVersion"] = "1",
                ["serialNumber"] = "RD" + Ip.Replace(".", ""), ["locationId"] = LocationId,
                ["lanStatus"] = new JObject { ["duplex"] = "full", ["state"] = "up", ["speedMbps"] = 1000 },
                ["state"] = InSession ? "INCALL" : "READY", ["rebootNeeded"] = false, ["timeOffset"] = 0,
                ["systemTime"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,
                ["uptime"] = Math.Round((DateTime.UtcNow - s_started).TotalSeconds),
            });
        }

        private static JArray PanelArray(IEnumerable<Panel> panels)
        {
            return new JArray(panels.Select(p => new JObject { ["panelId"] = p.Id, ["state"] = p.State, ["restorable"] = p.Restorable }));
        }

        private static string Json(JToken token)
        {
            return token.ToString(Formatting.None);
        }

        /// <summary>
        /// Called under Sync: tells each logged-in websocket client the panels the room shows now.
        /// </summary>
        private void NotifyPanels()
        {
            string notice = Json(new JObject { ["panelViews"] = new JObject { ["stateChangedObjs"] = PanelArray(Panels) } });
            foreach (RoomSocket socket in m_loggedIn)
            {
                socket.SendText(notice);
            }
        }

        /// <summary>
        /// A websocket client's message: {"login":{"pin":"..."}} logs it in with the room's PIN
        /// (any PIN while none is required); false when the PIN is wrong.
        /// </summary>
        private bool SocketMessage(RoomSocket socket, string message)
        {
            JToken login = null;
            try
            {
                login = JObject.Parse(message)["login"];
            }
            catch (JsonException)
            {
            }
            if (login == null)
            {
                return true;
            }
            lock (Sync)
            {
                if (PinRequired && (string)login["pin"] != Pin)
                {
                    return false;
                }
                m_loggedIn.Add(socket);
                return true;
            }
        }

        private void SocketClosed(RoomSocket socket)
        {
            lock (Sync)
            {
                m_loggedIn.Remove(socket);
            }
        }
    }
}
