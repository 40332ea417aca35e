/*
 * Returns the localized tooltip text for the share toolbar's size button from a panel view state
 * and a hold-down flag, looked up by resource key through StringUtils.GetString. Only an onstage
 * state with hold-down set gives the restore tip. Every other pair gives the maximize tip.
 */
using System;
using System.Text;
using System.Windows.Data;

using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.CommonConverters
{
    public class MutilPanelStatusToToolTipStringConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string tipString = string.Empty;
            if (values != null)
            {
                try
                {
                    // Expects the state first and the bool second. Null, unset or missing values
                    // make the cast fail, and the catch then returns an empty string.
                    PanelViewState state = (PanelViewState)values[0];
                    bool isHoldDown = (bool)values[1];
                    if (state == PanelViewState.onstage && isHoldDown)
                    {
                        tipString = StringUtils.GetString("PPA_SHARING_TOOL_BAR_RESTORE_TIP");
                    }
                    else if (state == PanelViewState.onstage && !isHoldDown)
                    {
                        tipString = StringUtils.GetString("PPA_SHARING_TOOL_BAR_MAXIMIZE_TIP");
                    }
                    else
                    {
                        tipString = StringUtils.GetString("PPA_SHARING_TOOL_BAR_MAXIMIZE_TIP");
                    }
                }
                catch
                {
                }
            }
            return tipString;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
