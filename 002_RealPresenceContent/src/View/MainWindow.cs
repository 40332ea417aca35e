using System.Windows;
using System.Windows.Controls;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The program's main window.
    /// </summary>
    public class MainWindow : Window
    {
        public ShareContentToolbar ToolBar { get; set; }
        public SignInModePairedView SignInModePairedView { get; set; }
        public StandAlonePairedView StandAlonePairedView { get; set; }

        public void RestoreWindow()
        {
            throw new System.NotImplementedException();
        }
    }

    public class SignInModePairedView : UserControl
    {
        public LocalShareListControl localShareList;
        public PairToolbar PairToolBar;
    }

    public class StandAlonePairedView : UserControl
    {
        public LocalShareListControl shareListControl;
    }

    public class BubbleFrameControl : ContentControl
    {
    }

    public class StatisticsWindow : Window
    {
    }

    public class LocalShareListControl : UserControl
    {
        public class ShareBorderDrawing
        {
            public System.Windows.Threading.DispatcherTimer refreshTimer;
            public bool HasBorders;
        }

        public ShareBorderDrawing DrawingObject { get; } = new ShareBorderDrawing();

        public void ClearDrawing()
        {
            throw new System.NotImplementedException();
        }
    }
}
