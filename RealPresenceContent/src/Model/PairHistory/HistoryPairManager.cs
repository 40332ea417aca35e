using System.Collections.Generic;
using RealPresenceContent.ServiceEngine;

namespace RealPresenceContent.Model.PairHistory
{
    /// <summary>
    /// The rooms paired before, kept in the pair history table, which is made on first use.
    /// </summary>
    public class HistoryPairManager
    {
        private IPairHistoryTable m_pairHistoryTable;

        public HistoryPairManager()
        {
            m_pairHistoryTable = new SQLitePairHistoryTable();
            m_pairHistoryTable.Initialize();
        }

        /// <summary>
        /// Adds the room, or brings its row up to date when the address is already listed.
        /// </summary>
        public void UpdatePairInfo(PairHistoryInfo info)
        {
            m_pairHistoryTable.UpdatePairInfo(info);
        }

        /// <summary>
        /// Newest pairing first.
        /// </summary>
        public List<PairHistoryInfo> GetRecentPairList()
        {
            return m_pairHistoryTable.GetRecentPairList();
        }
    }
}
