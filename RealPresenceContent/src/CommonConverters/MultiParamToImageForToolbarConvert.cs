using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using RealPresenceContent.Model.Hendrix;

namespace RealPresenceContent.CommonConverters
{
    public class MultiParamToImageForToolbarConvert : IMultiValueConverter
    {
        /// <summary>
        /// Expects the panel state and the hold-down flag. Only onstage with hold-down set shows
        /// minimize; every other pair, including minimized or allState, shows full screen. Null or
        /// unset values give null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage result = null;
            if(values != null && values[0] is PanelViewState && values[1] is bool)
            {
                PanelViewState panelViewState = (PanelViewState)values[0];
                bool isHoldDown = (bool)values[1];

                if (panelViewState == PanelViewState.onstage && isHoldDown)
                {
                    result = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/ShareWindowToolBar/icon_minimize_normal.png"));
                }
                else
                {
                    result = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/ShareWindowToolBar/icon_full-screen_normal.png"));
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
