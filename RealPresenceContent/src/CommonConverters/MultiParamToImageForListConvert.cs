/*
 * Picks the maximize or restore button image for a panel in a list from four inputs: its view
 * state, a local-connect selection flag, and the button's pressed and hovered flags. The six
 * images are loaded once into static fields, and every call returns those same objects, shared by
 * all instances. Restore images apply only when the panel is onstage and selected. Press outranks
 * hover, which outranks the normal image.
 */
using RealPresenceContent.Model.Hendrix;
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RealPresenceContent.CommonConverters
{
    public class MultiParamToImageForListConvert : IMultiValueConverter
    {
        private static BitmapImage imgMaxNormal  = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/LayoutControl/maximize_normal@2x.png"));
        private static BitmapImage imgMaxPress   = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/LayoutControl/maximize_press@2x.png"));
        private static BitmapImage imgMaxHover   = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/LayoutControl/maximize_hover@2x.png"));
        private static BitmapImage imgRestoreNormal    = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/LayoutControl/restore_normal@2x.png"));
        private static BitmapImage imgRestorePress     = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/LayoutControl/restore_press@2x.png"));
        private static BitmapImage imgRestoreHover     = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/LayoutControl/restore_hover@2x.png"));

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage result = null;
            if(values != null)
            {
                try
                {
                    // Expects exactly this order: a PanelViewState, then three bools. A missing,
                    // null or wrongly typed value makes a cast or index fail, and the catch then
                    // leaves the result null.
                    PanelViewState panelViewState = (PanelViewState)values[0];
                    bool localConnectSelected = (bool)values[1];
                    bool buttonPress = (bool)values[2];
                    bool mouseOvered = (bool)values[3];

                   // Example: a panel that is onstage but not selected, with the mouse over it,
                   // gives the maximize hover image. Minimized and allState always give maximize
                   // images.
                   if (panelViewState == PanelViewState.onstage && localConnectSelected)
                   {
                        // Pressed is checked before hovered, so a press while the mouse is over
                        // the button shows the pressed image.
                        if(buttonPress)
                        {
                            result = imgRestorePress;
                        }
                        else if(mouseOvered)
                        {
                            result = imgRestoreHover;
                        }
                        else
                        {
                            result = imgRestoreNormal;
                        }
                   }
                   else
                   {
                        if(buttonPress)
                        {
                            result = imgMaxPress;
                        }
                        else if(mouseOvered)
                        {
                            result = imgMaxHover;
                        }
                        else
                        {
                            result = imgMaxNormal;
                        }
                    }
                }
                catch
                {

                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
