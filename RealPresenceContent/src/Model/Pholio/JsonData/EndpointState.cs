/*
 * Data contract for an endpoint-state message whose data lists the session's connections.
 * IsHendrixJoinedSession passes down from EndpointState to EndpointStateData, to each Connection,
 * then to Device.IsSame. It stops at the first device-type connection whose device id matches and
 * returns that connection's id through the out parameter. Each level with an out parameter returns
 * false and an empty id when its part is missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class EndpointState
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public string destination { get; set; }

        [DataMember(IsRequired = false)]
        public string channel { get; set; }

        /// <summary>
        /// Endpoint state data info.
        /// </summary>
        [DataMember(IsRequired = false)]
        public EndpointStateData data { get; set; }

        [DataMember(IsRequired = false)]
        public long ts { get; set; }
        
        /// <summary>
        /// Check whether hendrix endpoint joined session.
        /// </summary>
        /// <param name="deviceId">Device ID.</param>
        /// <param name="hendrixEndpointId">Hendrix endpoint ID if it joined session.</param>
        /// <returns>Check result.</returns>
        public bool IsHendrixJoinedSession(string deviceId, out string hendrixEndpointId)
        {
            bool bIs = false;
            hendrixEndpointId = string.Empty;
            if (data != null)
            {
                bIs = data.IsHendrixJoinedSession(deviceId, out hendrixEndpointId);
            }

            return bIs;
        }
    }

    [DataContract]
    public class EndpointStateData
    {
         [DataMember(IsRequired = false)]
         public List<Connection> connections { get; set; }

        /// <summary>
        /// Check whether hendrix endpoint joined.
        /// </summary>
        /// <param name="deviceId">Device ID.</param>
        /// <param name="hendrixEndpointId">Hendrix endpoint ID if it joined session.</param>
        /// <returns>Check result.</returns>
         public bool IsHendrixJoinedSession(string deviceId, out string hendrixEndpointId)
         {
             bool bIs = false;
             hendrixEndpointId = string.Empty;
             // The loop breaks at the first match, so among several matching connections the
             // earliest in list order supplies the id. Each Connection call resets the out value
             // to empty, so a pass with no match ends with an empty id. Example: connections of
             // type user, then type Device with deviceId D1 and id c2, queried with d1, return
             // true and c2.
             if (connections != null)
             {
                 foreach (Connection connection in connections)
                 {
                     if (connection.IsHendrixJoinedSession(deviceId, out hendrixEndpointId))
                     {
                         bIs = true;
                         break;
                     }
                 }
             }

             return bIs;
         }
    }

    [DataContract]
    public class Device
    {
        [DataMember(IsRequired = false)]
        public string deviceId { get; set; }

        [DataMember(IsRequired = false)]
        public string deviceName { get; set; }

        [DataMember(IsRequired = false)]
        public string deviceType { get; set; }

        /// <summary>
        /// False when this deviceId is null, or when id is null since string.Equals with a null
        /// argument returns false; otherwise the ids are compared ignoring case under invariant
        /// culture.
        /// </summary>
        public bool IsSame(string id)
        {
            bool bSame = false;
            if (deviceId != null)
            {
                bSame = deviceId.Equals(id, StringComparison.InvariantCultureIgnoreCase);
            }

            return bSame;
        }
    }

    public class Connection
    {
        [DataMember(IsRequired = false)]
        public string id { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public Device device { get; set; }

        [DataMember(IsRequired = false)]
        public Context context { get; set; }

        /// <summary>
        /// type must equal device in any letter case and device must be present. On a match the
        /// connection's own id, not the device id, becomes hendrixEndpointId, and it is null if the
        /// id key was absent.
        /// </summary>
        public bool IsHendrixJoinedSession(string deviceId, out string hendrixEndpointId)
        {
            bool bIs = false;
            hendrixEndpointId = string.Empty;
            if (type != null
                && type.Equals("device", StringComparison.InvariantCultureIgnoreCase)
                && device != null)
            {
                bIs = device.IsSame(deviceId);
                if (bIs)
                {
                    hendrixEndpointId = id;
                }
            }

            return bIs;
        }
    }
}
