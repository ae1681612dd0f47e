/*
 * Puts the static PushNotifications class of Garviro.Essentials behind IPushNotificationsClient,
 * so callers can be given another implementation. Each method forwards its arguments unchanged and
 * returns the static method's task as is, so outcomes arrive in the same result objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Garviro.Essentials;
using Garviro.Essentials.Models;

namespace SafetyApp.Core.Services
{
    public interface IPushNotificationsClient
    {
        void InitializeNotificationHub(string notificationHubName, string listenConnectionString);

        Task<IPushNotificationsTaskResult> RegisterUserAsync(List<string> categories, List<string> payloadStructure);

        Task<IPushNotificationsTaskResult> UnregisterUserAsync(List<string> categories);
    }

    /// <summary>
    /// Passes through to the notification hub client of Garviro.Essentials.
    /// </summary>
    public class PushNotificationsClient : IPushNotificationsClient
    {
        public void InitializeNotificationHub(string notificationHubName, string listenConnectionString)
        {
            // Calls the hub set-up of the static class; the connection string goes straight
            // through and is not stored here.
            PushNotifications.InitializeNotificationHub(notificationHubName, listenConnectionString);
        }

        public Task<IPushNotificationsTaskResult> RegisterUserAsync(List<string> categories, List<string> payloadStructure)
        {
            return PushNotifications.RegisterUserAsync(categories, payloadStructure);
        }

        public Task<IPushNotificationsTaskResult> UnregisterUserAsync(List<string> categories)
        {
            return PushNotifications.UnregisterUserAsync(categories);
        }
    }
}
