/*
 * Checks HistoryPairManager's recent-pair list against the SQLite pair-history table. Pairing
 * again with the same device address replaces that row and moves it to the front, and deleting by
 * address removes it. Ours compares only rows whose address has the tests' prefix, so other rows
 * in the shared database do not matter.
 */
using System;
using System.Linq;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.ServiceEngine;
using Xunit;

namespace RealPresenceContent.Tests
{
    public class PairHistoryTests
    {
        [Fact]
        public void PairingAgainKeepsOneRowNewestFirstAndDeleteRemovesIt()
        {
            HistoryPairManager history = TestHost.Context.HistoryPairManager;
            DateTime start = new DateTime(2030, 1, 1);
            history.UpdatePairInfo(new PairHistoryInfo("Room A", "Room A", "127.0.9.1", start));
            history.UpdatePairInfo(new PairHistoryInfo("Room B", "Room B", "127.0.9.2", start.AddMinutes(1)));
            Assert.Equal(new[] { "127.0.9.2", "127.0.9.1" }, Ours(history));

            // Same address, new name and later time: one row remains for it, now first and named
            // Room A2.
            history.UpdatePairInfo(new PairHistoryInfo("Room A2", "Room A2", "127.0.9.1", start.AddMinutes(2)));
            Assert.Equal(new[] { "127.0.9.1", "127.0.9.2" }, Ours(history));
            Assert.Equal("Room A2", history.GetRecentPairList().First(p => p.DeviceIp == "127.0.9.1").RoomName);

            SQLitePairHistoryTable table = new SQLitePairHistoryTable();
            // Deletion goes through the table directly and matches by address only, so null names
            // are accepted.
            table.DeletePairInfo(new PairHistoryInfo(null, null, "127.0.9.1", start));
            table.DeletePairInfo(new PairHistoryInfo(null, null, "127.0.9.2", start));
            Assert.Empty(Ours(history));
        }

        private static string[] Ours(HistoryPairManager history)
        {
            return history.GetRecentPairList().Select(p => p.DeviceIp).Where(ip => ip.StartsWith("127.0.9.")).ToArray();
        }
    }
}
