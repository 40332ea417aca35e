/*
 * Takes a room's password through PPCIPInputPasswdBoxViewModel and, on submit, starts a
 * SmartPairingManager connect on a worker thread. Initialize must run first, because the submit
 * handler reads the device stored there. While the view is visible, the shared PPCIP view model's
 * events are registered, so connect results reach it; hiding the view unregisters them.
 */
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
    /// The password of a room reached through the PPCIP view, taken through
    /// PPCIPInputPasswdBoxViewModel. The PPCIP view model's events are registered while shown.
    /// </summary>
    public partial class PasswordView : UserControl
    {
        private DeviceInfo m_device;
        private PPCIPInputPasswdBoxViewModel m_boxViewModel;

        public PasswordView()
        {
            InitializeComponent();
            // One box view model serves the view for its whole life, and both submit and cancel
            // reach the single handler below.
            m_boxViewModel = new PPCIPInputPasswdBoxViewModel(this);
            m_boxViewModel.PPCIPPasswdInputChanged += BoxViewModel_PPCIPPasswdInputChanged;
            IsVisibleChanged += PasswordView_IsVisibleChanged;
        }

        private PPCIPViewModel PpcipViewModel
        {
            // Looked up from the main window on each use rather than stored.
            get { return ViewUtils.WPFWindow().ppcipView.ViewModel; }
        }

        public void Initialize(DeviceInfo device)
        {
            m_device = device;
            // Falls back to the address when the room has no name, for example an empty RoomName
            // shows IpAddress.
            roomText.Text = string.IsNullOrEmpty(device.RoomName) ? device.IpAddress : device.RoomName;
            passwordBox.Password = string.Empty;
            statusText.Text = string.Empty;
            // A submit disables the button, and only the next Initialize enables it again.
            submitButton.IsEnabled = true;
        }

        private void PasswordView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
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

        /// <summary>
        /// A submitted password connects with it; a cancel goes back.
        /// </summary>
        private void BoxViewModel_PPCIPPasswdInputChanged(object sender, PPCIPPasswdInputEventArgs e)
        {
            // Any input that is not a submit counts as a cancel.
            if (!e.IsSubmit)
            {
                PpcipViewModel.IsPairing = false;
                ViewUtils.MoveBackView();
                return;
            }
            // Copied to a local so the background connect uses this submit's device even if
            // Initialize runs again meanwhile.
            DeviceInfo device = m_device;
            submitButton.IsEnabled = false;
            statusText.Text = StringUtils.GetString("PPA_PARING_CONNECTING_INFORMATION");
            // The connect's outcome comes back through the PPCIP view model's events, not through
            // this call.
            Task.Run(() => SmartPairingManager.SharedInstance().Connect("RPD-WIN", e.Password, device.IpAddress, device.DeviceType));
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            m_boxViewModel.SubmitInputWithPassword(passwordBox.Password);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_boxViewModel.CancelInput();
        }
    }
}
