/*
 * Two one-way converters that turn a connected flag into the Connected or Disconnected text and
 * into green or red.
 */
using System;
using System.Globalization;
using SafetyApp.Core.Resources;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    public class BluetoothConnectionStatusTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool: null throws NullReferenceException and other types
            // throw InvalidCastException.
            return (bool)value ? AppResources.Connected : AppResources.Disconnected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only binding from source to view is supported.
            throw new NotSupportedException();
        }
    }

    public class BluetoothConnectionStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Colours come from hex strings in AppConstants.
            return Color.FromHex((bool)value ? AppConstants.Green : AppConstants.Red);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
