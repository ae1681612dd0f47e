using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// The button's battery level in percent; NaN means no reading yet.
    /// </summary>
    public class BluetoothBatteryTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var level = (double)value;
            return double.IsNaN(level) ? "-" : $"{level:0}%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Red at or under the exhausted threshold, the same level that raises the battery
    /// notification.
    /// </summary>
    public class BluetoothBatteryTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var level = (double)value;
            if (double.IsNaN(level))
            {
                return Color.FromHex(AppConstants.DarkGrey);
            }
            return Color.FromHex(level <= AppConstants.BATTERY_EXHAUSTED_LEVEL_THRESHOLD ? AppConstants.Red : AppConstants.Green);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
