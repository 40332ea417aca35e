/*
 * Parses inline JSON text into the program's data classes through JsonHelper.ParseDetailResponse,
 * then checks what their helper methods return for matching, missing and differently cased
 * members. Each test holds its exact input, so a failure shows which JSON caused it.
 */
using System.Runtime.Serialization;
using RealPresenceContent.Model.Legacy;
using RealPresenceContent.Model.Orion.JsonData;
using RealPresenceContent.Model.Pholio.JsonData;
using RealPresenceContent.Utilities;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// The rules the JSON classes state, read from JSON text through JsonHelper.
    /// </summary>
    public class JsonRulesTests
    {
        private static T Parse<T>(string json)
        {
            // The cast throws InvalidCastException if ParseDetailResponse returns a non-null
            // object of another type.
            return (T)JsonHelper.ParseDetailResponse(json, typeof(T));
        }

        [Fact]
        public void EndpointStateMatchesADeviceConnectionIgnoringCase()
        {
            // Both connections carry DEV-1, but only c2 has type Device, so the match must skip c1
            // by type and compare the type and the device id without regard to case.
            EndpointState state = Parse<EndpointState>(
                "{\"data\":{\"connections\":[{\"id\":\"c1\",\"type\":\"user\",\"device\":{\"deviceId\":\"DEV-1\"}}," +
                "{\"id\":\"c2\",\"type\":\"Device\",\"device\":{\"deviceId\":\"DEV-1\"}}]}}");
            string endpointId;
            Assert.True(state.IsHendrixJoinedSession("dev-1", out endpointId));
            Assert.Equal("c2", endpointId);
            Assert.False(state.IsHendrixJoinedSession("dev-2", out endpointId));
            // When no connection matches, the out value is an empty string, not null.
            Assert.Equal(string.Empty, endpointId);
            // JSON with no data member must give false rather than throw.
            Assert.False(Parse<EndpointState>("{\"name\":\"EndpointState\"}").IsHendrixJoinedSession("dev-1", out endpointId));
        }

        [Fact]
        public void EndpointJoinedNeedsDeviceData()
        {
            Assert.True(Parse<EndpointJoined>("{\"data\":{\"device\":{\"deviceId\":\"Dev-9\"}}}").IsHendrixJoinedSession("DEV-9"));
            // If data has no device object, the join check is false.
            Assert.False(Parse<EndpointJoined>("{\"data\":{\"id\":\"x\"}}").IsHendrixJoinedSession("DEV-9"));
        }

        [Fact]
        public void DeviceIpv4IsEmptyWithoutPropertiesAndNullWithoutAddress()
        {
            Assert.Equal("127.0.0.2", Parse<DeviceObject>("{\"deviceId\":\"d\",\"properties\":{\"ipv4\":\"127.0.0.2\"}}").GetIpv4Address());
            // A missing properties object gives an empty string, while properties without ipv4
            // gives null, so a caller testing for only one of the two misses the other case.
            Assert.Equal(string.Empty, Parse<DeviceObject>("{\"deviceId\":\"d\"}").GetIpv4Address());
            Assert.Null(Parse<DeviceObject>("{\"properties\":{\"mac\":\"m\"}}").GetIpv4Address());
        }

        [Fact]
        public void LegacyRestDataNeedsModelAndIgnoresTimeServerState()
        {
            LegacyRestData data = Parse<LegacyRestData>("{\"model\":\"Group\",\"systemName\":\"Board\",\"timeServerState\":\"up\",\"lanStatus\":{\"speedMbps\":100}}");
            Assert.Equal("Board", data.systemName);
            // The JSON carries timeServerState, yet the member stays null, so that member is not
            // read.
            Assert.Null(data.timeServerState);
            Assert.Equal(100, data.lanStatus.speedMbps);
            // Without model, parsing throws SerializationException, as for a required member.
            Assert.Throws<SerializationException>(() => Parse<LegacyRestData>("{\"systemName\":\"Board\"}"));
        }

        [Fact]
        public void CheckUpdateResponseUrlIsCaseExact()
        {
            Assert.Equal("https://127.0.0.1/p", Parse<CheckUpdateResponse>("{\"version\":\"2.0\",\"URL\":{\"https\":\"https://127.0.0.1/p\"}}").URL.https);
            // Only the upper-case URL key fills the member; lower-case url leaves it null.
            Assert.Null(Parse<CheckUpdateResponse>("{\"version\":\"2.0\",\"url\":{\"https\":\"https://127.0.0.1/p\"}}").URL);
        }
    }
}
