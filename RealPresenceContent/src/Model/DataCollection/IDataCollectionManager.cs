/*
 * Declares usage data collection. It provides actions to record, kinds of record and start-time
 * properties. Its methods count an action, store a duration from a start time, clear all records
 * and upload them.
 */
using System;

namespace RealPresenceContent.Model.DataCollection
{
    public enum DataCollectionAction
    {
        loginUser,

        guestUser,

        pairHendrix,

        pairLegacy,

        pairAuto,
        pairManual,
        pairRecent,

        shareLocalMonitor,
        shareLocalApplication,
        shareCloud,

        signInDuration,
        signOutDuration,
        localPairSuccessDuration,
        localPairDuration,
        cloudPairSuccessDuration,
        cloudPairDuration,
        shareSuccessDuration,
        shareDuration

    }

    public enum DataCollectionType
    {
        /// <summary>
        /// INFO is 0 and is the default DataCollectionType value.
        /// </summary>
        INFO = 0,

        DURATION,

        PERFORMANCE,

        COUNT

    }

    public interface IDataCollectionManager
    {
        DateTime signInStartTime { get; set; }

        DateTime signOutStartTime { get; set; }
        DateTime localPairStartTime { get; set; }
        DateTime cloudPairStartTime { get; set; }
        DateTime shareStartTime { get; set; }

        void UpdateDataCollectionCountInfo(DataCollectionType type, DataCollectionAction action);
        /// <summary>
        /// The start time comes in as an argument, for example from one of the start-time
        /// properties above.
        /// </summary>
        void InsertDataCollectionDurationInfo(DataCollectionType type, DataCollectionAction action, DateTime startTime);
        void DeleteAllDataCollectionInfo();
        void UploadDataCollection();
    }
}
