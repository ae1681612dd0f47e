using System;
using System.Globalization;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// Motion detection runs only while the user is monitored (the main page stops it on any
    /// other status), so its switches are enabled only then.
    /// </summary>
    public class MotionDetectionIsEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (UserStatus)value == UserStatus.OK;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
