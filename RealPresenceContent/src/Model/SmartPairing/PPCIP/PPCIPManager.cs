using System;
using System.Runtime.InteropServices;
using System.Text;
using RealPresenceContent.Model.GsHdxDevice;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.Model.SmartPairing.PPCIP
{
    /// <summary>
    /// The connection to a room through the room-connection library PPCIPWin.dll.
    /// </summary>
    /// <remarks>
    /// The library answers through one event callback, called from its own reader thread, so the
    /// events here are raised on that thread. No WPF type is used.
    /// </remarks>
    public class PPCIPManager
    {
        #region DllImports

        /// <summary>
        /// Called by the library with an event, a code (the error of a failed connect) and a
        /// null-terminated UTF-8 text (the room's name when connected).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PPCIPEventCB(int eventId, int code, IntPtr text);

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PPCIPConnect(string ip, string clientName, string password, int deviceType, PPCIPEventCB callback);

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PPCIPDisconnect();

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PPCIPStartContent(int contentType, int value);

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PPCIPStopContent();

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PPCIPZoomRegion(int top, int left, int width, int height);

        #endregion

        #region Library events and codes

        private const int PPCIP_EVENT_CONNECTED = 1;
        private const int PPCIP_EVENT_CONNECT_FAILED = 2;
        private const int PPCIP_EVENT_DISCONNECTED = 3;
        private const int PPCIP_EVENT_PLAYING = 4;
        private const int PPCIP_EVENT_STOPPED = 5;
        private const int PPCIP_EVENT_COVERED = 6;
        private const int PPCIP_EVENT_ENDED = 7;
        private const int PPCIP_EVENT_ZOOMED = 8;

        private const int PPCIP_ERROR_CONNECT_FAILED = 1;
        private const int PPCIP_ERROR_FAREND_BUSY = 2;
        private const int PPCIP_ERROR_INCORRECT_VERSION = 3;
        private const int PPCIP_ERROR_INVALID_PASSWORD = 4;

        #endregion

        private static PPCIPManager _manager = new PPCIPManager();

        public static PPCIPManager SharedInstance()
        {
            return _manager;
        }

        /// <summary>
        /// Kept in a field so the delegate given to native code is not collected while the library
        /// may still call it.
        /// </summary>
        private readonly PPCIPEventCB m_eventCallback;
        private readonly object m_lock = new object();
        private RoomDeviceConnectionStatus m_connectionStatus = RoomDeviceConnectionStatus.Disconnected;
        private RoomDeviceConnectionStatus m_lastConnectionStatus = RoomDeviceConnectionStatus.Disconnected;
        private PlayContentStatus m_playContentStatus = PlayContentStatus.Stopped;
        private ContentType m_contentType = ContentType.CONTENT_TYPE_MONITOR;
        private string m_contentHWND = String.Empty;
        private bool m_connectionWillStop;

        private PPCIPManager()
        {
            CurrentConnectItem = new ConnectItem();
            m_eventCallback = new PPCIPEventCB(OnPPCIPEvent);
        }

        public event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged;
        public event EventHandler<RoomDeviceConnectErrorEventArgs> RoomDeviceConnectErrored;
        public event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;

        /// <summary>
        /// The room asks for a password or PIN: a connect without one was refused. A wrong one
        /// gives RoomDeviceConnectErrored with ppcipErrorInvalidPassword instead.
        /// </summary>
        public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;

        /// <summary>
        /// The same item SmartPairingManager hands out; empty until a connect sets it.
        /// </summary>
        public ConnectItem CurrentConnectItem { get; private set; }

        public RoomDeviceConnectionStatus CurrentConnectionStatus
        {
            get { lock (m_lock) { return m_connectionStatus; } }
        }

        /// <summary>
        /// The status before the latest change.
        /// </summary>
        internal RoomDeviceConnectionStatus LastConnectionStatus
        {
            get { lock (m_lock) { return m_lastConnectionStatus; } }
        }

        public ContentType CurrentContentType
        {
            get { return m_contentType; }
        }

        /// <summary>
        /// The window handle of the shared application, as text; empty for a monitor.
        /// </summary>
        public string CurrentContentHWND
        {
            get { return m_contentHWND; }
        }

        public PlayContentStatus CurrentPlayContentStatus
        {
            get { lock (m_lock) { return m_playContentStatus; } }
        }

        /// <summary>
        /// True while a disconnect is under way, until the room has let go.
        /// </summary>
        public bool ConnectionWillStop
        {
            get { return m_connectionWillStop; }
        }

        /// <summary>
        /// Starts connecting to the room at ip. The outcome comes later: the status Connected,
        /// RoomDeviceConnectionAuthenticationChanged or RoomDeviceConnectErrored.
        /// </summary>
        public void Connect(string clientName, string password, string ip, DEVICE_TYPE deviceType)
        {
            LogManager.DebugMethodEnter();
            CurrentConnectItem.IP = ip;
            CurrentConnectItem.DeviceType = deviceType;
            CurrentConnectItem.PPCIPPassword = password;
            CurrentConnectItem.DeviceName = null;
            CurrentConnectItem.DeviceVersion = null;
            ChangeConnectionStatus(RoomDeviceConnectionStatus.Connecting);

            int result = -1;
            try
            {
                result = PPCIPConnect(ip, clientName ?? String.Empty, password ?? String.Empty, (int)deviceType, m_eventCallback);
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            if (result != 0)
            {
                LogManager.Error("PPCIPConnect failed: {0}, ip: {1}", result, ip);
                ChangeConnectionStatus(RoomDeviceConnectionStatus.Disconnected);
                RaiseConnectErrored(PPCIPError.ppcipErrorConnectFailed);
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Leaves the room. Content still playing stops, then the status becomes Disconnected
        /// when the room has let go.
        /// </summary>
        public void Disconnect()
        {
            LogManager.DebugMethodEnter();
            if (CurrentConnectionStatus == RoomDeviceConnectionStatus.Disconnected)
            {
                LogManager.DebugMethodExit();
                return;
            }
            m_connectionWillStop = true;
            ChangeConnectionStatus(RoomDeviceConnectionStatus.Disconnecting);
            if (CallLibrary(() => PPCIPDisconnect()) != 0)
            {
                // No connection in the library: nothing to wait for.
                ChangePlayContentStatus(PlayContentStatus.Stopped);
                ChangeConnectionStatus(RoomDeviceConnectionStatus.Disconnected);
                m_connectionWillStop = false;
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Gives up a connect under way (the status is Disconnected at once, and the library then
        /// reports the cancelled attempt through RoomDeviceConnectErrored); leaves a connected room.
        /// </summary>
        public void CancelConnect()
        {
            LogManager.DebugMethodEnter();
            RoomDeviceConnectionStatus status = CurrentConnectionStatus;
            if (status == RoomDeviceConnectionStatus.Connecting)
            {
                CallLibrary(() => PPCIPDisconnect());
                ChangeConnectionStatus(RoomDeviceConnectionStatus.Disconnected);
            }
            else if (status == RoomDeviceConnectionStatus.Connected)
            {
                Disconnect();
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Starts playing a monitor (by its index) or an application (by its window handle) to the
        /// connected room. Playing comes back through PlayContentStatusChanged.
        /// </summary>
        /// <returns>Whether the request reached the room.</returns>
        public bool StartPlayingContent(ContentType contentType, int indexOrHandle)
        {
            LogManager.DebugMethodEnter();
            m_contentType = contentType;
            m_contentHWND = (contentType == ContentType.CONTENT_TYPE_APPLICATION) ? indexOrHandle.ToString() : String.Empty;
            // The library takes 0 for a monitor and 1 for an application, the enum's own values.
            bool sent = CallLibrary(() => PPCIPStartContent((int)contentType, indexOrHandle)) == 0;
            LogManager.Debug("StartPlayingContent - type: {0}, value: {1}, sent: {2}", contentType, indexOrHandle, sent);
            LogManager.DebugMethodExit();
            return sent;
        }

        public void StopPlayingContent()
        {
            LogManager.DebugMethodEnter();
            CallLibrary(() => PPCIPStopContent());
            LogManager.DebugMethodExit();
        }

        public void ZoomChanged(int top, int left, int width, int height)
        {
            LogManager.DebugMethodEnter();
            CallLibrary(() => PPCIPZoomRegion(top, left, width, height));
            LogManager.DebugMethodExit();
        }

        private int CallLibrary(Func<int> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
            return -1;
        }

        /// <summary>
        /// The library's event callback, on its reader thread. Nothing may throw back into it.
        /// </summary>
        private void OnPPCIPEvent(int eventId, int code, IntPtr text)
        {
            try
            {
                LogManager.Debug("OnPPCIPEvent - event: {0}, code: {1}", eventId, code);
                switch (eventId)
                {
                    case PPCIP_EVENT_CONNECTED:
                        CurrentConnectItem.DeviceName = ReadUtf8(text);
                        // A Pano's software version decides its layout control.
                        if (CurrentConnectItem.DeviceType == DEVICE_TYPE.HENDRIX)
                        {
                            CurrentConnectItem.DeviceVersion = ModuleContext.Instance.HendrixManager.GetHendrixCurrentVersion(CurrentConnectItem.IP);
                        }
                        ChangeConnectionStatus(RoomDeviceConnectionStatus.Connected);
                        break;
                    case PPCIP_EVENT_CONNECT_FAILED:
                        ChangeConnectionStatus(RoomDeviceConnectionStatus.Disconnected);
                        m_connectionWillStop = false;
                        if (code == PPCIP_ERROR_INVALID_PASSWORD && String.IsNullOrEmpty(CurrentConnectItem.PPCIPPassword))
                        {
                            RoomDeviceConnectionAuthenticationChanged?.Invoke(this, new RoomDeviceConnectionAuthenticationEventArgs());
                        }
                        else
                        {
                            RaiseConnectErrored(MapError(code));
                        }
                        break;
                    case PPCIP_EVENT_PLAYING:
                        ChangePlayContentStatus(PlayContentStatus.Playing);
                        break;
                    case PPCIP_EVENT_COVERED:
                        ChangePlayContentStatus(PlayContentStatus.ContentCovered);
                        break;
                    case PPCIP_EVENT_STOPPED:
                    case PPCIP_EVENT_ENDED:
                        // The room ended the session: it lets go of the connection next.
                        ChangePlayContentStatus(PlayContentStatus.Stopped);
                        break;
                    case PPCIP_EVENT_DISCONNECTED:
                        ChangePlayContentStatus(PlayContentStatus.Stopped);
                        ChangeConnectionStatus(RoomDeviceConnectionStatus.Disconnected);
                        m_connectionWillStop = false;
                        break;
                    case PPCIP_EVENT_ZOOMED:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }

        /// <summary>
        /// A cancelled attempt and any code not named here map to ppcipErrorUnknown.
        /// </summary>
        private static PPCIPError MapError(int code)
        {
            switch (code)
            {
                case PPCIP_ERROR_CONNECT_FAILED:
                    return PPCIPError.ppcipErrorConnectFailed;
                case PPCIP_ERROR_FAREND_BUSY:
                    return PPCIPError.ppcipErrorFarEndBusy;
                case PPCIP_ERROR_INCORRECT_VERSION:
                    return PPCIPError.ppcipErrorIncorrectVersion;
                case PPCIP_ERROR_INVALID_PASSWORD:
                    return PPCIPError.ppcipErrorInvalidPassword;
                default:
                    return PPCIPError.ppcipErrorUnknown;
            }
        }

        private static string ReadUtf8(IntPtr text)
        {
            if (text == IntPtr.Zero)
            {
                return String.Empty;
            }
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0) length++;
            byte[] buffer = new byte[length];
            Marshal.Copy(text, buffer, 0, length);
            return Encoding.UTF8.GetString(buffer);
        }

        private void RaiseConnectErrored(PPCIPError error)
        {
            LogManager.Debug("RoomDeviceConnectErrored - error: {0}", error);
            RoomDeviceConnectErrored?.Invoke(this, new RoomDeviceConnectErrorEventArgs(error));
        }

        /// <summary>
        /// Records the change and raises RoomDeviceConnectionStatusChanged; no event when the
        /// status stays the same.
        /// </summary>
        private void ChangeConnectionStatus(RoomDeviceConnectionStatus status)
        {
            lock (m_lock)
            {
                if (m_connectionStatus == status)
                {
                    return;
                }
                m_lastConnectionStatus = m_connectionStatus;
                m_connectionStatus = status;
            }
            LogManager.Debug("Connection status: {0}", status);
            // STATUS lists the same states in the same order.
            RoomDeviceConnectionStatusChanged?.Invoke(this, new RoomDeviceConnectionStatusChangedEventArgs((STATUS)(int)status));
        }

        private void ChangePlayContentStatus(PlayContentStatus status)
        {
            lock (m_lock)
            {
                if (m_playContentStatus == status)
                {
                    return;
                }
                m_playContentStatus = status;
            }
            LogManager.Debug("Play content status: {0}", status);
            PlayContentStatusChanged?.Invoke(this, new PlayContentStatusChangedEventArgs(status));
        }
    }
}
