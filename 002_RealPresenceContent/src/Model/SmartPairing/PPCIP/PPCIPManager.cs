using System;

namespace RealPresenceContent.Model.SmartPairing.PPCIP
{
    /// <summary>
    /// The connection to a room through the room-connection library PPCIPWin.dll.
    /// </summary>
    public class PPCIPManager
    {
        private static PPCIPManager _manager = new PPCIPManager();

        public static PPCIPManager SharedInstance()
        {
            return _manager;
        }

        private PPCIPManager()
        {
            CurrentConnectItem = new ConnectItem();
        }

        public event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged;
        public event EventHandler<RoomDeviceConnectErrorEventArgs> RoomDeviceConnectErrored;
        public event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;

        /// <summary>
        /// The same item SmartPairingManager hands out; empty until a connect sets it.
        /// </summary>
        public ConnectItem CurrentConnectItem { get; private set; }

        public RoomDeviceConnectionStatus CurrentConnectionStatus
        {
            get { throw new NotImplementedException(); }
        }

        public ContentType CurrentContentType
        {
            get { throw new NotImplementedException(); }
        }

        public string CurrentContentHWND
        {
            get { throw new NotImplementedException(); }
        }

        public PlayContentStatus CurrentPlayContentStatus
        {
            get { throw new NotImplementedException(); }
        }

        public bool ConnectionWillStop
        {
            get { throw new NotImplementedException(); }
        }

        public void StopPlayingContent()
        {
            throw new NotImplementedException();
        }

        public void ZoomChanged(int top, int left, int width, int height)
        {
            throw new NotImplementedException();
        }
    }
}
