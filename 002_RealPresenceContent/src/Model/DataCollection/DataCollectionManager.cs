using System;

namespace RealPresenceContent.Model.DataCollection
{
    /// <summary>
    /// Usage counts and durations, kept in the program's database and uploaded.
    /// </summary>
    public class DataCollectionManager : IDataCollectionManager
    {
        public DateTime signInStartTime { get; set; }
        public DateTime signOutStartTime { get; set; }
        public DateTime localPairStartTime { get; set; }
        public DateTime cloudPairStartTime { get; set; }
        public DateTime shareStartTime { get; set; }

        public void UpdateDataCollectionCountInfo(DataCollectionType type, DataCollectionAction action)
        {
            throw new NotImplementedException();
        }

        public void InsertDataCollectionDurationInfo(DataCollectionType type, DataCollectionAction action, DateTime startTime)
        {
            throw new NotImplementedException();
        }

        public void DeleteAllDataCollectionInfo()
        {
            throw new NotImplementedException();
        }

        public void UploadDataCollection()
        {
            throw new NotImplementedException();
        }
    }
}
