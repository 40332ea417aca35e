using System.Windows;
using System.Windows.Controls;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel.PPCIP;

namespace RealPresenceContent.View
{
    /// <summary>
    /// Pairing with a typed room address through PPCIPViewModel. The view model's events are
    /// registered while this view is shown.
    /// </summary>
    public partial class PPCIPView : UserControl
    {
        public PPCIPView()
        {
            InitializeComponent();
            ViewModel = new PPCIPViewModel();
            DataContext = ViewModel;
            IsVisibleChanged += PPCIPView_IsVisibleChanged;
        }

        public PPCIPViewModel ViewModel { get; private set; }

        /// <summary>
        /// A null address keeps the one in the box and the view model's state (its error paths
        /// re-show the view so); an address opens the view afresh.
        /// </summary>
        public void Initialize(bool isManualInput, string address)
        {
            ViewModel.IsPairFromManualInput = isManualInput;
            if (address != null)
            {
                ViewModel.ClearStatus();
                ipAddressBox.Text = address;
                // TextChanged does not fire when the box already holds the address.
                ViewModel.PairIpAddress = ipAddressBox.Text.Trim();
            }
        }

        private void PPCIPView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ViewModel.RegisterEvents();
            }
            else
            {
                ViewModel.UnregisterEvents();
            }
        }

        /// <summary>
        /// A valid address asks the room whether it is in a session, for End session.
        /// </summary>
        private void ipAddressBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.PairIpAddress = ipAddressBox.Text.Trim();
            if (Util.IsValidIpv4Address(ViewModel.PairIpAddress))
            {
                ViewModel.TriggerInSessionQuery = true;
            }
        }

        private void Pair_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ConnectPPCIP();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelPair();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils.NavigateToTargetView(CentralViewType.DeviceListView, null);
        }

        private void EndSession_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.EndSession();
        }
    }
}
