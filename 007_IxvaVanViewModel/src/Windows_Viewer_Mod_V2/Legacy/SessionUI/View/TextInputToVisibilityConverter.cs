/*
 * Chooses a visibility from two bound booleans.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxvaVan.Common
{
    public class TextInputToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed when the first value is false or the second is true; visible only for
            // (true, false). It is also visible when either value is not a bool.
            if (values[0] is bool && values[1] is bool)
            {
                var yes = (bool) values[0] == false || (bool) values[1];
                if (yes)
                    return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
