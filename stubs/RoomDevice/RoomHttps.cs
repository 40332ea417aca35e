// Stand-in for a room's HTTPS server on port 443: a small HTTP/1.1 server over TLS 1.2 with the
// self-signed certificate, and the server side of the websocket protocol for WSS /ws/.
// websocket-sharp's HttpServer binds no loopback address but 127.0.0.1, so rooms on their own
// addresses serve these few requests themselves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RoomDevice
{
    partial class Room
    {
        private X509Certificate2 m_certificate;

        private void ServeHttps(TcpClient client)
        {
            using (client)
            using (SslStream stream = new SslStream(client.GetStream()))
            {
                try
                {
                    stream.AuthenticateAsServer(m_certificate, false, SslProtocols.Tls12, false);
                    while (ServeRequest(stream))
                    {
                    }
                }
                catch (IOException)
                {
                }
                catch (AuthenticationException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Serves one request; false when the connection ends.
        /// </summary>
        private bool ServeRequest(Stream stream)
        {
            string[] requestLine = (ReadLine(stream) ?? "").Split(' ');
            if (requestLine.Length < 3)
            {
                return false;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
                }
            }
            string target = requestLine[1];
            int mark = target.IndexOf('?');
            string path = mark < 0 ? target : target.Substring(0, mark);
            string header;
            if (Kind == "pano" && path.TrimEnd('/') == "/ws" && headers.TryGetValue("upgrade", out header)
                && header.ToLowerInvariant() == "websocket")
            {
                ServeSocket(stream, headers["sec-websocket-key"]);
                return false;
            }
            if (headers.TryGetValue("expect", out header) && header.ToLowerInvariant() == "100-continue")
            {
                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            // Only Content-Length sizes the body in this stub, so a request sent with
            // Transfer-Encoding: chunked, which HTTP/1.1 allows, gets an empty body here instead
            // of its chunks being read and joined.
            byte[] body = new byte[headers.TryGetValue("content-length", out header) ? int.Parse(header) : 0];
            for (int read = 0; read < body.Length; )
            {
                int n = stream.Read(body, read, body.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }

            string reply = null;
            int status;
            try
            {
                lock (Sync)
                {
                    status = Route(requestLine[0] + " " + path, Query(mark < 0 ? "" : target.Substring(mark + 1)),
                        Encoding.UTF8.GetString(body), out reply);
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
                status = 400;
            }
            byte[] content = Encoding.UTF8.GetBytes(reply ?? "");
            Write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\n\r\n",
                status, (System.Net.HttpStatusCode)status, reply != null && reply.StartsWith("{") ? "application/json" : "text/plain",
                content.Length));
            stream.Write(content, 0, content.Length);
            stream.Flush();
            return !(headers.TryGetValue("connection", out header) && header.ToLowerInvariant() == "close");
        }

        private static Dictionary<string, string> Query(string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                values[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return values;
        }

        /// <summary>
        /// One header line without its CRLF; null at the end of the stream.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return line.Length == 0 ? null : line.ToString();
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// Accepts the websocket handshake, then reads the client's frames until it closes.
        /// </summary>
        private void ServeSocket(Stream stream, string key)
        {
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
            Write(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: "
                + accept + "\r\n\r\n");
            RoomSocket socket = new RoomSocket(stream);
            try
            {
                while (true)
                {
                    int opcode;
                    byte[] payload = socket.ReadFrame(out opcode);
                    if (opcode == 0x8)
                    {
                        socket.Send(0x8, payload);
                        return;
                    }
                    if (opcode == 0x9)
                    {
                        socket.Send(0xA, payload);
                    }
                    else if (opcode == 0x1 && !SocketMessage(socket, Encoding.UTF8.GetString(payload)))
                    {
                        // 1008: policy violation, the PIN was wrong
                        socket.Send(0x8, new byte[] { 0x03, 0xF0 });
                        return;
                    }
                }
            }
            finally
            {
                SocketClosed(socket);
            }
        }
    }

    /// <summary>
    /// The room's end of one websocket: unmasked frames out, masked frames in.
    /// </summary>
    class RoomSocket
    {
        private readonly Stream m_stream;

        public RoomSocket(Stream stream)
        {
            m_stream = stream;
        }

        public void SendText(string text)
        {
            try
            {
                Send(0x1, Encoding.UTF8.GetBytes(text));
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Send(int opcode, byte[] payload)
        {
            List<byte> frame = new List<byte> { (byte)(0x80 | opcode) };
            if (payload.Length < 126)
            {
                frame.Add((byte)payload.Length);
            }
            else
            {
                frame.Add(126);
                frame.Add((byte)(payload.Length >> 8));
                frame.Add((byte)payload.Length);
            }
            frame.AddRange(payload);
            lock (this)
            {
                m_stream.Write(frame.ToArray(), 0, frame.Count);
                m_stream.Flush();
            }
        }

        /// <summary>
        /// The FIN bit is not read, so each frame comes back alone, and ServeSocket ignores
        /// continuation frames (opcode 0); under RFC 6455 the fragments of a message are joined
        /// into one message.
        /// </summary>
        public byte[] ReadFrame(out int opcode)
        {
            byte[] head = ReadExactly(2);
            opcode = head[0] & 0x0F;
            long length = head[1] & 0x7F;
            if (length >= 126)
            {
                byte[] extended = ReadExactly(length == 126 ? 2 : 8);
                length = 0;
                foreach (byte b in extended)
                {
                    length = (length << 8) | b;
                }
            }
            byte[] mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : null;
            byte[] payload = ReadExactly((int)length);
            for (int i = 0; mask != null && i < payload.Length; i++)
            {
                payload[i] ^= mask[i % 4];
            }
            return payload;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = m_stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("websocket closed");
                }
                read += n;
            }
            return data;
        }
    }
}
