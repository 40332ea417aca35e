using System.Runtime.Serialization;

namespace RealPresenceContent.Model.DataCollection
{
    /// <summary>
    /// One usage record as uploaded: a count, or a duration in milliseconds.
    /// </summary>
    [DataContract]
    public class DataCollectionRecord
    {
        /// <summary>
        /// The DataCollectionType name, COUNT or DURATION.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string type { get; set; }

        /// <summary>
        /// The DataCollectionAction name.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string action { get; set; }

        [DataMember(IsRequired = false)]
        public int count { get; set; }

        [DataMember(IsRequired = false)]
        public long duration { get; set; }
    }
}
