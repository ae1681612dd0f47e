using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// A status icon is shown solid when its feature is on and faded when it is off.
    /// </summary>
    public class ImageOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1.0 : 0.3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
