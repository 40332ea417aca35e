// Stand-in for one meeting room: what it knows (name, PIN or password, session, content panels,
// the connected laptop), where it listens, and its line services: the room-connection protocol on
// TCP 3232 and, for hdx rooms, the line control port TCP 24.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RoomDevice
{
    /// <summary>
    /// One content panel on the room's screen; State is onstage or minimized.
    /// </summary>
    class Panel
    {
        public string Id;
        public string State;
        public bool Restorable;
    }

    partial class Room
    {
        private const string LocalPanelId = "vclan1";
        private static readonly Random s_random = new Random();
        private static readonly UTF8Encoding s_utf8 = new UTF8Encoding(false);

        public string Kind;
        public string Ip;
        public string Name;
        public string Password;
        public string LocationId = "";
        public int LocatorId;
        public bool ServiceEnabled;
        public string Version = "2.0.0";
        /// <summary>
        /// Pano: the PIN the room shows now; it is checked only while PinRequired.
        /// </summary>
        public string Pin;
        public bool PinRequired;
        public bool InSession;
        public readonly List<Panel> Panels = new List<Panel>();
        /// <summary>
        /// Guards everything above and the connected laptop.
        /// </summary>
        public readonly object Sync = new object();

        private TcpClient m_laptop;
        private StreamWriter m_laptopWriter;
        private readonly List<TcpListener> m_listeners = new List<TcpListener>();

        /// <summary>
        /// kind:ip:name[:key=value]... with keys pin, password, location, locator, service, version.
        /// </summary>
        public static Room Parse(string text)
        {
            string[] fields = text.Split(':');
            if (fields.Length < 3 || !new[] { "pano", "legacy", "hdx", "trio" }.Contains(fields[0]))
            {
                throw new ArgumentException("room must be kind:ip:name[:key=value]..., kind pano, legacy, hdx or trio: " + text);
            }
            Room room = new Room { Kind = fields[0], Ip = IPAddress.Parse(fields[1]).ToString(), Name = fields[2] };
            foreach (string option in fields.Skip(3))
            {
                int eq = option.IndexOf('=');
                string key = eq < 0 ? option : option.Substring(0, eq);
                string value = eq < 0 ? "" : option.Substring(eq + 1);
                switch (key)
                {
                    case "pin": room.Pin = value; room.PinRequired = true; break;
                    case "password": room.Password = value; break;
                    case "location": room.LocationId = value; break;
                    case "locator": room.LocatorId = int.Parse(value); break;
                    case "service": room.ServiceEnabled = bool.Parse(value); break;
                    case "version": room.Version = value; break;
                    default: throw new ArgumentException("unknown room key: " + option);
                }
            }
            return room;
        }

        public void Start(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            m_certificate = certificate;
            Listen(443, ServeHttps);
            Listen(3232, ServeConnection);
            if (Kind == "hdx")
            {
                Listen(24, ServeControlPort);
            }
        }

        public void Stop()
        {
            foreach (TcpListener listener in m_listeners)
            {
                listener.Stop();
            }
        }

        private void Listen(int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Ip), port);
            listener.Start();
            m_listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Shows a fresh PIN, different from the one before, and prints it.
        /// </summary>
        public void ShowFreshPin()
        {
            lock (Sync)
            {
                string pin;
                do
                {
                    pin = s_random.Next(0, 10000).ToString("D4");
                }
                while (pin == Pin);
                Pin = pin;
            }
            Program.Print("PIN " + Ip + " " + Pin);
        }

        #region room-connection line protocol (TCP 3232)

        private void ServeConnection(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, s_utf8);
                StreamWriter writer = new StreamWriter(stream, s_utf8) { NewLine = "\n", AutoFlush = true };
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!Answer(client, writer, line.Split('\t')))
                        {
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    lock (Sync)
                    {
                        if (m_laptop == client)
                        {
                            ForgetLaptop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Answers one line; false when the room closes the socket.
        /// </summary>
        private bool Answer(TcpClient client, StreamWriter writer, string[] fields)
        {
            lock (Sync)
            {
                if (m_laptop != client)
                {
                    if (fields[0] == "SYSNAME")
                    {
                        writer.WriteLine(Kind == "trio" ? "SYSNAME\t" + Name : "NOSYSNAME");
                        return false;
                    }
                    if (fields[0] != "CONNECT" || fields.Length < 4)
                    {
                        return false;
                    }
                    if (m_laptop != null)
                    {
                        writer.WriteLine("BUSY");
                        return false;
                    }
                    string secret = Kind == "pano" ? (PinRequired ? Pin : null) : Password;
                    if (!string.IsNullOrEmpty(secret) && fields[2] != secret)
                    {
                        writer.WriteLine("AUTH_REQUIRED");
                        return false;
                    }
                    m_laptop = client;
                    m_laptopWriter = writer;
                    InSession = true;
                    writer.WriteLine("CONNECTED\t" + Name);
                    return true;
                }
                switch (fields[0])
                {
                    case "START":
                        Panels.RemoveAll(p => p.Id == LocalPanelId);
                        Panels.Add(new Panel { Id = LocalPanelId, State = "onstage", Restorable = false });
                        NotifyPanels();
                        writer.WriteLine("PLAYING");
                        return true;
                    case "STOP":
                        Panels.RemoveAll(p => p.Id == LocalPanelId);
                        NotifyPanels();
                        writer.WriteLine("STOPPED");
                        return true;
                    case "ZOOM":
                        writer.WriteLine("ZOOMED");
                        return true;
                    case "DISCONNECT":
                        writer.WriteLine("DISCONNECTED");
                        ForgetLaptop();
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Called under Sync when the laptop leaves: its panel goes and the session ends.
        /// </summary>
        private void ForgetLaptop()
        {
            m_laptop = null;
            m_laptopWriter = null;
            InSession = false;
            if (Panels.RemoveAll(p => p.Id == LocalPanelId) > 0)
            {
                NotifyPanels();
            }
        }

        /// <summary>
        /// Called under Sync: sends one of the room's own notices to the connected laptop.
        /// </summary>
        private void TellLaptop(string notice)
        {
            if (m_laptopWriter != null)
            {
                try
                {
                    m_laptopWriter.WriteLine(notice);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Called under Sync: the session was ended in the room, so the laptop is told and dropped.
        /// </summary>
        private void EndLaptopSession()
        {
            TcpClient laptop = m_laptop;
            TellLaptop("ENDED");
            m_laptop = null;
            m_laptopWriter = null;
            if (laptop != null)
            {
                try
                {
                    laptop.Client.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                laptop.Close();
            }
        }

        #endregion

        #region hdx line control port (TCP 24)

        private void ServeControlPort(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, s_utf8);
                    StreamWriter writer = new StreamWriter(stream, s_utf8) { NewLine = "\r\n", AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line == "systemname get")
                        {
                            writer.WriteLine("systemname \"" + Name + "\"");
                        }
                        else if (line == "exit")
                        {
                            return;
                        }
                        else if (line.Length > 0)
                        {
                            writer.WriteLine("error: command not supported");
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        #endregion
    }
}
