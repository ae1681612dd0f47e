/*
 * Maps each UserStatus to a localised string from AppResources; conversion is one-way.
 */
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
                // OK is the monitored state, so its text asks for the next check-in.
                case UserStatus.OK:
                    return AppResources.StatusCheckinRequired;
                case UserStatus.NOT_MONITORED:
                    return AppResources.StatusMonitoringEnded;
                case UserStatus.PANIC_EMERGENCY:
                    return AppResources.StatusEmergency;
                case UserStatus.UNCONFIRMED_EMERGENCY:
                    return AppResources.StatusUnconfirmedEmergency;
                // INVALID_LOGIN also makes ViewModelNavBase.CheckValidCredentials send the user to
                // login.
                case UserStatus.INVALID_LOGIN:
                    return AppResources.StatusInvalidLogin;
                // Default is shown as the no-connection text.
                case UserStatus.Default:
                    return AppResources.StatusNoConnection;
                // Any other value, including an undefined number cast to UserStatus, shows the
                // unknown text.
                default:
                    return AppResources.StatusUnknown;
            }
        }

        /// <summary>
        /// Text cannot be turned back into a status.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
