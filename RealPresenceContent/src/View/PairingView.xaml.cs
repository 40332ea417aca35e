using System.Windows;
using System.Windows.Controls;
using RealPresenceContent.ViewModel.SignInMode;

namespace RealPresenceContent.View
{
    /// <summary>
    /// Pairing in progress through PairingViewModel, with a way to cancel it.
    /// </summary>
    public partial class PairingView : UserControl
    {
        public PairingView()
        {
            InitializeComponent();
            ViewModel = new PairingViewModel();
            DataContext = ViewModel;
        }

        public PairingViewModel ViewModel { get; private set; }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelPair();
        }
    }
}
