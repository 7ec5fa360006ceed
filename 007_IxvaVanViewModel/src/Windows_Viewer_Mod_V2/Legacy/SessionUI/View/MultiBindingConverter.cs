/*
 * Multi-binding converter that passes all bound values through together.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxvaVan.Common
{
    public class MultiBindingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Clone returns a new, shallow array, so the receiver never gets the binding's own
            // values array.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
