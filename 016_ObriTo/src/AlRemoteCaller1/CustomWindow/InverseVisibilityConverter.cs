/*
 * One-way value converter that turns Visible into Collapsed and maps every other Visibility,
 * including Hidden, to Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObriTo {
    public class InverseVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Unboxing throws if value is null or not a Visibility.
            if ((Visibility)value == Visibility.Visible) {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
