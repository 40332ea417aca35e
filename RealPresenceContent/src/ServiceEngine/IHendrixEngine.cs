/*
 * Declares the contract for talking to a room: blocking and callback-based REST calls, the layout
 * websocket with its notices and open errors, and the system-name query. The system-name callback
 * takes the name as an IntPtr so it can be decoded as UTF-8 instead of through the default ANSI
 * string marshalling. Any delegate instance handed to native code must stay referenced for as long
 * as the DLL may call it.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace RealPresenceContent.ServiceEngine
{
    /// <summary>
    /// Called by PPCIPWin.dll from its own thread with the room's name as a null-terminated UTF-8
    /// string.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PPCIPSysNameCB(IntPtr rawSysname, string ip);

    /// <summary>
    /// The room's REST calls, its layout websocket and the system-name query.
    /// </summary>
    public interface IHendrixEngine
    {
        event EventHandler<string> LayoutInfoNotified;
        event EventHandler<OpenWebSocketEventArgs> OpenWebSocketErrorNotified;
        event EventHandler<PPCIPSysNameEventArgs> PPCIPSysNameGot;

        /// <summary>
        /// Reports success as a bool and hands back the room's body and HTTP status; LegacyEngine
        /// forwards its queries to this same call.
        /// </summary>
        bool GetHendrixInfoEx(string ip, string restApiUrl, string requestData, out string responseMessage, out HttpStatusCode retCode);
        void AsyncGetHendrixInfoEx(string ip, string restApiUrl, string requestData, Action<string> resultCallback);
        void TriggerPin(string restApiUrl, string requestData);
        void GetHendrixCurrentVersion(string ip, string restApiUrl, out string responseMessage);
        void GetContentLayoutStates(string ip, string restApiUrl, string requestData, out string responseMessage);
        void SetContentLayoutState(string ip, string restApiUrl, string requestData, out string responseMessage);
        HttpStatusCode EndSession(string ip, string restApiUrl, out string responseMessage);
        HttpStatusCode GetPanoContentSavingAvailableFlag(string ip, string restApiUrl, out string responseMessage);
        void OpenWebSocket();
        void CloseWebSocket();
        int GetDeviceSystemName(string ipAddress);
    }
}
