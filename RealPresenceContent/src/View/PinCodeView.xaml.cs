/*
 * Takes a room's PIN and either connects with it through SmartPairingManager or, in end-session
 * mode, asks HendrixManager to end the room's session with it. Both calls run on worker threads.
 * The connect's outcome arrives through the PPCIP view model's events, which are registered while
 * this view is visible. The end-session status code is marshalled back through the Dispatcher to
 * EndSessionDone. Initialize must run before use, since it sets the device and the mode that
 * Submit reads.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel;
using RealPresenceContent.ViewModel.PPCIP;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The PIN of a room reached through the PPCIP view: connects with it, or in end-session mode
    /// ends the room's session with it. The PPCIP view model's events are registered while shown.
    /// </summary>
    public partial class PinCodeView : UserControl
    {
        private DeviceInfo m_device;
        private bool m_isEndSession;

        public PinCodeView()
        {
            InitializeComponent();
            IsVisibleChanged += PinCodeView_IsVisibleChanged;
        }

        private PPCIPViewModel PpcipViewModel
        {
            get { return ViewUtils.WPFWindow().ppcipView.ViewModel; }
        }

        /// <summary>
        /// A Pano is asked to show its PIN.
        /// </summary>
        public void Initialize(DeviceInfo device, bool isManualInput, bool isEndSession)
        {
            LogManager.DebugMethodEnter();
            m_device = device;
            m_isEndSession = isEndSession;
            roomText.Text = string.IsNullOrEmpty(device.RoomName) ? device.IpAddress : device.RoomName;
            pinBox.Text = string.Empty;
            statusText.Text = string.Empty;
            submitButton.IsEnabled = true;
            // Only Hendrix rooms get the request. It is started without awaiting, so Initialize
            // returns at once.
            if (device.DeviceType == GsHdxDevice.DEVICE_TYPE.HENDRIX)
            {
                Task.Run(() => ModuleContext.Instance.HendrixManager.TriggerPin(device.IpAddress));
            }
        }

        private void PinCodeView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                PpcipViewModel.RegisterEvents();
            }
            else
            {
                PpcipViewModel.UnregisterEvents();
            }
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed so that spaces typed around the PIN are not sent.
            string pin = pinBox.Text.Trim();
            DeviceInfo device = m_device;
            // Stays disabled until EndSessionDone fails or Initialize runs again; a connect never
            // re-enables it here.
            submitButton.IsEnabled = false;
            if (m_isEndSession)
            {
                Task.Run(() =>
                {
                    // Set by EndSession on the worker thread and read only after that call
                    // returns.
                    HttpStatusCode code;
                    ModuleContext.Instance.HendrixManager.EndSession(device.IpAddress, pin, out code);
                    // EndSessionDone touches controls, so it is queued to the UI thread instead of
                    // being called here.
                    Dispatcher.BeginInvoke(new Action(() => EndSessionDone(code)));
                });
                return;
            }

            statusText.Text = StringUtils.GetString("PPA_PARING_CONNECTING_INFORMATION");
            // The view model's connected handler names the room from SelectedInfo.
            PpcipViewModel.SelectedInfo = device;
            // Hendrix rooms pair under the user name HendrixManager gives; every other device type
            // uses the fixed client name.
            string clientName = device.DeviceType == GsHdxDevice.DEVICE_TYPE.HENDRIX ? ModuleContext.Instance.HendrixManager.GetUserNameForPair() : "RPD-WIN";
            Task.Run(() => SmartPairingManager.SharedInstance().Connect(clientName, pin, device.IpAddress, device.DeviceType));
        }

        /// <summary>
        /// An ended session goes back to the PPCIP view, which asks the room again.
        /// </summary>
        private void EndSessionDone(HttpStatusCode code)
        {
            // Both 200 and 204 count as a success. Any other code, for example 403, is shown as a
            // wrong PIN and lets the user try again.
            if (code == HttpStatusCode.OK || code == HttpStatusCode.NoContent)
            {
                ViewUtils.MoveBackView();
                PpcipViewModel.TriggerInSessionQuery = true;
            }
            else
            {
                statusText.Text = StringUtils.GetString("PPA_PPCIP_INVALID_PASSWORD");
                submitButton.IsEnabled = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before leaving, so that the PPCIP view no longer treats a pairing as
            // running.
            PpcipViewModel.IsPairing = false;
            ViewUtils.MoveBackView();
            // Only a connect still in Connecting is cancelled; a connected or idle manager is left
            // alone.
            if (SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connecting)
            {
                SmartPairingManager.SharedInstance().CancelConnect();
            }
        }
    }
}
