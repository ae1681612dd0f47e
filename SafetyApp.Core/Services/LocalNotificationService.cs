/*
 * Schedules two report-expiry reminders on the device when the PushNotifications feature flag is
 * off for the stored company and platform; otherwise it only clears the ones already scheduled.
 */
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Models;
using SafetyApp.Core.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SafetyApp.Core.Services
{
    public class LocalNotificationService : ILocalNotificationService
    {
        private readonly ILocalNotifications _localNotifications;
        private readonly IAppConfigService _azureAppConfigService;
        /// <summary>
        /// Offsets subtracted from the remaining time until the next report: with NextReport at 10
        /// minutes the two pushes get times of 5 and 8 minutes.
        /// </summary>
        private readonly TimeSpan TIME_BEFORE_FIRST_REMINDER_NOTIFICATION = TimeSpan.FromMinutes(5);
        private readonly TimeSpan TIME_BEFORE_SECOND_REMINDER_NOTIFICATION = TimeSpan.FromMinutes(2);
        private readonly Storage _storage = Storage.Instance;

        public LocalNotificationService(ILocalNotifications localNotifications, IAppConfigService azureAppConfigService)
        {
            _localNotifications = localNotifications;
            _azureAppConfigService = azureAppConfigService;
        }

        public async Task ScheduleLocalNotificationsAsync()
        {
            // Clearing first means repeated calls do not accumulate reminders from earlier
            // schedules.
            _localNotifications.RemoveLocalNotifications();
            var isPushNotificationServiceEnabled = await _azureAppConfigService.FeatureFlagIsEnabledAsync("PushNotifications", _storage.CompanyID, DeviceInfo.Platform.ToString(), TimeSpan.FromMinutes(15));
            // Each reminder is pushed only if its offset time is still positive; with NextReport
            // at 3 minutes only the second reminder, at 1 minute, is pushed, and at 2 minutes or
            // less neither is.
            if (!isPushNotificationServiceEnabled &&
                (_storage.NextReport - TIME_BEFORE_FIRST_REMINDER_NOTIFICATION) > TimeSpan.Zero)
            {
                _localNotifications.Push(AppResources.Alert, AppResources.NextReportExpiresNotification, _storage.AlertLocalNotifications ? NotificationType.Alert : NotificationType.Normal, _storage.NextReport - TIME_BEFORE_FIRST_REMINDER_NOTIFICATION);
            }

            if (!isPushNotificationServiceEnabled &&
                (_storage.NextReport - TIME_BEFORE_SECOND_REMINDER_NOTIFICATION) > TimeSpan.Zero)
            {
                _localNotifications.Push(AppResources.Alert, AppResources.NextReportExpiresNotification, _storage.AlertLocalNotifications ? NotificationType.Alert : NotificationType.Normal, _storage.NextReport - TIME_BEFORE_SECOND_REMINDER_NOTIFICATION);
            }
        }

        public void RemoveLocalNotifications()
        {
            _localNotifications.RemoveLocalNotifications();
        }
    }
}
