/*
 * Builds the join-session message. The constructor fixes the name and server type and fills data
 * with the session name, an empty Context and the channels to subscribe to.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class JoinSessionRequest
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public JoinSessionRequestData data { get; set; }

        public JoinSessionRequest(string sessionName)
        {
            name = "JoinSessionRequest";
            type = "server";
            data = new JoinSessionRequestData();
            data.sessionName = sessionName;
            data.context = new Context();
            // Only the ContentRoster and EndpointRoster channels are requested, in a new list for
            // each request.
            data.channels = new List<string>() { "ContentRoster", "EndpointRoster" };

        }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty JSON object; several messages use it for their
    /// context member.
    /// </summary>
    [DataContract]
    public class Context
    {

    }


    [DataContract]
    public class JoinSessionRequestData
    {
        [DataMember(IsRequired = false)]
        public string sessionName { get; set; }

        [DataMember(IsRequired = false)]
        public List<string> channels { get; set; }

        [DataMember(IsRequired = false)]
        public Context context { get; set; }
    }
}
