using System.Windows.Controls;

namespace RealPresenceContent.View
{
    /// <summary>
    /// Paired with a room directly: the pairing toolbar and the local content to share.
    /// </summary>
    public partial class StandAlonePairedView : UserControl
    {
        public StandAlonePairedView()
        {
            InitializeComponent();
        }
    }
}
