/*
 * Data contract for the system information JSON read by LegacyManager.GetLegacySystemInfo, usable
 * as a view model because it derives from ViewModelBase; its auto-properties raise no change
 * notifications themselves.
 */
using System.Runtime.Serialization;
using System.Windows;
using RealPresenceContent.ViewModel;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.Model.Legacy
{
    [DataContract]
    public class LegacyRestData : ViewModelBase
    {

        [DataMember(IsRequired = false)]
        public string build { get; set; }
        [DataMember(IsRequired = false)]
        public string buildType { get; set; }
        [DataMember(IsRequired = false)]
        public string locationId { get; set; }
        [DataMember(IsRequired = false)]
        public string hardwareVersion { get; set; }
        [DataMember(IsRequired = false)]
        public Lan_Status lanStatus { get; set; }
        /// <summary>
        /// model is the only member marked required, so a data-contract serializer rejects a
        /// payload that lacks it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string model { get; set; }
        [DataMember(IsRequired = false)]
        public string rcBatteryCondition { get; set; }

        /// <summary>
        /// Excluded from serialization, so the response never fills it and it stays null unless
        /// code sets it.
        /// </summary>
        [IgnoreDataMember]
        public string timeServerState { get; set; }

        [DataMember(IsRequired = false)]
        public string serialNumber { get; set; }

        [DataMember(IsRequired = false)]
        public string softwareVersion { get; set; }

        [DataMember(IsRequired = false)]
        public string state { get; set; }
        [DataMember(IsRequired = false)]
        public string systemName { get; set; }

        /// <summary>
        /// Value-type members such as systemTime, uptime, rebootNeeded and timeOffset read 0 or
        /// false when the key is absent, which looks the same as a reported zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public long systemTime { get; set; }

        [DataMember(IsRequired = false)]
        public double uptime { get; set; }

        [DataMember(IsRequired = false)]
        public bool rebootNeeded { get; set; }

        [DataMember(IsRequired = false)]
        public long timeOffset { get; set; }

    }
}
