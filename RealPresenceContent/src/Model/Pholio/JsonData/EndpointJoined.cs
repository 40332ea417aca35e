/*
 * Data contract for an endpoint-joined message with name, type and channel. Its data block holds
 * the endpoint id, connection type, device and an empty Context. IsHendrixJoinedSession reports
 * whether the joining device matches a given device id.
 */
using System;
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class EndpointJoined
    {
        [DataMember(IsRequired = false)]
        public string name { get; set; }

        [DataMember(IsRequired = false)]
        public string type { get; set; }

        [DataMember(IsRequired = false)]
        public string channel { get; set; }

        /// <summary>
        /// EndpointJoined data.
        /// </summary>
        [DataMember(IsRequired = false)]
        public EndpointJoinedData data { get; set; }

        /// <summary>
        /// Check whether hendrix endpoint joined session.
        /// </summary>
        /// <param name="masterDeviceId">Device ID.</param>
        /// <returns>Check result.</returns>
        public bool IsHendrixJoinedSession(string masterDeviceId)
        {
            // True only when data and data.device are present and masterDeviceId equals the device
            // id, ignoring case under invariant culture; for example "ABC" matches "abc". A null
            // device id yields false, while masterDeviceId itself must not be null because Equals
            // is called on it.
            bool bIs = false;

            if (data != null
                && data.device != null
                && masterDeviceId.Equals(data.device.deviceId, StringComparison.InvariantCultureIgnoreCase))
            {
                bIs = true;
            }

            return bIs;
        }
    }

    [DataContract]
    public class EndpointJoinedData
    {
        /// <summary>
        /// Endpoint ID.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string id { get; set; }

        /// <summary>
        /// Connection type.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string type { get; set; }

        /// <summary>
        /// Device info.
        /// </summary>
        [DataMember(IsRequired = false)]
        public EndpointJoinedDataDevice device { get; set; }

        /// <summary>
        /// Special data.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Context context { get; set; }
    }

    /// <summary>
    /// Carries only the device id that IsHendrixJoinedSession compares.
    /// </summary>
    [DataContract]
    public class EndpointJoinedDataDevice
    {
        [DataMember(IsRequired = false)]
        public string deviceId { get; set; }
    }
}
