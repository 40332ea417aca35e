using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Reads and writes JSON with DataContractJsonSerializer, so member names are case-exact,
    /// IsRequired members must be present, IgnoreDataMember members are skipped, and a class
    /// without DataContract maps all its public properties.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Throws SerializationException when the text does not fit the type.
        /// </summary>
        public static object ParseDetailResponse(string json, Type t)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(t);
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return serializer.ReadObject(stream);
            }
        }

        public static string ConvertToJson(object obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
