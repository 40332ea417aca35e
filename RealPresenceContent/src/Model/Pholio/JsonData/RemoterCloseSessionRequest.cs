/*
 * Builds the message that closes a remote session: the constructor fixes the name and server type
 * and wraps the given rid in the data block.
 */
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class RemoterCloseSessionRequest
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public RemoterCloseSessionRequestData data { get; set; }

        public RemoterCloseSessionRequest(string rid)
        {
            name = "RemoterCloseSessionRequest";
            type = "server";
            data = new RemoterCloseSessionRequestData();
            // rid is stored as given; a null rid is not rejected here.
            data.rid = rid;
        }
    }

    [DataContract]
    public class RemoterCloseSessionRequestData
    {
        [DataMember(IsRequired = false)]
        public string rid { get; set; }
    }
}
