/*
 * Event argument types for room and panel updates: a room list, a cloud or local file's panel
 * state with whether it can be restored, a switch button's enabled state, and a room's system name
 * with its address. The types that carry data set it in the constructor, and the private setters
 * keep it unchanged afterwards.
 */
using System;
using System.Collections.Generic;

namespace RealPresenceContent.Model.Hendrix
{
    public class HendrixListEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later changes to that list show through
        /// HendrixList.
        /// </summary>
        public HendrixListEventArgs(List<HendrixInfo> hendrixList)
        {
            HendrixList = hendrixList;
        }

        public List<HendrixInfo> HendrixList { get; private set; }
    }

    /// <summary>
    /// Carries no data; raising the event is the whole message.
    /// </summary>
    public class OpenWebSocketForCloudEventArgs : EventArgs
    {
    }

    public class CloudFileEventArgs : EventArgs
    {
        /// <summary>
        /// The file id ties the state to one cloud file; restorable is passed through unchanged as
        /// CurrentRestorable.
        /// </summary>
        public CloudFileEventArgs(string fileId, PanelViewState state, bool restorable)
        {
            FileId = fileId;
            CurrentState = state;
            CurrentRestorable = restorable;
        }

        public string FileId { get; private set; }
        public PanelViewState CurrentState { get; private set; }
        public bool CurrentRestorable { get; private set; }
    }

    public class CloudFileSwitchBtnEnableEventArgs : EventArgs
    {
        public CloudFileSwitchBtnEnableEventArgs(string fileId, bool enableState)
        {
            FileId = fileId;
            EnableState = enableState;
        }

        public string FileId { get; private set; }
        public bool EnableState { get; private set; }
    }

    public class LocalFileEventArgs : EventArgs
    {
        public LocalFileEventArgs(PanelViewState state, bool restorable)
        {
            CurrentState = state;
            CurrentRestorable = restorable;
        }

        public PanelViewState CurrentState { get; private set; }
        public bool CurrentRestorable { get; private set; }
    }

    public class LocalFileSwitchBtnEnableEventArgs : EventArgs
    {
        public LocalFileSwitchBtnEnableEventArgs(bool enableState)
        {
            EnableState = enableState;
        }

        public bool EnableState { get; private set; }
    }

    public class SystemNameGotEventArgs : EventArgs
    {
        /// <summary>
        /// The name and the address travel together, so a handler can tell which room the name
        /// belongs to.
        /// </summary>
        public SystemNameGotEventArgs(string sysName, string ip)
        {
            SysName = sysName;
            IpAdress = ip;
        }

        public string SysName { get; private set; }
        public string IpAdress { get; private set; }
    }
}
