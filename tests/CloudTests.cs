/*
 * Tests drive the program's shared PholioManager and usage manager from TestHost.Context against
 * one CloudFixture shared by the whole class. xUnit creates a new instance for each test. The
 * constructor cancels any pairing a previous test left and starts recording every pair status
 * change as "OLD->NEW". Dispose unsubscribes and cancels again. WaitFor polls the current status
 * for up to five seconds, so asynchronous pairing results can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using RealPresenceContent.Model.DataCollection;
using RealPresenceContent.Model.Orion;
using RealPresenceContent.Model.Pholio;
using RealPresenceContent.Model.Pholio.JsonData;
using RealPresenceContent.ServiceEngine;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// Cloud pairing, the update check and the usage upload against the cloud stand-in.
    /// </summary>
    public class CloudTests : IClassFixture<CloudFixture>, IDisposable
    {
        private readonly CloudFixture m_cloud;
        private readonly PholioManager m_pholio = TestHost.Context.PholioManager;
        /// <summary>
        /// Guarded by its own lock where the handler adds and where Changes copies, so an assertion
        /// works on a snapshot.
        /// </summary>
        private readonly List<string> m_changes = new List<string>();

        public CloudTests(CloudFixture cloud)
        {
            m_cloud = cloud;
            m_pholio.CalcelPairing();
            m_pholio.PairStatusChanged += OnPairStatusChanged;
        }

        public void Dispose()
        {
            m_pholio.PairStatusChanged -= OnPairStatusChanged;
            m_pholio.CalcelPairing();
        }

        private void OnPairStatusChanged(object sender, CloudPairStatusChangedEventArgs e)
        {
            lock (m_changes) m_changes.Add(e.OldPairStatus + "->" + e.NewPairStatus);
        }

        private string[] Changes
        {
            get { lock (m_changes) return m_changes.ToArray(); }
        }

        private void WaitFor(CLOUD_PAIR_STATUS status)
        {
            // SpinUntil gives false once 5000 ms pass without the status; the message then names
            // the status that was awaited.
            Assert.True(SpinWait.SpinUntil(() => m_pholio.CurrentPairStatus == status, 5000), "status " + status);
        }

        [Fact]
        public void RightPinPairsThroughTheSessionUntilTheMasterLeaves()
        {
            // Taken before StartPair, so the later check proves cloudPairStartTime was set during
            // this pairing.
            DateTime before = DateTime.Now;
            Assert.Equal(PholioError.CLOUD_OK, m_pholio.StartPair(CloudFixture.PinLocation, CloudFixture.Pin, CloudFixture.PinMaster));
            WaitFor(CLOUD_PAIR_STATUS.PAIRED);
            // Exactly two changes are expected, because recording starts in the constructor after
            // the pairing is cancelled.
            Assert.Equal(new[] { "UNPAIRED->PAIRING", "PAIRING->PAIRED" }, Changes);
            Assert.Equal(CloudFixture.PinMaster, m_pholio.GetTargetMasterId());
            Assert.True(TestHost.Context.DataCollectionInfoManager.cloudPairStartTime >= before);

            m_cloud.Send("end " + CloudFixture.PinLocation);
            WaitFor(CLOUD_PAIR_STATUS.UNPAIRED);
            Assert.Equal("PAIRED->UNPAIRED", Changes.Last());
        }

        [Fact]
        public void WrongAndMissingPinAreToldApartAndLeaveItUnpaired()
        {
            // A wrong PIN gives LOCATION_INVALID_PIN, both returned and kept as LatestError, after
            // a brief PAIRING state.
            Assert.Equal(PholioError.LOCATION_INVALID_PIN, m_pholio.StartPair(CloudFixture.PinLocation, "1111", CloudFixture.PinMaster));
            Assert.Equal(PholioError.LOCATION_INVALID_PIN, m_pholio.LatestError);
            Assert.Equal(CLOUD_PAIR_STATUS.UNPAIRED, m_pholio.CurrentPairStatus);
            Assert.Equal(new[] { "UNPAIRED->PAIRING", "PAIRING->UNPAIRED" }, Changes);

            // An empty PIN is told apart from a wrong one: it gives LOCATION_REQUIRE_PIN instead.
            Assert.Equal(PholioError.LOCATION_REQUIRE_PIN, m_pholio.StartPair(CloudFixture.PinLocation, string.Empty, CloudFixture.PinMaster));
            Assert.Equal(PholioError.LOCATION_REQUIRE_PIN, m_pholio.LatestError);
            Assert.Equal(CLOUD_PAIR_STATUS.UNPAIRED, m_pholio.CurrentPairStatus);
        }

        [Fact]
        public void CalcelPairingOfALocationWithoutPinEndsUnpaired()
        {
            // A location without a PIN accepts a null PIN.
            Assert.Equal(PholioError.CLOUD_OK, m_pholio.StartPair(CloudFixture.OpenLocation, null, CloudFixture.OpenMaster));
            WaitFor(CLOUD_PAIR_STATUS.PAIRED);
            m_pholio.CalcelPairing();
            // Checked at once, without WaitFor, so CalcelPairing must reach UNPAIRED before it
            // returns.
            Assert.Equal(CLOUD_PAIR_STATUS.UNPAIRED, m_pholio.CurrentPairStatus);
            Assert.Equal("PAIRED->UNPAIRED", Changes.Last());
        }

        [Fact]
        public void LocationsAreFoundByLocatorAndDevicesGiveTheirIpv4()
        {
            List<Location> found = m_pholio.SearchByLocatorId(CloudFixture.PinLocator);
            Assert.Equal(CloudFixture.PinLocation, found.Single().locationId);
            Assert.Equal(CloudFixture.PinMaster, found[0].masterDeviceId);
            // HendrixManager reads the first locator as hex.
            Assert.Equal(CloudFixture.PinLocator, int.Parse(found[0].locators[0].locatorId, NumberStyles.HexNumber));
            // An unknown locator gives an empty list, not null.
            Assert.Empty(m_pholio.SearchByLocatorId(9999));

            Assert.Equal("127.0.0.1", m_pholio.GetIpv4Address(CloudFixture.PinMaster));
            // An unknown device gives an empty string rather than null or an exception.
            Assert.Equal(string.Empty, m_pholio.GetIpv4Address("no-such-device"));
        }

        [Fact]
        public void CheckUpdateGivesTheServicesNewestVersionAndItsUrl()
        {
            OrionLoginManager orion = new OrionLoginManager();
            string version, url;
            Assert.True(orion.CheckUpdate("2.0.0", out version, out url));
            Assert.Equal(CloudFixture.NewestVersion, version);
            Assert.Contains(CloudFixture.NewestVersion, url);
        }

        [Fact]
        public void UsageCountsAndDurationsAreUploadedOnceThenGone()
        {
            IDataCollectionManager usage = TestHost.Context.DataCollectionInfoManager;
            usage.DeleteAllDataCollectionInfo();
            int before = m_cloud.UsageLines.Length;
            usage.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairAuto);
            usage.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairHendrix);
            usage.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairAuto);
            // The start lies 90 seconds back, so the uploaded duration should be about 90000 ms.
            usage.InsertDataCollectionDurationInfo(DataCollectionType.DURATION, DataCollectionAction.cloudPairDuration, DateTime.Now.AddSeconds(-90));

            usage.UploadDataCollection();
            // Four updates give three lines, because the two pairAuto counts merge into one record
            // with count 2.
            Assert.True(SpinWait.SpinUntil(() => m_cloud.UsageLines.Length == before + 3, 5000));
            string[] sent = m_cloud.UsageLines.Skip(before).ToArray();
            Assert.Equal("USAGE COUNT pairAuto 2 0", sent[0]);
            Assert.Equal("USAGE COUNT pairHendrix 1 0", sent[1]);
            // Split into USAGE, type, action, count and duration, so index 4 is the duration in
            // milliseconds; the range leaves up to 10 s for delays between insert and upload.
            string[] duration = sent[2].Split(' ');
            Assert.Equal("DURATION cloudPairDuration", duration[1] + " " + duration[2]);
            Assert.InRange(long.Parse(duration[4]), 90000, 100000);

            // Uploaded records are gone: counting starts again and only the new record is sent.
            usage.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, DataCollectionAction.pairAuto);
            usage.UploadDataCollection();
            Assert.True(SpinWait.SpinUntil(() => m_cloud.UsageLines.Length == before + 4, 5000));
            // A count of 1 shows that the pairAuto record was removed by the first upload and not
            // added to.
            Assert.Equal("USAGE COUNT pairAuto 1 0", m_cloud.UsageLines.Last());
        }
    }
}
