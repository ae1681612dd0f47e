/*
 * Maps a UserStatus to a display colour built from AppConstants hex strings; conversion is
 * one-way.
 */
using System;
using System.Globalization;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Forms;

namespace SafetyApp.Core.Converters
{
    /// <summary>
    /// Emergencies show red, monitoring green, anything else white.
    /// </summary>
    public class UserStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // NOT_MONITORED, INVALID_LOGIN, Default and any other value fall to the default
            // branch; a null or non-UserStatus value throws on the cast.
            switch ((UserStatus)value)
            {
                case UserStatus.PANIC_EMERGENCY:
                case UserStatus.UNCONFIRMED_EMERGENCY:
                    return Color.FromHex(AppConstants.Red);
                case UserStatus.OK:
                    return Color.FromHex(AppConstants.Green);
                default:
                    return Color.FromHex(AppConstants.White);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Colours cannot be turned back into a status.
            throw new NotSupportedException();
        }
    }
}
