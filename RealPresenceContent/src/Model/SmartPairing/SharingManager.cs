using System;
using System.Collections.Generic;
using RealPresenceContent.Model.DataCollection;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// What is being shared to the room, and the room's layout control over it.
    /// </summary>
    /// <remarks>
    /// No view or ViewUtils member is touched here: the views follow PPCIPManager's and
    /// HendrixManager's events themselves.
    /// </remarks>
    public class SharingManager
    {
        public static SharingManager Instance { get; } = new SharingManager();

        private SharingManager()
        {
            ModuleContext.Instance.HendrixManager.LocalFileStateChangeDetected += HendrixManager_LocalFileStateChangeDetected;
            SmartPairingManager.SharedInstance().PPCIP.PlayContentStatusChanged += PPCIP_PlayContentStatusChanged;
        }

        /// <summary>
        /// The local MonitorInfo or ApplicationInfo while it plays, and the cloud files shared.
        /// </summary>
        public List<object> SharingItems { get; } = new List<object>();

        /// <summary>
        /// The room's panel id of the local content, learned from the room's layout notices.
        /// </summary>
        public string LocalContentSharingId { get; set; }

        public bool LayoutControlVisible { get; set; }

        public bool IsLocalContentSharing()
        {
            return GetLocalContentSharing() != null;
        }

        /// <summary>
        /// The local item being shared: an ApplicationInfo or a MonitorInfo; null when none.
        /// </summary>
        public object GetLocalContentSharing()
        {
            return SharingItems.Find(item => item is CommonAppMonInfo);
        }

        /// <summary>
        /// Starts sharing a local monitor (MonitorInfo) or application window (ApplicationInfo).
        /// </summary>
        public void ShareLocalContent(CommonAppMonInfo item)
        {
            LogManager.DebugMethodEnter();
            ContentType contentType;
            int value;
            DataCollectionAction action;
            if (item is ApplicationInfo)
            {
                contentType = ContentType.CONTENT_TYPE_APPLICATION;
                value = ((ApplicationInfo)item).HWND;
                action = DataCollectionAction.shareLocalApplication;
            }
            else if (item is MonitorInfo)
            {
                contentType = ContentType.CONTENT_TYPE_MONITOR;
                // Index reads one-based; the room is given the zero-based screen index.
                value = ((MonitorInfo)item).Index - 1;
                action = DataCollectionAction.shareLocalMonitor;
            }
            else
            {
                LogManager.Error("ShareLocalContent - nothing to share");
                LogManager.DebugMethodExit();
                return;
            }

            // One local item at a time; the room names the panel of the new one anew. The item is
            // in the list before the room is asked, so its first layout notice finds it.
            SharingItems.RemoveAll(shared => shared is CommonAppMonInfo);
            LocalContentSharingId = null;
            SharingItems.Add(item);

            if (SmartPairingManager.SharedInstance().PPCIP.StartPlayingContent(contentType, value))
            {
                try
                {
                    ModuleContext.Instance.DataCollectionInfoManager.UpdateDataCollectionCountInfo(DataCollectionType.COUNT, action);
                }
                catch (Exception ex)
                {
                    LogManager.Exception(ex);
                }
            }
            else
            {
                SharingItems.Remove(item);
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Shows layout control when the room supports it (a Pano of version 2 or later), and
        /// then opens the room's websocket for its layout notices.
        /// </summary>
        public void SetLayoutControlVisibleState()
        {
            LogManager.DebugMethodEnter();
            LayoutControlVisible = ModuleContext.Instance.HendrixManager.GetLayoutControlSupportFlag();
            if (LayoutControlVisible)
            {
                ModuleContext.Instance.HendrixManager.OpenWebSocket();
            }
            LogManager.Debug("SetLayoutControlVisibleState - LayoutControlVisible: {0}", LayoutControlVisible);
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Keeps the shared item's State and ModuleContext.PanelRestorable, which the toolbar's
        /// maximize/restore reads, as the room reports them.
        /// </summary>
        private void HendrixManager_LocalFileStateChangeDetected(object sender, LocalFileEventArgs e)
        {
            LogManager.Debug("LocalFileStateChangeDetected - state: {0}, restorable: {1}", e.CurrentState, e.CurrentRestorable);
            CommonAppMonInfo item = GetLocalContentSharing() as CommonAppMonInfo;
            if (item != null)
            {
                item.State = e.CurrentState;
            }
            ModuleContext.Instance.PanelRestorable = e.CurrentRestorable;
        }

        /// <summary>
        /// Stopped local content leaves the list, and its panel id is forgotten.
        /// </summary>
        private void PPCIP_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
        {
            if (e.PlayContentStatus == PlayContentStatus.Stopped)
            {
                LogManager.Debug("PPCIP_PlayContentStatusChanged - local content stopped");
                SharingItems.RemoveAll(shared => shared is CommonAppMonInfo);
                LocalContentSharingId = null;
            }
        }
    }
}
