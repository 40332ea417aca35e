using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RealPresenceContent.View
{
    /// <summary>
    /// A ContentControl in a bordered frame, for popups. It has no XAML of its own, since WPF does
    /// not let content defined with a XAML class carry names from the page that uses it.
    /// </summary>
    public class BubbleFrameControl : ContentControl
    {
        public BubbleFrameControl()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.White);
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            border.SetValue(Border.PaddingProperty, new Thickness(8));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(BubbleFrameControl)) { VisualTree = border };
        }
    }
}
