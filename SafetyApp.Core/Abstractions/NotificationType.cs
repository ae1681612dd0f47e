/*
 * Marks a notification as normal or as an alert.
 */
namespace SafetyApp.Core.Abstractions
{
    public enum NotificationType
    {
        Normal,
        Alert
    }
}
