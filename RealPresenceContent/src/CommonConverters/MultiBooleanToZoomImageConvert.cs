using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RealPresenceContent.CommonConverters
{
    class MultiBooleanToZoomImageConvert : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] as enabled and values[1] as active, both bool. Disabled wins, so a
        /// disabled control shows the disabled icon whatever its active state. Null or unset values
        /// give a null image.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage result = null;
            if(values != null && values[0] is bool && values[1] is bool)
            {
                bool isEnable = (bool)values[0];
                bool isActive = (bool)values[1];
                if (isEnable)
                {
                    if(isActive)
                    {
                        // A new image is loaded on every call.
                        result = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/Zoom/Zoom_on.png"));
                    }
                    else
                    {
                        result = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/Zoom/Zoom_off.png"));
                    }
                }
                else
                {
                    result = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/Zoom/Zoom_disable.png"));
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
