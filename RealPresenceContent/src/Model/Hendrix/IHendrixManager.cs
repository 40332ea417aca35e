/*
 * Declares the contract for discovering Hendrix devices and controlling content sharing with them,
 * along with the enums its members take. Discovery results come through DectedHendixInfoList and
 * the HendrixDetected event, and beacon detection has start and stop calls. Device info is fetched
 * by IP either directly or through AsyncGetHendrixInfo with a callback. Content layout is read for
 * one panel id and view state, and changed for several ids at once with a PanelActions value.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace RealPresenceContent.Model.Hendrix
{

    /// <summary>
    /// Receives the HendrixInfo produced for an AsyncGetHendrixInfo request.
    /// </summary>
    public delegate void AsyncGetHendrixInfoResultCallback(Model.Hendrix.HendrixInfo result);

    public enum DeviceType
    {
        DEVICE_HENDRIX = 0,
        DEVICE_TRIO,
        DEVICE_GS,
        DEVICE_RICHARED,
        DEVICE_DEFAULT,
    }

    public enum DetectedType
    {
        DEVICE_GUID = 0,
        DEVICE_AIRPLAY,
        DEVICE_DEFAULT
    }

    public enum PanelViewState
    {
        /// <summary>
        /// allState is 0, so it is the default PanelViewState. The converters treat every state
        /// other than onstage the same way.
        /// </summary>
        allState = 0,
        onstage,
        minimized
    }

    public enum PanelActions
    {
        MINIMIZE_TO_TRAY = 0,
        MAXIMIZE_TO_FULL_SCREEN,
        ADD_TO_STAGE,
        RESTORE_FROM_FULL_SCREEN,
        SNAPSHOT_SOURCE,
        SNAPSHOT_STAGE,
        CLOSE
    }

    public interface IHendrixManager
    {
        List<HendrixInfo> DectedHendixInfoList { get; }
        event EventHandler<HendrixListEventArgs> HendrixDetected;
        event EventHandler<OpenWebSocketForCloudEventArgs> OpenWebSocketForCloudErrorNotified;
        event EventHandler<CloudFileEventArgs> CloudFileStateChangeDetected;
        event EventHandler<CloudFileSwitchBtnEnableEventArgs> CloudFileSwitchBtnEnableStateChangeDetected;
        event EventHandler<LocalFileEventArgs> LocalFileStateChangeDetected;
        event EventHandler<LocalFileEventArgs> LocalFileToolBarStateChangeDetected;
        event EventHandler<LocalFileSwitchBtnEnableEventArgs> LocalFileSwitchBtnEnableStateChangeDetected;
        event EventHandler<LocalFileSwitchBtnEnableEventArgs> LocalFileToolBarSwitchBtnEnableStateChangeDetected;
        event EventHandler<SystemNameGotEventArgs> SystemNameGot;
        HttpStatusCode LastHttpErrCode { get; }
        HendrixInfo GetHendrixInfo(string ipAddress);
        int GetTrioInfo(string ipAddress);
        void AddTrioCallBack();
        void RemoveTrioCallBack();
        void AsyncGetHendrixInfo(string ipAddress, AsyncGetHendrixInfoResultCallback resultCallback);
        string GetUserNameForPair();
        void StartBeaconDetect();
        void StopBeaconDetect();
        void TriggerPin(string hendrixIp);
        bool GetPanoContentSavingAvailableFlag(string ip, string pinCode);
        ContentLayoutState GetContentLayoutState(string ip, string id, PanelViewState state, string pinCode);
        string GetHendrixCurrentVersion(string ip);
        bool GetLayoutControlSupportFlag();
        void SetContentLayoutState(string ip, string[] id, PanelActions action, string pinCode);
        /// <summary>
        /// Reports success as the return value and the HTTP status through the out parameter.
        /// </summary>
        bool EndSession(string ip, string pinCode, out HttpStatusCode statusCode);
        void OpenWebSocket();
        void CloseWebSocket();
    }
}
