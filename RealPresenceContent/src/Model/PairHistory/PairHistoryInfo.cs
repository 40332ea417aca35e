/*
 * A record of one past pairing, fixed at construction, and the interface that a history store
 * implements to set itself up and to list, update and delete such records.
 */
using System;
using System.Collections.Generic;

namespace RealPresenceContent.Model.PairHistory
{
    /// <summary>
    /// One room paired before, and when.
    /// </summary>
    public class PairHistoryInfo
    {
        /// <summary>
        /// All four values are set only here, and the private setters keep a record unchanged after
        /// it is built.
        /// </summary>
        public PairHistoryInfo(string roomName, string deviceName, string deviceIp, DateTime lastPairTime)
        {
            RoomName = roomName;
            DeviceName = deviceName;
            DeviceIp = deviceIp;
            LastPairTime = lastPairTime;
        }

        public string RoomName { get; private set; }
        public string DeviceName { get; private set; }
        public string DeviceIp { get; private set; }
        public DateTime LastPairTime { get; private set; }
    }

    public interface IPairHistoryTable
    {
        bool Initialize();
        List<PairHistoryInfo> GetRecentPairList();
        int UpdatePairInfo(PairHistoryInfo info);
        void DeletePairInfo(PairHistoryInfo info);
    }
}
