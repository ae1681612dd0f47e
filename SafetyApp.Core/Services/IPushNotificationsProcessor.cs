using System.Threading.Tasks;
using Garviro.Essentials.Events;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Handles a received push notification, as XML text or as its key/value pairs.
    /// </summary>
    public interface IPushNotificationsProcessor
    {
        Task ProcessNotificationAsync(string content);

        Task ProcessNotificationAsync(PushNotificationEventArgs args);
    }
}
