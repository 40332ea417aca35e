using System.Windows.Controls;

namespace RealPresenceContent.View
{
    /// <summary>
    /// Paired with a room through the cloud: the pairing toolbar and the local content to share.
    /// </summary>
    public partial class SignInModePairedView : UserControl
    {
        public SignInModePairedView()
        {
            InitializeComponent();
        }
    }
}
