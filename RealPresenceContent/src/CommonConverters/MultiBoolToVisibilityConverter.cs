/*
 * Combines several bound values into one Visibility, which is Collapsed unless the chosen rule
 * passes. The converter parameter picks the rule. With no parameter, or a string whose length is
 * neither 1 nor the number of values, every value must be true. With a one-character parameter,
 * any one value must match it. With a parameter as long as the values list, each value must match
 * its own character. A null values array gives Collapsed, and converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RealPresenceContent.CommonConverters
{
    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(Object[] values, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility resultVis = Visibility.Collapsed;

            if (values != null)
            {
                // Example: three values with parameter "10" fall to the all-true rule, because
                // that length is neither 1 nor 3.
                if (parameter == null || (parameter.ToString().Length != 1 && values.Length != parameter.ToString().Length))
                {
                    foreach (var v in values)
                    {
                        bool isVisibility;
                        // A value whose text does not parse as a bool leaves false, so it counts
                        // as false.
                        bool.TryParse(v.ToString(), out isVisibility);
                        if (!isVisibility)
                        {
                            return resultVis;
                        }
                    }
                    resultVis = Visibility.Visible;
                }
                else
                {
                    bool isResult = true;
                    string inputParameter = parameter.ToString();

                    for (int i = 0; i < values.Length; i++)
                    {
                        bool isVisibility;
                        bool.TryParse(values[i].ToString(), out isVisibility);

                        bool inputParam = false;
                        if (inputParameter.Length == 1)
                        {
                            // Only "0" means false and any other character means true. The first
                            // value equal to it ends the loop with Visible.
                            inputParam = inputParameter == "0" ? false : true;
                            if (isVisibility == inputParam)
                            {
                                isResult = true;
                                break;
                            }
                            else
                            {
                                isResult = false;
                            }
                        }
                        else
                        {
                            // Example: values true,false with parameter "10" give Visible. With
                            // "11" the second position fails and gives Collapsed.
                            inputParam = inputParameter[i] == '0' ? false : true;
                            if (isVisibility != inputParam)
                            {
                                isResult = false;
                                break;
                            }
                        }
                    }

                    resultVis = isResult ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return resultVis;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
