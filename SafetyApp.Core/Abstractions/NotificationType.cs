namespace SafetyApp.Core.Abstractions
{
    public enum NotificationType
    {
        Normal,
        Alert,

        NormalNotification = Normal,
        AlertNotification = Alert
    }
}
