using System;
using System.Globalization;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Core.Resources;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// The user's status as the text shown on the main page.
    /// </summary>
    public class UserStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((UserStatus)value)
            {
                case UserStatus.CheckinRequired:
                    return AppResources.StatusCheckinRequired;
                case UserStatus.MonitoringEnded:
                    return AppResources.StatusMonitoringEnded;
                case UserStatus.Emergency:
                    return AppResources.StatusEmergency;
                case UserStatus.UnconfirmedEmergency:
                    return AppResources.StatusUnconfirmedEmergency;
                case UserStatus.Invalid:
                    return AppResources.StatusInvalidLogin;
                case UserStatus.Default:
                    return AppResources.StatusNoConnection;
                default:
                    return AppResources.StatusUnknown;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
