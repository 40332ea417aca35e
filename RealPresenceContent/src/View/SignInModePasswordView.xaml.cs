/*
 * Takes a password for a legacy room and stores it on the LegacyDeviceInfo given to Initialize. It
 * then shows the pairing view and starts pairing again with that same device object. Initialize
 * must be called before Submit.
 */
using System.Windows;
using System.Windows.Controls;
using RealPresenceContent.Model;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The password of a legacy room PairingViewModel pairs with: it goes into the device, and the
    /// pairing starts again.
    /// </summary>
    public partial class SignInModePasswordView : UserControl
    {
        private LegacyDeviceInfo m_device;

        public SignInModePasswordView()
        {
            InitializeComponent();
        }

        public void Initialize(LegacyDeviceInfo device)
        {
            m_device = device;
            roomText.Text = string.IsNullOrEmpty(device.Name) ? device.IpAddress : device.Name;
            passwordBox.Password = string.Empty;
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            // Written into the object passed to Initialize, so StartPair receives the new password
            // with the device.
            m_device.Password = passwordBox.Password;
            ViewUtils.NavigateToTargetView(CentralViewType.PairingView, null);
            ViewUtils.WPFWindow().pairingView.ViewModel.StartPair(m_device);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils.MoveBackView();
        }
    }
}
