/*
 * Builds the message that creates a remote session for a document: the constructor fixes the name
 * and server type and copies provider and documentId into data.
 */
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class RemoterCreateSessionRequest
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public string destination { get; set; }

        [DataMember(IsRequired = false)]
        public RemoterCreateSessionRequestData data { get; set; }
        [DataMember(IsRequired = false)]
        public long ts { get; set; }
        /// <summary>
        /// destination and ts are not set here, so they stay null and 0 unless the caller assigns
        /// them before the message is serialized.
        /// </summary>
        public RemoterCreateSessionRequest(string provider, string documentId)
        {
            name = "RemoterCreateSessionRequest";
            type = "server";
            data = new RemoterCreateSessionRequestData();
            data.provider = provider;
            data.documentId = documentId;
        }
    }

    [DataContract]
    public class RemoterCreateSessionRequestData
    {
        [DataMember(IsRequired = false)]
        public string documentId { get; set; }

        [DataMember(IsRequired = false)]
        public string provider { get; set; }
    }
}
