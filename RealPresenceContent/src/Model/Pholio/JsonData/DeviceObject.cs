/*
 * Data contract for a device record: identity, tenant, update and state strings, plus a nested
 * DeviceProperties block of network and version details. GetIpv4Address reads the IPv4 string from
 * that block so the caller need not check it for null first.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class DeviceObject
    {
        /// <summary>
        /// ID
        /// </summary>
        [DataMember(IsRequired = false)]
        public string _id { get; set; }

        /// <summary>
        /// DeviceID
        /// </summary>
        [DataMember(IsRequired = false)]
        public string deviceId { get; set; }

        /// <summary>
        /// DeviceName
        /// </summary>
        [DataMember(IsRequired = false)]
        public string deviceName { get; set; }

        /// <summary>
        /// DeviceType
        /// </summary>
        [DataMember(IsRequired = false)]
        public string deviceType { get; set; }

        /// <summary>
        /// TenantID
        /// </summary>
        [DataMember(IsRequired = false)]
        public string tenantId { get; set; }

        /// <summary>
        /// LastUpdate
        /// </summary>
        [DataMember(IsRequired = false)]
        public string lastUpdate { get; set; }

        /// <summary>
        /// Device properties.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DeviceProperties properties { get; set; }

        /// <summary>
        /// __v
        /// </summary>
        [DataMember(IsRequired = false)]
        public int __v { get; set; }

        /// <summary>
        /// Device state
        /// </summary>
        [DataMember(IsRequired = false)]
        public string deviceState { get; set; }
        
        /// <summary>
        /// Get ipv4 address.
        /// </summary>
        /// <returns>IPV4 address.</returns>
        public string GetIpv4Address()
        {
            // Returns empty when properties is absent, but null when properties exists without an
            // ipv4 key, so a caller needs string.IsNullOrEmpty to cover both.
            string ipv4 = string.Empty;
            if (properties != null)
            {
                ipv4 = properties.ipv4;
            }

            return ipv4;
        }
    }
    /// <summary>
    /// Network and version details of a device; every member is optional, so any of them may stay
    /// null after deserialization.
    /// </summary>
    [DataContract]
    public class DeviceProperties
    {
        [DataMember(IsRequired = false)]
        public string hardwareVersion { get; set; }

        /// <summary>
        /// ipv4 and ipv6 are kept as plain strings with no parsing or validation.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ipv4 { get; set; }

        [DataMember(IsRequired = false)]
        public string ipv6 { get; set; }

        [DataMember(IsRequired = false)]
        public string softwareVersion { get; set; }

        [DataMember(IsRequired = false)]
        public string mac { get; set; }
    }
}
