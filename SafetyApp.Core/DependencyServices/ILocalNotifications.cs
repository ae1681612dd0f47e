using System;
using SafetyApp.Core.Abstractions;

namespace SafetyApp.Core.DependencyServices
{
    public interface ILocalNotifications
    {
        bool PermissionGranted();

        /// <summary>
        /// Shows the notification now, or after interval when it is not zero.
        /// </summary>
        void Push(string title, string description, NotificationType notificationType = NotificationType.Normal, TimeSpan interval = default);

        /// <summary>
        /// Cancels the notifications still pending.
        /// </summary>
        void RemoveLocalNotifications();
    }
}
