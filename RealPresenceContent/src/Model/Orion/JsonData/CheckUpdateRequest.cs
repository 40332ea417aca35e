/*
 * Data contract for an update-check request pairing a product name with a version; the constructor
 * copies both arguments unchanged.
 */
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Orion.JsonData
{
    [DataContract]
    class CheckUpdateRequest
    {
        [DataMember(IsRequired = false)]
        public string product { get; set; }

        [DataMember(IsRequired = false)]
        public string version { get; set; }
        public CheckUpdateRequest(string productName, string versionNumber)
        {
            product = productName;
            version = versionNumber;
        }
    }
}
