// Stand-in for the meeting rooms the program talks to (pano, legacy, hdx and trio rooms): starts
// each room given on the command line on its own loopback address, makes their self-signed
// certificate, sends their beacons to the BLE radio stand-in and reads commands on stdin.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace RoomDevice
{
    static class Program
    {
        private static readonly object s_printLock = new object();

        /// <summary>
        /// Writes one whole line to stdout and flushes it, since fixtures read stdout line by line.
        /// </summary>
        public static void Print(string line)
        {
            lock (s_printLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        static int Main(string[] args)
        {
            bool beacons = false;
            List<Room> rooms = new List<Room>();
            foreach (string arg in args)
            {
                if (arg == "--beacons")
                {
                    beacons = true;
                }
                else
                {
                    rooms.Add(Room.Parse(arg));
                }
            }
            if (rooms.Count == 0)
            {
                Console.Error.WriteLine("usage: RoomDevice.exe [--beacons] kind:ip:name[:key=value]...");
                return 2;
            }

            X509Certificate2 certificate = MakeCertificate();
            foreach (Room room in rooms)
            {
                room.Start(certificate);
            }
            int radioPort = RadioPort();
            if (beacons)
            {
                new Thread(() => SendBeacons(rooms, radioPort)) { IsBackground = true }.Start();
            }
            Print("READY");

            // The rooms live as long as stdin is open, so they end with whoever started them.
            string line;
            while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
            {
                line = line.Trim();
                if (line == "radio off" || line == "radio on")
                {
                    SendDatagram(Encoding.ASCII.GetBytes(line.ToUpperInvariant()), radioPort);
                }
                else if (line.Length > 0)
                {
                    Console.Error.WriteLine("unknown command: " + line);
                }
            }
            foreach (Room room in rooms)
            {
                room.Stop();
            }
            return 0;
        }

        /// <summary>
        /// A fresh self-signed certificate made with openssl in a temporary folder, which is removed
        /// once the certificate is loaded. The PKCS#12 options are the ones Mono can read.
        /// </summary>
        static X509Certificate2 MakeCertificate()
        {
            string folder = Path.Combine(Path.GetTempPath(), "RoomDevice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj /CN=RoomDevice");
                OpenSsl(folder, "pkcs12 -export -in cert.pem -inkey key.pem -out room.pfx -passout pass:room"
                    + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                return new X509Certificate2(File.ReadAllBytes(Path.Combine(folder, "room.pfx")), "room");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        static void OpenSsl(string folder, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + " failed: " + errors);
                }
            }
        }

        static int RadioPort()
        {
            int port;
            return int.TryParse(Environment.GetEnvironmentVariable("BLE_RADIO_PORT"), out port) ? port : 45454;
        }

        static void SendDatagram(byte[] datagram, int port)
        {
            using (UdpClient udp = new UdpClient())
            {
                udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// About once a second each pano, legacy and trio room advertises its address.
        /// </summary>
        static void SendBeacons(List<Room> rooms, int port)
        {
            while (true)
            {
                foreach (Room room in rooms)
                {
                    if (room.Kind != "hdx")
                    {
                        try
                        {
                            SendDatagram(Beacon(room), port);
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// One advertisement: 6-byte address, RSSI, then AD structures (length, type, data).
        /// </summary>
        static byte[] Beacon(Room room)
        {
            byte[] ip = IPAddress.Parse(room.Ip).GetAddressBytes();
            List<byte> datagram = new List<byte> { 0x02, 0x00, ip[0], ip[1], ip[2], ip[3], unchecked((byte)-60) };
            List<byte> data = new List<byte> { 0x4C, 0x00 };
            if (room.Kind == "pano")
            {
                data.AddRange(new byte[] { 0x02, 0x15 });
                data.AddRange(new Guid("9347a518-755c-ae49-af6d-3edda84dffc3").ToByteArray());
                data.AddRange(EncodeAddress(ip));
                data.Add(unchecked((byte)-59));
                byte[] name = Encoding.UTF8.GetBytes(room.Name);
                datagram.Add((byte)(name.Length + 1));
                datagram.Add(0x09);
                datagram.AddRange(name);
            }
            else
            {
                data.AddRange(new byte[] { 0x09, 0x06, 0x03, 0xCB });
                data.AddRange(ip);
            }
            datagram.Add((byte)(data.Count + 1));
            datagram.Add(0xFF);
            datagram.AddRange(data);
            return datagram.ToArray();
        }

        /// <summary>
        /// The inverse of the program's address decoding: each octet is rotated left by 2, 3, 2
        /// and 3 bits, then the 32-bit big-endian value is rotated right by 5.
        /// </summary>
        static byte[] EncodeAddress(byte[] ip)
        {
            uint rotated = (uint)RotateLeft(ip[0], 2) << 24 | (uint)RotateLeft(ip[1], 3) << 16
                | (uint)RotateLeft(ip[2], 2) << 8 | RotateLeft(ip[3], 3);
            uint value = (rotated >> 5) | (rotated << 27);
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        static byte RotateLeft(byte data, int bits)
        {
            return (byte)((data << bits) | (data >> (8 - bits)));
        }
    }
}
