/*
 * Registers and unregisters a user, by unique id, for push notifications, and turns them on or
 * off.
 */
using System.Threading.Tasks;
using Garviro.Essentials.Models;

namespace SafetyApp.Core.Services
{
    public interface IPushNotificationsService
    {
        Task<IPushNotificationsTaskResult> RegisterPushNotificationsAsync(string uniqueUserId);

        Task<IPushNotificationsTaskResult> UnregisterPushNotificationsAsync(string uniqueUserId);

        Task EnableOrDisablePushNotificationsAsync();
    }
}
