/*
 * Holds the bindable items for a picker of monitors and application windows. CommonAppMonInfo
 * supplies the send flag and panel state that both kinds share, and each raises a change
 * notification when set. MonitorInfo adds a name and a one-based index, and ApplicationInfo adds a
 * window handle, icon and name. ApplicationInfoEquality lets collections treat two ApplicationInfo
 * items as the same window when their HWND values match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;
using RealPresenceContent.Model.Configuration;

namespace RealPresenceContent.ViewModel
{
    public class CommonAppMonInfo : ViewModelBase
    {
        private bool bSend;
        private PanelViewState state;

        public bool IsSend
        {
            get
            {
                return bSend;
            }
            set
            {
                bSend = value;
                OnPropertyChanged("IsSend");
            }

        }
        public PanelViewState State
        {
            get { return state; }
            set
            {
                state = value;
                OnPropertyChanged("State");
            }
        }
    }

    public class MonitorInfo : CommonAppMonInfo
    {
        private string monitorname;
        private int nIndex;
        /// <summary>
        /// Unlike the base properties, MonitorName and Index raise no change notification, so a
        /// bound view sees new values only when it reads them again.
        /// </summary>
        public string MonitorName
        {
            get { return monitorname; }
            set
            {
                if (monitorname != value)
                {
                    monitorname = value;
                }

            }
        }
        public int Index
        {
            get
            {
                // The stored value is zero-based and shown one-based. After Index = 0 the getter
                // returns 1, and after Index = 2 it returns 3, so reading the value and writing it
                // back adds one each time.
                return nIndex + 1;
            }
            set
            {
                if (nIndex != value)
                {
                    nIndex = value;
                }
            }
        }
    }

    public class ApplicationInfo : CommonAppMonInfo
    {
        private int hwnd;
        private object appIcon;        
        private string appName;

        public object AppIcon
        {
            get 
            { 
                return appIcon; 
            }
            set 
            { 
                appIcon = value; 
                base.OnPropertyChanged("AppIcon"); 
            }
        }

        public string AppName
        {
            get
            {
                return appName;
            }

            set
            {
                appName = value;
                base.OnPropertyChanged("AppName");
            }
        }
       
        public int HWND
        {
            get
            {
                return hwnd;
            }
            set
            {
                hwnd = value;
                base.OnPropertyChanged("HWND");
            }
        }        

        /// <summary>
        /// Assigns through the properties, so each field raises its notification even during
        /// construction.
        /// </summary>
        public ApplicationInfo(int hWnd, bool send, object icon, string name)
        {
            HWND = hWnd;
            IsSend = send;
            AppIcon = icon;
            AppName = name;
        }        
    }

    public class ApplicationInfoEquality : IEqualityComparer<ApplicationInfo>
    {
        public bool Equals(ApplicationInfo x, ApplicationInfo y)
        {
            // Only the handle counts; icon, name, send flag and state are ignored.
            return x.HWND == y.HWND;
        }

        public int GetHashCode(ApplicationInfo obj)
        {
            if (obj == null) return 0;
            return obj.ToString().GetHashCode();
        }
    }

}
