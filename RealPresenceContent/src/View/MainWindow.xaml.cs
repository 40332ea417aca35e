using System;
using System.Collections.Generic;
using System.Windows;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel.PPCIP;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The program's main window. It shows one view at a time, as ViewUtils asks.
    /// </summary>
    public partial class MainWindow : Window
    {
        private Dictionary<CentralViewType, UIElement> m_views;

        public MainWindow()
        {
            InitializeComponent();
            m_views = new Dictionary<CentralViewType, UIElement>
            {
                { CentralViewType.DeviceListView, deviceListView },
                { CentralViewType.PairingView, pairingView },
                { CentralViewType.PPCIPView, ppcipView },
                { CentralViewType.PinCodeView, pinCodeView },
                { CentralViewType.PasswordView, passwordView },
                { CentralViewType.SignInModePinCodeView, signInModePinCodeView },
                { CentralViewType.SignInModePasswordView, signInModePasswordView },
                { CentralViewType.SignInModePairedView, SignInModePairedView },
                { CentralViewType.StandAlonePairedView, StandAlonePairedView },
            };
            CurrentViewType = CentralViewType.DeviceListView;

            SmartPairingUIManager.SharedInstance().RoomDeviceDisconnected += SmartPairingUIManager_RoomDeviceDisconnected;
            PPCIPManager.SharedInstance().PlayContentStatusChanged += PPCIP_PlayContentStatusChanged;
        }

        /// <summary>
        /// The sharing toolbar while local content plays; null when none.
        /// </summary>
        public ShareContentToolbar ToolBar { get; set; }

        public CentralViewType CurrentViewType { get; private set; }

        /// <summary>
        /// Shows the view of the given type and collapses the others.
        /// </summary>
        public void ShowView(CentralViewType viewType)
        {
            LogManager.Debug("MainWindow::ShowView {0}", viewType);
            // The view left is collapsed first, so it drops its event handlers before the new one
            // attaches its own.
            m_views[CurrentViewType].Visibility = Visibility.Collapsed;
            CurrentViewType = viewType;
            m_views[viewType].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Brings the window back from minimized and to the front.
        /// </summary>
        public void RestoreWindow()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Show();
            Activate();
        }

        /// <summary>
        /// The room dropped the connection: a paired view goes back to the device list.
        /// </summary>
        private void SmartPairingUIManager_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CurrentViewType == CentralViewType.SignInModePairedView || CurrentViewType == CentralViewType.StandAlonePairedView)
                {
                    ViewUtils.NavigateToTargetView(CentralViewType.DeviceListView, null);
                }
            }));
        }

        /// <summary>
        /// Local content started playing: the window is minimized (the share list made the
        /// sharing toolbar before asking the room). The library raises this off the UI thread.
        /// </summary>
        private void PPCIP_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.PlayContentStatus == PlayContentStatus.Playing)
                {
                    WindowState = WindowState.Minimized;
                }
            }));
        }
    }
}
