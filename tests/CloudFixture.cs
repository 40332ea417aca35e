using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// Runs the cloud stand-in (stubs/Cloud) on 127.0.0.1:18080, the address tests/App.config
    /// gives the program, with two locations: one with a PIN and one without.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        public const string PinLocation = "loc-pin";
        public const string Pin = "2468";
        public const string PinMaster = "dev-pin";
        public const int PinLocator = 4001;
        public const string OpenLocation = "loc-open";
        public const string OpenMaster = "dev-open";
        public const string NewestVersion = "2.1.0";

        private readonly Process m_process;
        private readonly List<string> m_lines = new List<string>();
        private readonly ManualResetEventSlim m_ready = new ManualResetEventSlim();

        public CloudFixture()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = new DirectoryInfo(baseDir).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "..", "stubs", "Cloud", "bin", configuration, "net48", "Cloud.exe"));
            // Index 5 (PinMaster) and index 7 (OpenMaster) appear twice: once as a location's
            // master and once as a device mapped to 127.0.0.1. Only the first location is given a
            // pin.
            string args = string.Format("\"{0}\" --port 18080 --version {1} location:{2}:Pin_Room:locator={3}:pin={4}:master={5} " +
                "location:{6}:Open_Room:locator=4002:master={7} device:{5}:127.0.0.1 device:{7}:127.0.0.1",
                exe, NewestVersion, PinLocation, PinLocator, Pin, PinMaster, OpenLocation, OpenMaster);
            m_process = new Process();
            m_process.StartInfo = new ProcessStartInfo("mono", args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            m_process.OutputDataReceived += (s, e) =>
            {
                // Null data marks the end of the output stream, so it is not recorded.
                if (e.Data == null) return;
                lock (m_lines) m_lines.Add(e.Data);
                if (e.Data == "READY") m_ready.Set();
            };
            m_process.Start();
            m_process.BeginOutputReadLine();
            // A constructor that throws leaves no object for anyone to dispose, so the process is
            // stopped here before throwing.
            if (!m_ready.Wait(TimeSpan.FromSeconds(20)))
            {
                Dispose();
                throw new InvalidOperationException("the cloud stand-in did not get ready");
            }
        }

        /// <summary>
        /// The stand-in's "USAGE type action count duration" lines so far, one per uploaded record.
        /// </summary>
        public string[] UsageLines
        {
            get { lock (m_lines) return m_lines.Where(l => l.StartsWith("USAGE ")).ToArray(); }
        }

        /// <summary>
        /// A command on the stand-in's stdin, such as "end LOCATIONID".
        /// </summary>
        public void Send(string command)
        {
            m_process.StandardInput.WriteLine(command);
            m_process.StandardInput.Flush();
        }

        public void Dispose()
        {
            // Writing "quit" throws IOException once the process has exited and its stdin is
            // closed; the wait and kill below still run.
            try
            {
                Send("quit");
            }
            catch (IOException)
            {
            }
            if (!m_process.WaitForExit(3000))
            {
                m_process.Kill();
            }
            m_process.Dispose();
        }
    }
}
