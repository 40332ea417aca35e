/*
 * Data contract for an endpoint-left message: name, type, channel, a ts value and a data block
 * carrying only the departing endpoint's id.
 */
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class EndpointLeft
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public string channel { get; set; }

        /// <summary>
        /// ts reads 0 when the key is absent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public long ts { get; set; }

        [DataMember(IsRequired = false)]
        public EndpointLeftData data { get; set; }
    }

    [DataContract]
    public class EndpointLeftData
    {
        [DataMember(IsRequired = false)]
        public string id { get; set; }
    }
}
