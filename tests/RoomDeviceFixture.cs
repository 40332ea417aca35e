using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// Runs the room-device stand-in (stubs/RoomDevice) under Mono with the given rooms, each
    /// "kind:ip:name[:key=value]...", for as long as the fixture lives. A test class uses it
    /// through a subclass whose parameterless constructor names its rooms.
    /// </summary>
    public abstract class RoomDeviceFixture : IDisposable
    {
        private static readonly TimeSpan ReadyWait = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan PinWait = TimeSpan.FromSeconds(10);

        private readonly Process m_process;
        private readonly ManualResetEventSlim m_ready = new ManualResetEventSlim(false);
        private readonly List<KeyValuePair<string, string>> m_pins = new List<KeyValuePair<string, string>>();

        protected RoomDeviceFixture(params string[] rooms)
        {
            string arguments = string.Join(" ", new[] { ExePath() }.Concat(rooms).Select(a => "\"" + a + "\""));
            m_process = Process.Start(new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            m_process.OutputDataReceived += (sender, e) => OnLine(e.Data);
            m_process.BeginOutputReadLine();
            Stopwatch waited = Stopwatch.StartNew();
            while (!m_ready.Wait(100))
            {
                if (m_process.HasExited || waited.Elapsed > ReadyWait)
                {
                    Dispose();
                    throw new InvalidOperationException("the room-device stand-in did not print READY: " + arguments);
                }
            }
        }

        /// <summary>
        /// The PIN the room at this address showed last, or null when it showed none.
        /// </summary>
        public string LatestPin(string ip)
        {
            lock (m_pins)
            {
                return m_pins.Where(p => p.Key == ip).Select(p => p.Value).LastOrDefault();
            }
        }

        /// <summary>
        /// Runs trigger, then waits (bounded) for the room at this address to show a new PIN.
        /// </summary>
        public string NextPin(string ip, Action trigger)
        {
            int before = PinCount(ip);
            trigger();
            Stopwatch waited = Stopwatch.StartNew();
            while (PinCount(ip) == before && waited.Elapsed < PinWait)
            {
                Thread.Sleep(20);
            }
            return PinCount(ip) == before ? null : LatestPin(ip);
        }

        public void Dispose()
        {
            try
            {
                m_process.Kill();
                m_process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
                // already exited
            }
            m_process.Dispose();
        }

        private int PinCount(string ip)
        {
            lock (m_pins)
            {
                return m_pins.Count(p => p.Key == ip);
            }
        }

        private void OnLine(string line)
        {
            if (line == "READY")
            {
                m_ready.Set();
            }
            else if (line != null && line.StartsWith("PIN "))
            {
                string[] fields = line.Split(' ');
                lock (m_pins)
                {
                    m_pins.Add(new KeyValuePair<string, string>(fields[1], fields[2]));
                }
            }
        }

        /// <summary>
        /// The stand-in built beside the tests: tests/bin/CONFIG/net48 -> stubs/RoomDevice/bin/CONFIG/net48.
        /// </summary>
        private static string ExePath()
        {
            DirectoryInfo dir = new FileInfo(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath).Directory;
            string configuration = dir.Parent.Name;
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "RealPresenceContent.slnx")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "RoomDevice", "bin", configuration, "net48", "RoomDevice.exe");
        }
    }
}
