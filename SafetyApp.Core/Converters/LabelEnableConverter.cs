using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// Text colour of a label beside a control: white when the control is enabled, grey when not.
    /// </summary>
    public class LabelEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.FromHex((bool)value ? AppConstants.White : AppConstants.DarkGrey);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
