/*
 * Drives iBeaconScanDll end to end. Each test points a scanner or watcher at its own UDP port
 * through BLE_RADIO_PORT, then sends hand-built advertisement datagrams or radio commands to that
 * port on loopback. Raised events are collected in blocking collections, which the assertions
 * drain with a five-second timeout. Scanners are started before anything is sent and stopped in
 * finally blocks, so a failed assertion leaves no scan running; the radio test turns the radio
 * back on before it ends.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using iBeaconScanDll;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// iBeaconScanDll over the BLE radio stand-in, on a port of its own, so that RADIO OFF here
    /// does not stop the program's own scanning.
    /// </summary>
    public class iBeaconScanDllTests
    {
        /// <summary>
        /// Every datagram from Send goes to this port, so it must match what OnOwnPort puts in
        /// BLE_RADIO_PORT.
        /// </summary>
        private const int Port = 45466;
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        /// <summary>
        /// 23 bytes in all: two leading bytes, the 16 Guid bytes in ToByteArray order (first three
        /// fields little-endian), then five more; tests compare PayloadData against it byte for
        /// byte.
        /// </summary>
        private static readonly byte[] IpBeacon = new byte[] { 0x02, 0x15 }
            .Concat(new Guid("9347a518-755c-ae49-af6d-3edda84dffc3").ToByteArray())
            .Concat(new byte[] { 1, 2, 3, 4, 0xC5 }).ToArray();
        private static readonly byte[] PlainBeacon = { 0x09, 0x06, 0x03, 0xCB, 127, 0, 6, 9 };

        private static void OnOwnPort(Action open)
        {
            // The previous value is restored in finally, so Initialize sees Port only while open
            // runs; a saved null removes the variable again.
            string saved = Environment.GetEnvironmentVariable("BLE_RADIO_PORT");
            Environment.SetEnvironmentVariable("BLE_RADIO_PORT", Port.ToString());
            try { open(); }
            finally { Environment.SetEnvironmentVariable("BLE_RADIO_PORT", saved); }
        }

        private static void Send(byte[] datagram)
        {
            using (UdpClient client = new UdpClient())
            {
                client.Send(datagram, datagram.Length, "127.0.0.1", Port);
            }
        }

        private static void Send(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// One advertisement: address, RSSI -60, the local name (if any), one manufacturer section.
        /// </summary>
        private static void SendAdvertisement(byte address, string name, ushort companyId, byte[] data)
        {
            // Five zero bytes and the address byte, then the RSSI as one signed byte, so -60 is
            // sent as 0xC4.
            byte[] head = { 0, 0, 0, 0, 0, address, unchecked((byte)-60) };
            // A section's length byte counts its type byte plus its content, so "Board" gives 6,
            // 0x09 and five name bytes; a null name sends no section, which the scanner reports as
            // an empty Name.
            byte[] nameSection = name == null ? new byte[0]
                : new byte[] { (byte)(name.Length + 1), 0x09 }.Concat(Encoding.UTF8.GetBytes(name)).ToArray();
            // The length counts 0xFF, the two company bytes and data, so for IpBeacon it is 26;
            // the company ID goes low byte first, so 0x004C is sent as 0x4C, 0x00.
            byte[] section = new byte[] { (byte)(data.Length + 3), 0xFF, (byte)companyId, (byte)(companyId >> 8) }.Concat(data).ToArray();
            Send(head.Concat(nameSection).Concat(section).ToArray());
        }

        private static iBeaconScanner StartScanner(BlockingCollection<iBeaconDetectedEventArgs> detected)
        {
            iBeaconScanner scanner = new iBeaconScanner();
            // The handler is attached before Initialize and StartScanAsync so that no detection
            // can be missed.
            scanner.iBeaconDetected += (sender, e) => detected.Add(e);
            OnOwnPort(() => scanner.Initialize());
            scanner.StartScanAsync();
            return scanner;
        }

        private static iBeaconDetectedEventArgs Next(BlockingCollection<iBeaconDetectedEventArgs> detected)
        {
            iBeaconDetectedEventArgs e;
            // Fails the test with a message if nothing arrives within Wait, rather than blocking
            // forever.
            Assert.True(detected.TryTake(out e, Wait), "no beacon detected");
            return e;
        }

        [Fact]
        public void IBeaconSectionReachesDetectedWithNameAndPayload()
        {
            var detected = new BlockingCollection<iBeaconDetectedEventArgs>();
            iBeaconScanner scanner = StartScanner(detected);
            try
            {
                SendAdvertisement(1, "Board", 0x004C, IpBeacon);

                iBeaconDetectedEventArgs e = Next(detected);
                Assert.Equal("Board", e.Name);
                Assert.Equal(-60, e.Rssi);
                Assert.Equal(IpBeacon, e.PayloadData);
            }
            finally
            {
                scanner.StopScanAsync();
            }
        }

        [Fact]
        public void OnlyFullSectionsOfTheSetCompanyAreReported()
        {
            var detected = new BlockingCollection<iBeaconDetectedEventArgs>();
            iBeaconScanner scanner = StartScanner(detected);
            try
            {
                // Another company, then a section shorter than four bytes: neither is reported
                // before the plain beacon sent after them.
                SendAdvertisement(2, null, 0x0075, PlainBeacon);
                SendAdvertisement(2, null, 0x004C, new byte[] { 0x09, 0x06 });
                SendAdvertisement(2, null, 0x004C, PlainBeacon);
                iBeaconDetectedEventArgs e = Next(detected);
                Assert.Equal(PlainBeacon, e.PayloadData);
                Assert.Equal(string.Empty, e.Name);

                // After the change, the 0x004C beacon is skipped, so the next detection must be
                // the 0x0075 one sent after it.
                scanner.SetCompanyID(0x0075);
                SendAdvertisement(2, null, 0x004C, IpBeacon);
                SendAdvertisement(2, null, 0x0075, PlainBeacon);
                Assert.Equal(PlainBeacon, Next(detected).PayloadData);
            }
            finally
            {
                scanner.StopScanAsync();
            }
        }

        [Fact]
        public void RadioOffStopsScanningAndBluetoothWatcherReportsTheChange()
        {
            var states = new BlockingCollection<bool>();
            BluetoothWatcher watcher = new BluetoothWatcher();
            watcher.BluetoothStateChanged += (sender, e) => states.Add(e.IsBluetoothOn);
            // The watcher uses the same port as the scanner, so one RADIO OFF datagram reaches
            // both.
            OnOwnPort(watcher.Initialize);
            var turnedOff = new BlockingCollection<EventArgs>();
            iBeaconScanner scanner = StartScanner(new BlockingCollection<iBeaconDetectedEventArgs>());
            scanner.BluetoothTurnedOff += (sender, e) => turnedOff.Add(e);
            Assert.True(watcher.IsBluetoothOn());
            Assert.True(scanner.IsRunning());
            bool on;
            try
            {
                Send("RADIO OFF");

                Assert.True(turnedOff.TryTake(out _, Wait), "BluetoothTurnedOff not raised");
                Assert.False(scanner.IsRunning());
                Assert.True(states.TryTake(out on, Wait) && !on, "no change to off");
                Assert.False(watcher.IsBluetoothOn());
            }
            finally
            {
                // Sent in finally so the radio is on again for later tests even when an assertion
                // above fails.
                Send("RADIO ON");
            }
            Assert.True(states.TryTake(out on, Wait) && on, "no change to on");
            // Scanning stopped by RADIO OFF can be started again once the radio is back on.
            scanner.StartScanAsync();
            Assert.True(scanner.IsRunning());
            scanner.StopScanAsync();
        }
    }
}
