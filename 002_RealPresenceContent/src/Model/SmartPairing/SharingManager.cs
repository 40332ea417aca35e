using System;
using System.Collections.Generic;
using RealPresenceContent.ViewModel;

namespace RealPresenceContent.Model.SmartPairing
{
    /// <summary>
    /// What is being shared to the room, and the room's layout control over it.
    /// </summary>
    public class SharingManager
    {
        public static SharingManager Instance { get; } = new SharingManager();

        private SharingManager()
        {
        }

        public List<object> SharingItems { get; } = new List<object>();

        public string LocalContentSharingId { get; set; }

        public bool LayoutControlVisible { get; set; }

        public bool IsLocalContentSharing()
        {
            throw new NotImplementedException();
        }

        public object GetLocalContentSharing()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts sharing a local monitor (MonitorInfo) or application window (ApplicationInfo).
        /// </summary>
        public void ShareLocalContent(CommonAppMonInfo item)
        {
            throw new NotImplementedException();
        }

        public void SetLayoutControlVisibleState()
        {
            throw new NotImplementedException();
        }
    }
}
