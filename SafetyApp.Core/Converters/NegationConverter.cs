/*
 * Inverts a bool both ways, so it also works in two-way bindings; a null or non-bool value throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    public class NegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
