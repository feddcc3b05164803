/*
 * Maps true to a 48-pixel grid row height and false to zero, collapsing the row; binding back is
 * unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MagicalFinder.WPF
{
    class BooleanHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a bool, so any other value throws.
            return (bool)value ? new GridLength(48) : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
