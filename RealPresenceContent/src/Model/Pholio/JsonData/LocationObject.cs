/*
 * Data contract for a list of locations. Each has names and ids, a PIN length, a master device id,
 * member devices flagged as master or not, and typed locators.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Pholio.JsonData
{
    [DataContract]
    public class LocationsObject
    {
        /// <summary>
        /// Nothing initializes the lists, so a missing key leaves locations, devices or locators
        /// null rather than empty.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<Location> locations { get; set; }
    }

    [DataContract]
    public class Location 
    {
         [DataMember(IsRequired = false)]
        public string _id { get; set; }

         [DataMember(IsRequired = false)]
        public string locationName { get; set; }

         [DataMember(IsRequired = false)]
        public string locationId { get; set; }

         /// <summary>
         /// pinLength reads 0 when absent.
         /// </summary>
         [DataMember(IsRequired = false)]
        public int pinLength { get; set; }

         [DataMember(IsRequired = false)]
        public string masterDeviceId { get; set; }

         [DataMember(IsRequired = false)]
        public string lastUpdate { get; set; }

         [DataMember(IsRequired = false)]
         public List<DeviceInLocation> devices { get; set; }

         [DataMember(IsRequired = false)]
         public List<Locator> locators { get; set; }
    }

    [DataContract]
    public class DeviceInLocation
    {
        [DataMember(IsRequired = false)]
        public string deviceId { get; set; }

        /// <summary>
        /// master reads false when absent, so an omitted flag counts as not master.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool master { get; set; }
    }

    [DataContract]
    public class Locator
    {
        [DataMember(IsRequired = false)]
        public string locatorType { get; set; }

        [DataMember(IsRequired = false)]
        public string locatorId { get; set; }
    }
}
