using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    /// <summary>
    /// Body of the pairing request for a location; pin is null or empty when none was typed.
    /// </summary>
    [DataContract]
    public class LocationPairRequest
    {
        [DataMember(IsRequired = false)]
        public string pin { get; set; }
    }

    /// <summary>
    /// Answer to the pairing request: the session name on success, otherwise error holds
    /// LOCATION_INVALID_PIN or LOCATION_REQUIRE_PIN.
    /// </summary>
    [DataContract]
    public class LocationPairResponse
    {
        [DataMember(IsRequired = false)]
        public string sessionName { get; set; }

        [DataMember(IsRequired = false)]
        public string error { get; set; }
    }
}
