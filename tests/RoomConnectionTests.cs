/*
 * Drives pairing, content sharing and layout changes against the rooms that RoomConnectionRooms
 * starts. Calls go through LocalPairManager, the shared SmartPairingManager, SharingManager and
 * the address view model. All tests act on one SmartPairingManager and one set of rooms. For that
 * reason the constructor disconnects before each test, and every test detaches the handlers it
 * attaches. Pairing results come back as PairError values, while the connection library reports
 * its own errors as PPCIPError through events. Rooms answer on other threads, so most checks poll
 * with a bounded wait.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using RealPresenceContent.ViewModel;
using RealPresenceContent.ViewModel.PPCIP;
using Xunit;
using PairError = RealPresenceContent.ServiceEngine.PPCIPError;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// The rooms of the connection tests.
    /// </summary>
    public class RoomConnectionRooms : RoomDeviceFixture
    {
        /// <summary>
        /// Each argument is kind:address:name with optional key=value settings: the PIN room needs
        /// 2468 and the legacy room the password secret.
        /// </summary>
        public RoomConnectionRooms()
            : base("pano:127.0.5.1:Open Room",
                "pano:127.0.5.2:Pin Room:pin=2468",
                "legacy:127.0.5.3:Legacy Room:password=secret",
                "pano:127.0.5.4:Busy Room")
        {
        }
    }

    /// <summary>
    /// Pairing, sharing and the room's layout through the room-connection library stand-in, with
    /// ModuleContext's managers and the connection managers as the program joins them.
    /// </summary>
    public class RoomConnectionTests : IClassFixture<RoomConnectionRooms>
    {
        private const string OpenRoom = "127.0.5.1";
        private const string PinRoom = "127.0.5.2";
        private const string Legacy = "127.0.5.3";
        private const string Busy = "127.0.5.4";
        /// <summary>
        /// Nothing listens here.
        /// </summary>
        private const string Silent = "127.0.5.9";
        /// <summary>
        /// Used only by the cancel test, which starts a listener here that accepts connections but
        /// never answers.
        /// </summary>
        private const string Slow = "127.0.5.8";
        private const string Pin = "2468";

        public RoomConnectionTests(RoomConnectionRooms rooms)
        {
            // Each test starts with no connection.
            Connection.Disconnect();
            // The wait is bounded at ten seconds, so a connection left stuck by one test makes
            // every later test fail here instead of hanging.
            WaitUntil(() => Connection.ConnectionStatus == RoomDeviceConnectionStatus.Disconnected);
        }

        private static SmartPairingManager Connection
        {
            get { return SmartPairingManager.SharedInstance(); }
        }

        private static IHendrixManager Hendrix
        {
            get { return TestHost.Context.HendrixManager; }
        }

        private static PairError Pair(string ip, string password, DEVICE_TYPE deviceType)
        {
            // Every pairing uses the user name tester; password carries the PIN for pano rooms and
            // the room password for legacy rooms.
            return TestHost.Context.LocalPairManager.Pair(ip, "tester", password, deviceType);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Asserts instead of returning, so a condition not met within ten seconds fails the
            // test at this point.
            Assert.True(TestHost.WaitUntil(condition, 10));
        }

        [Fact]
        public void PairWithAPanoWithoutPin()
        {
            // Taken before pairing so the recorded local pair start time can be shown to fall
            // within this test.
            DateTime start = DateTime.Now;
            // An empty password is enough for the room without a PIN, and Connected is read right
            // after Pair returns, so the connection is up by then.
            Assert.Equal(PairError.PPCIP_ERROR_NONE, Pair(OpenRoom, "", DEVICE_TYPE.HENDRIX));
            Assert.Equal(RoomDeviceConnectionStatus.Connected, Connection.ConnectionStatus);
            Assert.Equal("Open Room", Connection.CurrentConnectItem.DeviceName);
            Assert.Equal("2.0.0", Connection.CurrentConnectItem.DeviceVersion);
            Assert.Equal(PPCIP_COMMUNICATION_MODE.PPCIP_COMMUNICATION_IP, Connection.LastCommunicationMode);
            Assert.True(TestHost.Context.DataCollectionInfoManager.localPairStartTime >= start);
            // Pairing also puts the room in a session, as its REST state read through
            // HendrixManager shows.
            Assert.True(Hendrix.GetHendrixInfo(OpenRoom).Data.inSession);
        }

        [Fact]
        public void PairWithAPinRoomTakesOnlyItsPinAndAsksForOneWhenNoneIsGiven()
        {
            int asked = 0;
            PPCIPError? refused = null;
            EventHandler<RoomDeviceConnectionAuthenticationEventArgs> ask = (s, e) => asked++;
            EventHandler<RoomDeviceConnectErrorEventArgs> refuse = (s, e) => refused = e.Error;
            // Both handlers stay attached only inside the try, so no later test sees them fire.
            Connection.PPCIP.RoomDeviceConnectionAuthenticationChanged += ask;
            Connection.PPCIP.RoomDeviceConnectErrored += refuse;
            try
            {
                // With no PIN given, the library asks for one through the authentication event and
                // raises no connect error, yet Pair still returns INVALID_PASSWORD.
                Assert.Equal(PairError.PPCIP_ERROR_INVALID_PASSWORD, Pair(PinRoom, "", DEVICE_TYPE.HENDRIX));
                Assert.Equal(1, asked);
                Assert.Null(refused);

                // A wrong PIN instead raises the connect error with ppcipErrorInvalidPassword and
                // leaves the connection down.
                Assert.Equal(PairError.PPCIP_ERROR_INVALID_PASSWORD, Pair(PinRoom, "1357", DEVICE_TYPE.HENDRIX));
                Assert.Equal(PPCIPError.ppcipErrorInvalidPassword, refused);
                Assert.Equal(RoomDeviceConnectionStatus.Disconnected, Connection.ConnectionStatus);
            }
            finally
            {
                Connection.PPCIP.RoomDeviceConnectionAuthenticationChanged -= ask;
                Connection.PPCIP.RoomDeviceConnectErrored -= refuse;
            }

            // The right PIN connects and is kept on the current item.
            Assert.Equal(PairError.PPCIP_ERROR_NONE, Pair(PinRoom, Pin, DEVICE_TYPE.HENDRIX));
            Assert.Equal(Pin, Connection.CurrentConnectItem.PPCIPPassword);
        }

        [Fact]
        public void PairWithARoomAnotherLaptopUsesIsRefusedAsBusy()
        {
            using (TcpClient other = new TcpClient())
            {
                other.Connect(IPAddress.Parse(Busy), 3232);
                StreamWriter writer = new StreamWriter(other.GetStream()) { NewLine = "\n", AutoFlush = true };
                // A second client takes the room first over the line protocol: CONNECT with a
                // name, an empty password and 2, separated by tabs, answered by a CONNECTED line.
                writer.WriteLine("CONNECT\tother\t\t2");
                Assert.StartsWith("CONNECTED", new StreamReader(other.GetStream()).ReadLine());

                // While that client holds the room, pairing must give FAREND_BUSY; the using block
                // releases the room before the next test.
                Assert.Equal(PairError.PPCIP_ERROR_FAREND_BUSY, Pair(Busy, "", DEVICE_TYPE.HENDRIX));
            }
        }

        [Fact]
        public void PairWithALegacyRoomNeedsItsPassword()
        {
            // A legacy room is paired with DEVICE_TYPE.LEGACY and refuses an empty password.
            Assert.Equal(PairError.PPCIP_ERROR_INVALID_PASSWORD, Pair(Legacy, "", DEVICE_TYPE.LEGACY));
            Assert.Equal(PairError.PPCIP_ERROR_NONE, Pair(Legacy, "secret", DEVICE_TYPE.LEGACY));
            Assert.Equal("Legacy Room", Connection.CurrentConnectItem.DeviceName);
            // Unlike a pano room, the legacy room reports no version.
            Assert.Null(Connection.CurrentConnectItem.DeviceVersion);
        }

        [Fact]
        public void NoRoomListeningFailsToConnectAlsoInTheBackground()
        {
            // Nothing accepts on the silent address, so the synchronous pairing fails with
            // CONNECTION_FAILED.
            Assert.Equal(PairError.PPCIP_ERROR_CONNECTION_FAILED, Pair(Silent, "", DEVICE_TYPE.LEGACY));

            PairError? completed = null;
            EventHandler<ServiceEngine.PPCIPErrorEventArgs> done = (s, e) => completed = e.Result;
            // StartPair returns at once and reports only through PairCompleted, so the handler
            // must be attached before the call.
            TestHost.Context.LocalPairManager.PairCompleted += done;
            try
            {
                TestHost.Context.LocalPairManager.StartPair(Silent, "tester", "", DEVICE_TYPE.LEGACY);
                // completed stays null until the event fires; the background attempt must end with
                // the same error as the synchronous one.
                WaitUntil(() => completed != null);
                Assert.Equal(PairError.PPCIP_ERROR_CONNECTION_FAILED, completed);
            }
            finally
            {
                TestHost.Context.LocalPairManager.PairCompleted -= done;
            }
        }

        [Fact]
        public void CancellingACommandLinePairingDropsTheAttempt()
        {
            // A room that takes the connection but has not answered yet.
            TcpListener slowRoom = new TcpListener(IPAddress.Parse(Slow), 3232);
            // The listener completes connections but never sends a line, which holds the pairing
            // in Connecting.
            slowRoom.Start();
            // The library reports the dropped attempt a moment later; the next test's pairing must
            // not take that report for its own.
            bool reported = false;
            EventHandler<RoomDeviceConnectErrorEventArgs> errored = (s, e) => reported = true;
            PPCIPManager.SharedInstance().RoomDeviceConnectErrored += errored;
            try
            {
                PPCIPViewModel addressView = new PPCIPViewModel();
                // AutoPairForCommandLine returns while the attempt is still running, so Connecting
                // can be read here.
                addressView.AutoPairForCommandLine(Slow, "");
                Assert.Equal(RoomDeviceConnectionStatus.Connecting, Connection.ConnectionStatus);
                // CancelPair sets Disconnected at once, while the library's error report comes
                // later.
                addressView.CancelPair();
                Assert.Equal(RoomDeviceConnectionStatus.Disconnected, Connection.ConnectionStatus);
                // Waiting for that report here keeps it from landing in the next test's pairing.
                WaitUntil(() => reported);
            }
            finally
            {
                PPCIPManager.SharedInstance().RoomDeviceConnectErrored -= errored;
                slowRoom.Stop();
            }
        }

        /// <summary>
        /// The address view asks whether the room at the typed address is in a session, for its
        /// End session button, as its text box does.
        /// </summary>
        private static PPCIPViewModel AddressViewAskingAbout(string ip)
        {
            PPCIPViewModel addressView = new PPCIPViewModel();
            // The address is set before the trigger, so the query that the trigger starts asks
            // about this address.
            addressView.PairIpAddress = ip;
            addressView.TriggerInSessionQuery = true;
            return addressView;
        }

        [Fact]
        public void EndSessionFromTheAddressViewEndsOnlyTheRoomOfTheAddressShown()
        {
            new PPCIPViewModel().EndSession();
            Assert.Equal(PairError.PPCIP_ERROR_NONE, Pair(OpenRoom, "", DEVICE_TYPE.HENDRIX));
            PPCIPViewModel addressView = AddressViewAskingAbout(OpenRoom);
            // The query has answered that the paired room is in session before the address
            // changes.
            WaitUntil(() => addressView.IsPanoInSession);

            // With the silent address now shown, EndSession must act on it and not on the room the
            // earlier answer came from, so the paired room stays in session.
            addressView.PairIpAddress = Silent;
            addressView.EndSession();
            Assert.True(Hendrix.GetHendrixInfo(OpenRoom).Data.inSession);
        }

        [Fact]
        public void TheAddressViewDropsTheAnswerForAnAddressNoLongerShown()
        {
            Assert.Equal(PairError.PPCIP_ERROR_NONE, Pair(OpenRoom, "", DEVICE_TYPE.HENDRIX));
            PPCIPViewModel addressView = AddressViewAskingAbout(OpenRoom);
            // The query is under way (it takes tens of milliseconds) when the address is edited.
            Thread.Sleep(1);
            addressView.PairIpAddress = Silent;
            // Three seconds is well beyond the query's time, so an answer still applied to the old
            // address would have shown by then.
            Assert.False(TestHost.WaitUntil(() => addressView.IsPanoInSession, 3));
        }

        [Fact]
        public void GetTrioInfoFailsForRoomsThatDoNotAnswerTheSystemNameQuery()
        {
            // A nonzero result marks failure, and none of these three addresses answers the
            // system-name query.
            Assert.NotEqual(0, Hendrix.GetTrioInfo(OpenRoom));
            Assert.NotEqual(0, Hendrix.GetTrioInfo(Legacy));
            Assert.NotEqual(0, Hendrix.GetTrioInfo(Silent));
        }

        /// <summary>
        /// Pairs with the PIN room, opens its layout control and shares a monitor until the room
        /// has put the panel onstage and named it.
        /// </summary>
        private static MonitorInfo PairAndShareAMonitor()
        {
            Assert.Equal(PairError.PPCIP_ERROR_NONE, Pair(PinRoom, Pin, DEVICE_TYPE.HENDRIX));
            // The layout control is opened only after pairing, and its visibility is checked right
            // away.
            SharingManager.Instance.SetLayoutControlVisibleState();
            Assert.True(SharingManager.Instance.LayoutControlVisible);

            MonitorInfo monitor = new MonitorInfo { MonitorName = "Screen 1", Index = 0 };
            // The same MonitorInfo object is expected back from GetLocalContentSharing, and the
            // room's layout later writes its State.
            SharingManager.Instance.ShareLocalContent(monitor);
            // The Playing status and the panel id vclan1 arrive separately, so each one is waited
            // for.
            WaitUntil(() => Connection.PlayContentStatus == PlayContentStatus.Playing);
            WaitUntil(() => SharingManager.Instance.LocalContentSharingId == "vclan1");
            Assert.Same(monitor, SharingManager.Instance.GetLocalContentSharing());
            Assert.Equal(ContentType.CONTENT_TYPE_MONITOR, Connection.PPCIP.CurrentContentType);
            return monitor;
        }

        /// <summary>
        /// How often sharing a monitor was counted in the usage data.
        /// </summary>
        private static long MonitorShares()
        {
            // Sums Count over the shareLocalMonitor rows. COALESCE turns the NULL that SUM gives
            // when no row matches into 0, so the cast to long does not meet DBNull.
            using (SQLiteConnection connection = SQLiteDBProvider.CreateConnection())
            using (SQLiteCommand command = new SQLiteCommand("SELECT COALESCE(SUM(Count), 0) FROM DataCollectionTable WHERE Action = @action", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@action", "shareLocalMonitor");
                return (long)command.ExecuteScalar();
            }
        }

        [Fact]
        public void SharingAMonitorPlaysItAndFollowsTheRoomsLayout()
        {
            // Read before sharing because the table also holds counts from earlier tests; one
            // share must add exactly one.
            long shares = MonitorShares();
            MonitorInfo monitor = PairAndShareAMonitor();
            Assert.Equal(shares + 1, MonitorShares());
            // The room itself, queried with the PIN, lists vclan1 onstage, matching the state kept
            // on the monitor.
            Assert.Contains(Hendrix.GetContentLayoutState(PinRoom, "vclan1", PanelViewState.onstage, Pin).panels, p => p.panelId == "vclan1");
            Assert.Equal(PanelViewState.onstage, monitor.State);
            // The panel is not restorable until it is maximized.
            Assert.False(TestHost.Context.PanelRestorable);

            LocalFileEventArgs notice = null;
            EventHandler<LocalFileEventArgs> toolbar = (s, e) => notice = e;
            // The handler is attached before the maximize so that no notice is missed; the wait
            // ends only on a notice that reports restorable.
            Hendrix.LocalFileToolBarStateChangeDetected += toolbar;
            try
            {
                Hendrix.SetContentLayoutState(PinRoom, new[] { SharingManager.Instance.LocalContentSharingId }, PanelActions.MAXIMIZE_TO_FULL_SCREEN, Pin);
                WaitUntil(() => notice != null && notice.CurrentRestorable);
            }
            finally
            {
                Hendrix.LocalFileToolBarStateChangeDetected -= toolbar;
            }
            // Maximizing keeps the panel onstage; only restorability changes, on the notice, on
            // the monitor's state and on the context.
            Assert.Equal(PanelViewState.onstage, notice.CurrentState);
            Assert.Equal(PanelViewState.onstage, monitor.State);
            Assert.True(TestHost.Context.PanelRestorable);
        }

        [Fact]
        public void StoppingTheSharingTakesThePanelAndTheItemAway()
        {
            PairAndShareAMonitor();
            // Stopping from the laptop side must clear the sharing item and its id and remove the
            // room's panel, while the pairing stays Connected.
            Connection.PPCIP.StopPlayingContent();
            WaitUntil(() => Connection.PlayContentStatus == PlayContentStatus.Stopped);
            Assert.False(SharingManager.Instance.IsLocalContentSharing());
            Assert.Empty(SharingManager.Instance.SharingItems);
            Assert.Null(SharingManager.Instance.LocalContentSharingId);
            // A null id with allState asks for every panel, so an empty list means the room shows
            // none.
            Assert.Empty(Hendrix.GetContentLayoutState(PinRoom, null, PanelViewState.allState, Pin).panels);
            Assert.Equal(RoomDeviceConnectionStatus.Connected, Connection.ConnectionStatus);
        }

        [Fact]
        public void EndingTheSessionInTheRoomDropsTheConnection()
        {
            PairAndShareAMonitor();
            HttpStatusCode status;
            // The room ends the session through its REST interface with the PIN; the laptop must
            // notice and drop its own connection.
            Assert.True(Hendrix.EndSession(PinRoom, Pin, out status));
            WaitUntil(() => Connection.ConnectionStatus == RoomDeviceConnectionStatus.Disconnected);
            // LastConnectionStatus keeps the status held before the drop.
            Assert.Equal(RoomDeviceConnectionStatus.Connected, Connection.LastConnectionStatus);
            Assert.Equal(PlayContentStatus.Stopped, Connection.PlayContentStatus);
            Assert.False(SharingManager.Instance.IsLocalContentSharing());
            Assert.False(Connection.PPCIP.ConnectionWillStop);
        }
    }
}
