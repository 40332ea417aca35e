/*
 * Data contract for a LAN status object with duplex, state and speed; a missing speedMbps reads 0
 * and missing strings stay null.
 */
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Legacy {
    [DataContract]
    public class Lan_Status
    {

        [DataMember(IsRequired = false)]
        public string duplex { get; set; }

        [DataMember(IsRequired = false)]
        public string state { get; set; }

        [DataMember(IsRequired = false)]
        public int speedMbps { get; set; }
    }
}
