/*
 * Schedules the app's local notifications asynchronously and removes them again.
 */
using System.Threading.Tasks;

namespace SafetyApp.Core.Services
{
    public interface ILocalNotificationService
    {
        Task ScheduleLocalNotificationsAsync();

        void RemoveLocalNotifications();
    }
}
