using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RealPresenceContent.Model.Hendrix;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// Listens to HendrixManager.HendrixDetected first, then starts a pano and a legacy room
    /// sending their beacons, so no detection is missed. BeaconEngine finds iBeaconScanDll.dll in
    /// the tests' folder, the application folder here. Each address is handled
    /// once in 120 s, so before the rooms start a query that reaches no room sets
    /// LastHttpErrCode back to OK: only this legacy room's beacon can make it NotFound again.
    /// </summary>
    public sealed class DiscoveryFixture : IDisposable
    {
        public const string Pano = "127.0.6.2";
        public const string Legacy = "127.0.6.3";

        private readonly List<HendrixInfo> m_detected = new List<HendrixInfo>();
        private readonly Rooms m_rooms;

        public DiscoveryFixture()
        {
            TestHost.Context.HendrixManager.HendrixDetected += OnHendrixDetected;
            Assert.Null(TestHost.Context.HendrixManager.GetHendrixInfo(Legacy));
            Assert.Equal(HttpStatusCode.OK, TestHost.Context.HendrixManager.LastHttpErrCode);
            m_rooms = new Rooms();
        }

        /// <summary>
        /// Waits (bounded) for a HendrixDetected that lists the room at this address.
        /// </summary>
        public HendrixInfo WaitForRoom(string ip)
        {
            HendrixInfo room = null;
            TestHost.WaitUntil(() =>
            {
                lock (m_detected)
                {
                    room = m_detected.LastOrDefault(r => r.IpAddress == ip);
                }
                return room != null;
            }, 15);
            return room;
        }

        public bool WasDetected(string ip)
        {
            lock (m_detected)
            {
                return m_detected.Any(r => r.IpAddress == ip);
            }
        }

        public void Dispose()
        {
            TestHost.Context.HendrixManager.HendrixDetected -= OnHendrixDetected;
            m_rooms.Dispose();
        }

        private void OnHendrixDetected(object sender, HendrixListEventArgs e)
        {
            lock (m_detected)
            {
                m_detected.AddRange(e.HendrixList);
            }
        }

        private sealed class Rooms : RoomDeviceFixture
        {
            public Rooms()
                : base("--beacons", "pano:" + Pano + ":Board", "legacy:" + Legacy + ":Lab")
            {
            }
        }
    }

    /// <summary>
    /// Finding rooms by their beacons through ModuleContext's HendrixManager.
    /// </summary>
    public class DiscoveryTests : IClassFixture<DiscoveryFixture>
    {
        private readonly DiscoveryFixture m_rooms;

        public DiscoveryTests(DiscoveryFixture rooms)
        {
            m_rooms = rooms;
        }

        [Fact]
        public void PanoRoomsBeaconEndsInHendrixDetectedWithThatRoom()
        {
            HendrixInfo room = m_rooms.WaitForRoom(DiscoveryFixture.Pano);

            Assert.NotNull(room);
            Assert.Equal("Board", room.Name);
            Assert.Equal(DeviceType.DEVICE_HENDRIX, room.Type);
            Assert.True(room.IsPanoDevice);
            Assert.Equal(-60, room.Rssi);
        }

        [Fact]
        public void LegacyRoomsPlainAddressBeaconIsQueriedAndNotListed()
        {
            IHendrixManager hendrix = TestHost.Context.HendrixManager;
            // The legacy beacon follows the pano one; its query answers 404.
            Assert.NotNull(m_rooms.WaitForRoom(DiscoveryFixture.Pano));
            Assert.True(TestHost.WaitUntil(() => hendrix.LastHttpErrCode == HttpStatusCode.NotFound, 15), "legacy room not queried");

            Assert.False(m_rooms.WasDetected(DiscoveryFixture.Legacy));
            Assert.DoesNotContain(hendrix.DectedHendixInfoList, r => r.IpAddress == DiscoveryFixture.Legacy);
        }
    }
}
