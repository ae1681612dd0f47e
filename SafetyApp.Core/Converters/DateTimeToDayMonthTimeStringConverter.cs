using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// A date and time as day, month and time, e.g. "14 Dec 15:30"; no value gives empty text.
    /// </summary>
    public class DateTimeToDayMonthTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? dateTime.ToString("dd MMM HH:mm", culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
