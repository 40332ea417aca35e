/*
 * Backs the content-sharing toolbar with bindable state. Whether content is being sent starts from
 * the PPCIP play status read when the view model is created. It then follows that status through
 * the PlayContentStatusChanged handler attached in the constructor, and UnRegisterEvents detaches
 * that handler again. IsCloudSharing and IsPPCIPPlaying are computed on each read, while the other
 * flags, the display name and the resolution list are stored values that raise change
 * notifications when set.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using RealPresenceContent.Utilities;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.Configuration;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.ViewModel.PPCIP;

namespace RealPresenceContent.ViewModel
{
    public class ShareContentToolbarViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached once per instance; the event subscription and IsPPCIPPlaying both go through it.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        
        private bool isApplicationContentClosed;
        /// <summary>
        /// Seeded at construction so the toolbar is correct before any status change arrives.
        /// Playing and ContentCovered both count as sending and every other status as not sending,
        /// the same rule the event handler applies.
        /// </summary>
        private bool isSendContent = SmartPairingUIManager.SharedInstance().SmartPairingManager.PPCIP.CurrentPlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.Playing
                            || SmartPairingUIManager.SharedInstance().SmartPairingManager.PPCIP.CurrentPlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.ContentCovered;
        public bool IsSendContent
        {
            get { return isSendContent; }
            set
            {
                // Notifies only on a real change, so repeated events with the same status do not
                // refresh the binding.
                if (isSendContent != value)
                {
                    isSendContent = value;
                    OnPropertyChanged("IsSendContent");
                }
            }
        }
        public bool IsCloudSharing
        {
            // Read live from the cloud pairing manager. Nothing here raises a notification for it,
            // so a view sees a new value only when it reads it again.
            get { return ModuleContext.Instance.PholioManager.CurrentPairStatus == CLOUD_PAIR_STATUS.SHARING; }
        }
        public bool IsPPCIPPlaying
        {
            get
            {
                // Reads SmartPairingManager.PlayContentStatus rather than the PPCIP status and
                // counts only Playing. While content is ContentCovered this is false even though
                // IsSendContent is true.
                _isPPCIPPlaying = smartPairingUIMgr.SmartPairingManager.PlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.Playing;
                return _isPPCIPPlaying;
            }
        }
        
        private bool isVideoMute;
        private bool isWhiteBoardVisible;
        private string _h323DisplayName;
        private bool _isPPCIPPlaying;

        public ShareContentToolbarViewModel()
        {
            LogManager.Debug("AppToolBarViewModel::AppToolBarViewModel constructor enter");
            registerEvents();
            LogManager.Debug("AppToolBarViewModel::AppToolBarViewModel constructor exit");
        }

        private void registerEvents()
        {
            // Removing before adding leaves exactly one subscription even if this runs again.
            // Removing a handler that is not attached does nothing, and the new delegate matches
            // the old one because it wraps the same method on the same instance.
            smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= new EventHandler<RealPresenceContent.Model.SmartPairing.PlayContentStatusChangedEventArgs>(PPCIP_PlayContentStatusChanged);
            smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged += new EventHandler<RealPresenceContent.Model.SmartPairing.PlayContentStatusChangedEventArgs>(PPCIP_PlayContentStatusChanged);
        }

        void PPCIP_PlayContentStatusChanged(object sender, RealPresenceContent.Model.SmartPairing.PlayContentStatusChangedEventArgs e)
        {
            if (e.PlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.Playing
                || e.PlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.ContentCovered)
            {
                IsSendContent = true;
            }
            else
            {
                IsSendContent = false;
            }
            // IsPPCIPPlaying has no setter, so this notification is what makes bound views call
            // its getter again after a status change.
            OnPropertyChanged("IsPPCIPPlaying");
        }

        public void UnRegisterEvents()
        {
            // Must be called when the toolbar is discarded. Otherwise the PPCIP event keeps a
            // reference to this view model and keeps invoking the handler.
            smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= new EventHandler<RealPresenceContent.Model.SmartPairing.PlayContentStatusChangedEventArgs>(PPCIP_PlayContentStatusChanged);
        }

        private void mediaSession_AppContentFileChanged(object sender, EventArgs e)
        {
            LogManager.Debug(">>>>>>add app content file changed event handler in app toolbar viewmodel");
            // Goes through the property so the closed flag is announced to the view.
            IsApplicationContentClosed = true;
        }

        public bool IsWhiteBoardVisible
        {
            get { return isWhiteBoardVisible; }
            set
            {
                if (isWhiteBoardVisible != value)
                {
                    isWhiteBoardVisible = value;
                    OnPropertyChanged("IsWhiteBoardVisible");
                }
            }
        }


        public bool IsApplicationContentClosed
        {
            get { return isApplicationContentClosed; }
            set
            {
                // Unlike IsSendContent, this and the following toolbar flags notify on every set,
                // even when the value is unchanged.
                isApplicationContentClosed = value;
                OnPropertyChanged("IsApplicationContentClosed");
            }
        }

        private bool maxRestoreBtnIsChecked = false;
        public bool MaxRestoreBtnIsChecked
        {
            get { return maxRestoreBtnIsChecked; }
            set
            {
                maxRestoreBtnIsChecked = value;
                OnPropertyChanged("MaxRestoreBtnIsChecked");
            }
        }
        private bool maxRestoreBtnIsEnable = false;
        public bool MaxRestoreBtnIsEnable
        {            
            get
            {
                return maxRestoreBtnIsEnable;
            }
            set
            {
                maxRestoreBtnIsEnable = value;
                LogManager.Debug("MaxRestoreBtnIsEnable change: " + maxRestoreBtnIsEnable.ToString());
                OnPropertyChanged("MaxRestoreBtnIsEnable");
            }
        }
       
        private PanelViewState state;
        public PanelViewState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                OnPropertyChanged("State");
            }
        }

        private bool restorable = false;
        public bool Restorable
        {
            get { return restorable; }
            set
            {
                restorable = value;
                OnPropertyChanged("Restorable");
            }
        }

        private bool zoomBtnEnable;
        public bool ZoomBtnEnable
        {
            get { return zoomBtnEnable; }
            set
            {
                zoomBtnEnable = value;
                OnPropertyChanged("ZoomBtnEnable");
            }
        }


        /// <summary>
        /// The zoom button starts checked, while the maximize/restore button starts unchecked and
        /// disabled.
        /// </summary>
        private bool zoomBtnChecked = true;
        public bool ZoomBtnChecked
        {
            get { return zoomBtnChecked; }
            set
            {
                zoomBtnChecked = value;
                OnPropertyChanged("ZoomBtnChecked");
            }
        }

        private bool zoomBtnVisibile;
        public bool ZoomBtnVisibile
        {
            get { return zoomBtnVisibile; }
            set
            {
                zoomBtnVisibile = value;
                OnPropertyChanged("ZoomBtnVisibile");
            }
        }

        public string H323DisplayName
        {
            get { return _h323DisplayName; }
            set
            {
                // Notifies only when the name actually differs, using ordinal string comparison.
                if (value != _h323DisplayName)
                {
                    _h323DisplayName = value;
                    base.OnPropertyChanged("H323DisplayName");
                }
            }
        }

        /// <summary>
        /// Starts as an empty collection. Item additions and removals notify through the collection
        /// itself, so the ResolutionList notification matters only when the whole collection is
        /// replaced.
        /// </summary>
        private ObservableCollection<string> m_resolutionList = new ObservableCollection<string>();
        public ObservableCollection<string> ResolutionList
        {
            get
            {
                return m_resolutionList;
            }
            set
            {
                // Compares references, so assigning the same collection instance again raises
                // nothing.
                if (m_resolutionList != value)
                {
                    m_resolutionList = value;
                    OnPropertyChanged("ResolutionList");
                }
            }
        }
    }
}
