/*
 * Data contract for the reply to a create-session request; data carries an error string and a rid,
 * the same-named value that RemoterCloseSessionRequest takes.
 */
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class RemoterCreateSessionResponse
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public RemoterCreateSessionResponseData data { get; set; }
    }

    [DataContract]
    public class RemoterCreateSessionResponseData
    {
        [DataMember(IsRequired = false)]
        public string error { get; set; }

        [DataMember(IsRequired = false)]
        public string rid { get; set; }
    }
}
