/*
 * One-way WPF binding converters. MachineNameConvertor cuts a string at its last colon, and
 * InverseVisiblityConverter2 flips a Visibility between shown and collapsed. Each converter
 * returns the input unchanged when it is not the kind it expects, and ConvertBack throws in both.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ObriTo.Common
{    
    internal class MachineNameConvertor : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String realValue = value as String;

            if (realValue != null)
            {
                // Only the last colon is cut: "host:5900" gives "host", "a:b:c" gives "a:b", and a
                // string with no colon passes through whole.
                int iLastIndex = realValue.LastIndexOf(":");

                if (iLastIndex != -1)
                {
                    realValue = realValue.Substring(0, iLastIndex);
                }

                return realValue;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    internal class InverseVisiblityConverter2 : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                // The value must be a boxed Visibility when the target is Visibility, or the
                // unboxing cast throws. Hidden counts as not visible, so both Hidden and Collapsed
                // map to Visible, and Visible maps to Collapsed.
                Visibility visibility = (Visibility)value;

                if (visibility == Visibility.Collapsed || visibility == Visibility.Hidden)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }

                return visibility;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
