using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.ServiceEngine;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// Pairing, sharing and the room's layout through the room-connection library stand-in.
    /// </summary>
    public class RoomConnectionTests
    {
        [Fact]
        public void PairWithNoRoomListeningFailsToConnect()
        {
            PPCIPError result = TestHost.Context.LocalPairManager.Pair("127.0.5.250", "tester", "", DEVICE_TYPE.LEGACY);
            Assert.Equal(PPCIPError.PPCIP_ERROR_CONNECTION_FAILED, result);
            Assert.Equal(RoomDeviceConnectionStatus.Disconnected, SmartPairingManager.SharedInstance().ConnectionStatus);
            Assert.Equal(0, TestHost.Context.HendrixManager.GetTrioInfo("127.0.5.250") == 0 ? 1 : 0);
        }
    }
}
