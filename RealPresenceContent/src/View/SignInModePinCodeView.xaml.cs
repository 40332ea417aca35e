using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RealPresenceContent.Model;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The PIN of a room PairingViewModel pairs with: it goes into the device, and the pairing
    /// starts again.
    /// </summary>
    public partial class SignInModePinCodeView : UserControl
    {
        private BaseDeviceInfo m_device;

        public SignInModePinCodeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The device is a HendrixInfo or a LegacyDeviceInfo; a Pano is asked to show its PIN.
        /// </summary>
        public void Initialize(BaseDeviceInfo device)
        {
            m_device = device;
            roomText.Text = string.IsNullOrEmpty(device.Name) ? device.IpAddress : device.Name;
            pinBox.Text = string.Empty;
            if (device is HendrixInfo)
            {
                Task.Run(() => ModuleContext.Instance.HendrixManager.TriggerPin(device.IpAddress));
            }
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (m_device is HendrixInfo)
            {
                ((HendrixInfo)m_device).PinCode = pinBox.Text.Trim();
            }
            else
            {
                ((LegacyDeviceInfo)m_device).Password = pinBox.Text.Trim();
            }
            ViewUtils.NavigateToTargetView(CentralViewType.PairingView, null);
            ViewUtils.WPFWindow().pairingView.ViewModel.StartPair(m_device);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils.MoveBackView();
        }
    }
}
