using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.Model.GsHdxDevice
{
    /// <summary>
    /// Asks HDX rooms about themselves over their line control port.
    /// </summary>
    public class GsHdxDeviceManager : IGsHdxDeviceManager
    {
        private const int CONTROL_PORT = 24;
        /// <summary>
        /// Short waits, so an address where nothing answers does not hold up pairing.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 1000;
        private const int READ_TIMEOUT_MS = 2000;
        private const string SYSTEM_NAME_REPLY = "systemname ";

        /// <summary>
        /// Asks "systemname get" and gives the quoted name of the reply, or an empty string when
        /// nothing answers.
        /// </summary>
        public string GetSystemName(string deviceIp)
        {
            LogManager.DebugMethodEnter();
            string systemName = string.Empty;
            try
            {
                using (TcpClient client = Connect(deviceIp))
                {
                    if (client != null)
                    {
                        client.ReceiveTimeout = READ_TIMEOUT_MS;
                        NetworkStream stream = client.GetStream();
                        StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                        writer.WriteLine("systemname get");
                        string line;
                        // Lines other than the reply (a greeting, an echo) are skipped.
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith(SYSTEM_NAME_REPLY))
                            {
                                systemName = line.Substring(SYSTEM_NAME_REPLY.Length).Trim().Trim('"');
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
            LogManager.DebugMethodExit();
            return systemName;
        }

        /// <summary>
        /// Whether the device's control port answers.
        /// </summary>
        public bool isHDX(string deviceIp)
        {
            LogManager.DebugMethodEnter();
            bool answers = false;
            using (TcpClient client = Connect(deviceIp))
            {
                answers = client != null;
            }
            LogManager.DebugMethodExit();
            return answers;
        }

        /// <summary>
        /// A client connected to the control port, or null when it does not answer in time.
        /// </summary>
        private TcpClient Connect(string deviceIp)
        {
            TcpClient client = new TcpClient();
            try
            {
                if (client.ConnectAsync(deviceIp, CONTROL_PORT).Wait(CONNECT_TIMEOUT_MS))
                {
                    return client;
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
            client.Close();
            return null;
        }
    }
}
