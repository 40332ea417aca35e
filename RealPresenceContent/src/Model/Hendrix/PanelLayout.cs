using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RealPresenceContent.Model.Hendrix
{
    /// <summary>
    /// One panel's state as the room reports it. The state travels as its name ("onstage"), read
    /// through State; a missing or unknown name reads as allState.
    /// </summary>
    [DataContract]
    public class ReportedPanelState
    {
        [DataMember(IsRequired = false)]
        public bool restorable { get; set; }

        [DataMember(Name = "state", IsRequired = false)]
        public string state { get; set; }

        public PanelViewState State
        {
            get
            {
                PanelViewState panelState;
                return Enum.TryParse(state, out panelState) ? panelState : PanelViewState.allState;
            }
        }
    }

    /// <summary>
    /// A panel's state in the sourceId format.
    /// </summary>
    [DataContract]
    public class StateChangedPanelView : ReportedPanelState
    {
        [DataMember(IsRequired = false)]
        public string sourceId { get; set; }
    }

    /// <summary>
    /// A panel's state in the panelId format.
    /// </summary>
    [DataContract]
    public class StateChangedPanelView_NewVersion : ReportedPanelState
    {
        [DataMember(IsRequired = false)]
        public string panelId { get; set; }
    }

    [DataContract]
    public class NotifiedPanelViewsState
    {
        [DataMember(IsRequired = false)]
        public List<StateChangedPanelView> stateChangedObjs { get; set; }
    }

    [DataContract]
    public class NotifiedPanelViewsState_NewVersion
    {
        [DataMember(IsRequired = false)]
        public NotifiedPanelViews panelViews { get; set; }
    }

    [DataContract]
    public class NotifiedPanelViews
    {
        [DataMember(IsRequired = false)]
        public List<StateChangedPanelView_NewVersion> stateChangedObjs { get; set; }
    }

    /// <summary>
    /// The reply of GET rest/current/uicontrol/panel: the room's content panels.
    /// </summary>
    [DataContract]
    public class ContentLayoutState
    {
        [DataMember(IsRequired = false)]
        public List<StateChangedPanelView_NewVersion> panels { get; set; }
    }

    /// <summary>
    /// The body of POST rest/current/uicontrol/panel; the action travels as its name.
    /// </summary>
    [DataContract]
    public class SetPanelStateBody
    {
        [DataMember(IsRequired = false)]
        public List<string> panelIds { get; set; }

        public PanelActions Action { get; set; }

        [DataMember(Name = "action", IsRequired = false)]
        private string ActionName
        {
            get { return Action.ToString(); }
            set { Action = (PanelActions)Enum.Parse(typeof(PanelActions), value); }
        }
    }
}
