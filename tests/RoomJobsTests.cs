/*
 * Queries the rooms started by RoomJobsRooms through HendrixManager, LegacyManager and
 * GsHdxDeviceManager. It also drives a pano room's layout, session and PIN over REST. Tests that
 * need content on screen open a PlayingLaptop, which speaks the line protocol on port 3232 and
 * keeps panel vclan1 shown for its using block. Each call is also made with a wrong PIN, another
 * kind of room or an address where nothing listens, to check what it then returns. LastHttpErrCode
 * holds the status of the latest query, so it is read right after the call it belongs to.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.Legacy;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// The rooms of the room-job tests.
    /// </summary>
    public class RoomJobsRooms : RoomDeviceFixture
    {
        /// <summary>
        /// The Blue Room settings supply the values checked below: PIN 1234, version 2.1.0 and
        /// locator 77. 1111 is the PIN room's starting PIN, which TriggerPin replaces.
        /// </summary>
        public RoomJobsRooms()
            : base("pano:127.0.3.1:Blue Room:pin=1234:version=2.1.0:location=loc-31:locator=77:service=true",
                "pano:127.0.3.2:Pin Room:pin=1111",
                "legacy:127.0.3.3:Legacy Room",
                "hdx:127.0.3.4:Hdx Room")
        {
        }
    }

    /// <summary>
    /// Asking rooms about themselves and driving their layout over REST, through ModuleContext's
    /// managers.
    /// </summary>
    public class RoomJobsTests : IClassFixture<RoomJobsRooms>
    {
        private const string Pano = "127.0.3.1";
        private const string PinRoom = "127.0.3.2";
        private const string Legacy = "127.0.3.3";
        private const string Hdx = "127.0.3.4";
        /// <summary>
        /// Nothing listens here.
        /// </summary>
        private const string Silent = "127.0.3.9";
        private const string Pin = "1234";

        /// <summary>
        /// Kept for NextPin, which reads the PINs the room process prints.
        /// </summary>
        private readonly RoomJobsRooms m_rooms;

        public RoomJobsTests(RoomJobsRooms rooms)
        {
            m_rooms = rooms;
        }

        private static IHendrixManager Hendrix
        {
            get { return TestHost.Context.HendrixManager; }
        }

        [Fact]
        public void GetHendrixInfoReadsAPanoRoom()
        {
            HendrixInfo info = Hendrix.GetHendrixInfo(Pano);
            Assert.True(info.IsPanoDevice);
            Assert.Equal(DeviceType.DEVICE_HENDRIX, info.Type);
            Assert.Equal("Blue Room", info.Name);
            Assert.True(info.pinRequired);
            // A pano room's info carries pinRequired and the locator id from its settings, and a
            // successful query leaves LastHttpErrCode at OK.
            Assert.Equal(77, info.Data.locatorId);
            Assert.Equal(HttpStatusCode.OK, Hendrix.LastHttpErrCode);
        }

        [Fact]
        public void GetHendrixInfoGivesNullAndTheStatusOfARoomOfAnotherKind()
        {
            // A legacy room answers the pano query with 404, so the method returns null and
            // LastHttpErrCode reads NotFound.
            Assert.Null(Hendrix.GetHendrixInfo(Legacy));
            Assert.Equal(HttpStatusCode.NotFound, Hendrix.LastHttpErrCode);
        }

        [Fact]
        public void AsyncGetHendrixInfoHandsTheRoomToTheCallback()
        {
            HendrixInfo got = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The callback runs on another thread, so the test waits at most five seconds on
                // the event before reading got.
                Hendrix.AsyncGetHendrixInfo(Pano, info => { got = info; done.Set(); });
                Assert.True(done.Wait(5000));
            }
            Assert.Equal("Blue Room", got.Name);
        }

        [Fact]
        public void TriggerPinShowsAFreshPinThatReplacesTheOldOne()
        {
            // NextPin calls TriggerPin and returns the PIN printed after it; the old 1111 must
            // then be refused, which shows as null.
            string pin = m_rooms.NextPin(PinRoom, () => Hendrix.TriggerPin(PinRoom));
            Assert.NotNull(Hendrix.GetContentLayoutState(PinRoom, null, PanelViewState.allState, pin));
            Assert.Null(Hendrix.GetContentLayoutState(PinRoom, null, PanelViewState.allState, "1111"));
        }

        [Fact]
        public void GetContentLayoutStateFiltersByIdAndStateAndNeedsThePin()
        {
            using (new PlayingLaptop(Pano, Pin))
            {
                // Filtering by vclan1 and onstage yields exactly the laptop's panel, and a fresh
                // panel is not restorable.
                var panel = Assert.Single(Hendrix.GetContentLayoutState(Pano, "vclan1", PanelViewState.onstage, Pin).panels);
                Assert.Equal("vclan1", panel.panelId);
                Assert.Equal(PanelViewState.onstage, panel.State);
                Assert.False(panel.restorable);
                // No panel is minimized, which gives an empty list; a wrong PIN gives null, not an
                // empty list.
                Assert.Empty(Hendrix.GetContentLayoutState(Pano, null, PanelViewState.minimized, Pin).panels);
                Assert.Null(Hendrix.GetContentLayoutState(Pano, null, PanelViewState.allState, "9999"));
            }
        }

        [Fact]
        public void SetContentLayoutStateAppliesTheActionOnlyWithThePin()
        {
            using (new PlayingLaptop(Pano, Pin))
            {
                // A wrong PIN raises no exception here, so only the unchanged panel shows that the
                // action was refused.
                Hendrix.SetContentLayoutState(Pano, new[] { "vclan1" }, PanelActions.MAXIMIZE_TO_FULL_SCREEN, "9999");
                Assert.False(LocalPanel().restorable);
                Hendrix.SetContentLayoutState(Pano, new[] { "vclan1" }, PanelActions.MAXIMIZE_TO_FULL_SCREEN, Pin);
                Assert.True(LocalPanel().restorable);
                Hendrix.SetContentLayoutState(Pano, new[] { "vclan1" }, PanelActions.MINIMIZE_TO_TRAY, Pin);
                Assert.Equal(PanelViewState.minimized, LocalPanel().State);
            }
        }

        [Fact]
        public void GetHendrixCurrentVersionGivesTheRoomsVersion()
        {
            Assert.Equal("2.1.0", Hendrix.GetHendrixCurrentVersion(Pano));
        }

        [Fact]
        public void EndSessionEndsItOnlyWithThePin()
        {
            using (new PlayingLaptop(Pano, Pin))
            {
                HttpStatusCode status;
                // A wrong PIN gives false with 401 and leaves the session running.
                Assert.False(Hendrix.EndSession(Pano, "9999", out status));
                Assert.Equal(HttpStatusCode.Unauthorized, status);
                Assert.True(Hendrix.GetHendrixInfo(Pano).Data.inSession);

                // The right PIN gives 204, ends the session and clears every panel.
                Assert.True(Hendrix.EndSession(Pano, Pin, out status));
                Assert.Equal(HttpStatusCode.NoContent, status);
                Assert.False(Hendrix.GetHendrixInfo(Pano).Data.inSession);
                Assert.Empty(Hendrix.GetContentLayoutState(Pano, null, PanelViewState.allState, Pin).panels);
            }
        }

        [Fact]
        public void ContentSavingIsAvailableOnlyWhileContentIsShownAndWithThePin()
        {
            // Without content on screen the flag is false, even with the right PIN.
            Assert.False(Hendrix.GetPanoContentSavingAvailableFlag(Pano, Pin));
            using (new PlayingLaptop(Pano, Pin))
            {
                Assert.True(Hendrix.GetPanoContentSavingAvailableFlag(Pano, Pin));
                Assert.False(Hendrix.GetPanoContentSavingAvailableFlag(Pano, "9999"));
            }
        }

        [Fact]
        public void GetLegacySystemInfoReadsALegacyRoomAndGivesNullFor404()
        {
            LegacyRestData data = TestHost.Context.LegacyManager.GetLegacySystemInfo(Legacy);
            Assert.Equal("Legacy Room", data.systemName);
            Assert.Equal("up", data.lanStatus.state);
            // A pano room answers the legacy query with 404, which gives null.
            Assert.Null(TestHost.Context.LegacyManager.GetLegacySystemInfo(Pano));
        }

        [Fact]
        public void GetSystemNameAsksTheHdxControlPort()
        {
            IGsHdxDeviceManager hdx = TestHost.Context.GsHdxDeviceManager;
            Assert.Equal("Hdx Room", hdx.GetSystemName(Hdx));
            Assert.True(hdx.isHDX(Hdx));
            // For a room that is not HDX the name is empty rather than null, and isHDX is false.
            Assert.Equal(string.Empty, hdx.GetSystemName(Pano));
            Assert.False(hdx.isHDX(Pano));
        }

        [Fact]
        public void ARoomThatDoesNotAnswerGivesNothing()
        {
            HttpStatusCode status;
            Assert.Null(Hendrix.GetHendrixInfo(Silent));
            // LastHttpErrCode reads OK after a room that never answers, so it alone cannot tell a
            // silent address from a found room.
            Assert.Equal(HttpStatusCode.OK, Hendrix.LastHttpErrCode);
            Assert.Null(Hendrix.GetHendrixCurrentVersion(Silent));
            Assert.Null(Hendrix.GetContentLayoutState(Silent, null, PanelViewState.allState, Pin));
            Assert.False(Hendrix.EndSession(Silent, Pin, out status));
            // EndSession reports BadRequest as the status when no answer comes.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.False(Hendrix.GetPanoContentSavingAvailableFlag(Silent, Pin));
            Assert.Null(TestHost.Context.LegacyManager.GetLegacySystemInfo(Silent));
        }

        private static StateChangedPanelView_NewVersion LocalPanel()
        {
            // Assert.Single fails unless the pano room shows exactly one vclan1 panel.
            return Assert.Single(Hendrix.GetContentLayoutState(Pano, "vclan1", PanelViewState.allState, Pin).panels);
        }

        /// <summary>
        /// A laptop on the room-connection line protocol that plays local content, so that the
        /// room shows panel vclan1 until the laptop disconnects.
        /// </summary>
        private sealed class PlayingLaptop : IDisposable
        {
            private readonly TcpClient m_client = new TcpClient();
            private readonly StreamReader m_reader;
            private readonly StreamWriter m_writer;

            public PlayingLaptop(string ip, string password)
            {
                m_client.Connect(ip, 3232);
                // Reads time out after five seconds, so a room that never answers fails the test
                // instead of hanging it.
                m_client.ReceiveTimeout = 5000;
                m_reader = new StreamReader(m_client.GetStream());
                // The room reads line by line, so each line ends in \n and is flushed at once.
                m_writer = new StreamWriter(m_client.GetStream()) { NewLine = "\n", AutoFlush = true };
                // CONNECT carries name, password and 2 separated by tabs; START 0 0 then asks to
                // play, and both answers are checked before the panel is relied on.
                Assert.StartsWith("CONNECTED", Ask("CONNECT\ttests\t" + password + "\t2"));
                Assert.Equal("PLAYING", Ask("START\t0\t0"));
            }

            private string Ask(string line)
            {
                // Each command gets exactly one answer line, read before the next command is sent.
                m_writer.WriteLine(line);
                return m_reader.ReadLine();
            }

            public void Dispose()
            {
                try
                {
                    // Waits for the room's answer, so that the room has forgotten the laptop.
                    Ask("DISCONNECT");
                }
                catch (IOException)
                {
                    // the room ended the session and closed the socket
                }
                // Close runs even after the room has closed the socket itself.
                m_client.Close();
            }
        }
    }
}
