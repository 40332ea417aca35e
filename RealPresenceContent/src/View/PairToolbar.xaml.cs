/*
 * A WPF toolbar for an active pairing that shows what the app is paired to and lets the user
 * unpair or end the session. Each time it becomes visible, it fills the connect hint with the
 * local device name, or with CloudLocationName when only a cloud pairing is active. The menu
 * toggle either goes straight to the unpair confirmation or opens a popup. That popup adds an
 * end-session button only for a Hendrix device whose model is unknown or contains "Pano".
 * Room-device disconnect events arrive through the PPCIP manager and are moved onto the UI thread.
 */
using RealPresenceContent;
using RealPresenceContent.Model.Pholio;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace RealPresenceContent.View
{
    /// <summary>
    /// Interaction logic for PairToolbar.xaml
    /// </summary>
    public partial class PairToolbar : UserControl
    {
        /// <summary>
        /// Read only when the toolbar turns visible, so it must be assigned before then to appear
        /// in the hint.
        /// </summary>
        public string CloudLocationName = string.Empty;
        public PairToolbar()
        {
            InitializeComponent();
            this.IsVisibleChanged += PairToolbar_IsVisibleChanged;
            // The status event may be raised off the UI thread, so the handler is queued onto the
            // Dispatcher before it touches endSessionButton.
            PPCIPManager.SharedInstance().RoomDeviceConnectionStatusChanged += (s, e) => Dispatcher.BeginInvoke(new Action(() => PPCIP_RoomDeviceConnectionStatusChanged(s, e)));
        }

        private void PPCIP_RoomDeviceConnectionStatusChanged(object sender, RoomDeviceConnectionStatusChangedEventArgs e)
        {
            // Only a disconnect hides end session; other statuses leave it alone until the next
            // menu click decides again.
            if (e.Status == STATUS.DISCONNECTED)
            {
                endSessionButton.Visibility = Visibility.Collapsed;
            }
        }

        private void PairToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a hidden-to-visible change refreshes the hint; hiding unchecks the menu toggle
            // so it starts closed next time.
            if (false == (bool)e.OldValue && true == (bool)e.NewValue)
            {
                // The local device name wins over the cloud location; if neither applies, the hint
                // keeps whatever text it had before.
                if (!string.IsNullOrEmpty(SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName))
                {
                    string deviceName = SmartPairingManager.SharedInstance().CurrentConnectItem.DeviceName;
                    ConnectHint.Text = deviceName;
                    ConnectHint.ToolTip = deviceName;
                }
                else if (PholioManager.Instance.CurrentPairStatus == CLOUD_PAIR_STATUS.PAIRED)
                {
                    ConnectHint.Text = CloudLocationName;
                    ConnectHint.ToolTip = CloudLocationName;
                }
            }
            else
            {
                // reset view
                unpairMenuButton.IsChecked = false;
            }
        }

        private void unpairButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the user picks Yes. The local pair duration is always
            // recorded, and the cloud duration is recorded only while cloud pairing is PAIRED,
            // each measured from its own start time.
            if (MessageBoxResult.Yes == CustomMessageBox.Show(StringUtils.GetString("PPA_UNPAIR_CONFIRMATION"), MessageBoxButton.YesNo))
            {
                LogManager.Debug("PairToolbar::User clicked unpair button and confirmed disconnect");
                ModuleContext.Instance.DataCollectionInfoManager.InsertDataCollectionDurationInfo(Model.DataCollection.DataCollectionType.DURATION,
                                                                                                 Model.DataCollection.DataCollectionAction.localPairDuration,
                                                                                                 ModuleContext.Instance.DataCollectionInfoManager.localPairStartTime);
                if (ModuleContext.Instance.PholioManager.CurrentPairStatus == CLOUD_PAIR_STATUS.PAIRED)
                {
                    ModuleContext.Instance.DataCollectionInfoManager.InsertDataCollectionDurationInfo(Model.DataCollection.DataCollectionType.DURATION,
                                                                                                 Model.DataCollection.DataCollectionAction.cloudPairDuration,
                                                                                                 ModuleContext.Instance.DataCollectionInfoManager.cloudPairStartTime);
                }
                // The stop is flagged as user-initiated before Unpair runs.
                ViewUtils.IsLocalContentStoppedByUser = true;
                ViewUtils.Unpair();
            }
        }

        private void endSessionButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes == CustomMessageBox.Show(StringUtils.GetString("PPA_PAIRED_ENDSESSION_CONFIRM"), MessageBoxButton.YesNo))
            {
                // Both flags are set before the request is sent, and no local unpair is called
                // here.
                ViewUtils.IsLocalContentStoppedByUser = true;
                // mark user has triggered the unpair by end session
                ViewUtils.IsUserUnpair = true;
                // send end Session to hendrix device
                System.Net.HttpStatusCode code;
                ModuleContext.Instance.HendrixManager.EndSession(SmartPairingManager.SharedInstance().CurrentConnectItem.IP,
                                                                 SmartPairingManager.SharedInstance().CurrentConnectItem.PPCIPPassword,
                                                                 out code);

            }
        }

        private void unpairMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click first resets to no end-session button and a 5-unit bottom margin. Only
            // the Pano path below changes the margin to (0,5,0,0), so the unpair button sits flush
            // against the end-session button.
            endSessionButton.Visibility = Visibility.Collapsed;
            if (this.unpairButton.Margin.Bottom != 5)
            {
                this.unpairButton.Margin = new Thickness(0.0, 5.0, 0.0, 5.0);
            }

            // Any device that is not Hendrix skips the popup and goes straight to the unpair
            // confirmation.
            if (PPCIPManager.SharedInstance().CurrentConnectItem.DeviceType != Model.GsHdxDevice.DEVICE_TYPE.HENDRIX)
            {
                unpairButton_Click(sender, e);
                return;
            }
            if (ModuleContext.Instance.HendrixManager.GetHendrixInfo(PPCIPManager.SharedInstance().CurrentConnectItem.IP) is Model.Hendrix.HendrixInfo hendrixInfo)
            {
                // A Hendrix device that reports a non-empty model without "Pano" also unpairs
                // directly. If the info lookup fails or the model is empty, control falls through
                // to the popup.
                if (!string.IsNullOrEmpty(hendrixInfo.Data.model) && !hendrixInfo.Data.model.Contains("Pano"))
                {
                    unpairButton_Click(sender, e);
                    return;
                }
            }

            // End session is shown only when the toggle is checked and the popup is not already
            // open, but the popup is opened either way.
            if (true == unpairMenuButton.IsChecked)
            {
                if (!tipBubblePopup.IsOpen)
                {
                    endSessionButton.Visibility = Visibility.Visible;
                    if (this.unpairButton.Margin.Bottom != 0)
                    {
                        this.unpairButton.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
                    }
                }
            }
            tipBubblePopup.IsOpen = true;
        }

        private void tipBubblePopup_Opened(object sender, EventArgs e)
        {
            // The popup opens on the side facing inward, to the left for right-handed use.
            if (ViewUtils.IsRightHanded)
            {
                tipBubblePopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
            }
            else
            {
                tipBubblePopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            }
        }
    }
}
