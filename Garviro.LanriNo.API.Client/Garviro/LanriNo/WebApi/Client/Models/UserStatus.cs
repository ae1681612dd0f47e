namespace Garviro.LanriNo.WebApi.Client.Models
{
    /// <summary>
    /// UNKNOWN is 0, so a default value means no valid state was read. The names the app uses
    /// for a server state share its value; the app's own states follow from 6 on.
    /// </summary>
    public enum UserStatus
    {
        UNKNOWN = 0,
        INVALID_LOGIN = 1,
        NOT_MONITORED = 2,
        OK = 3,
        PANIC_EMERGENCY = 4,
        UNCONFIRMED_EMERGENCY = 5,

        None = UNKNOWN,
        Invalid = INVALID_LOGIN,
        MonitoringEnded = NOT_MONITORED,
        Safe = NOT_MONITORED,
        CheckinRequired = OK,
        ManualCheckIn = OK,
        CheckinUnselected = OK,
        Emergency = PANIC_EMERGENCY,
        EmergencyRequired = PANIC_EMERGENCY,
        EmergencyCall = PANIC_EMERGENCY,
        InEmergency = PANIC_EMERGENCY,
        UnconfirmedEmergency = UNCONFIRMED_EMERGENCY,

        Default = 6,
        ConnectionError = 7,
        Connected = 8,
        Watching = 9,
        CheckInDueNow = 10,
        InOTCounted = 11,
        InBreak = 12,
        InLunch = 13,
        UserOffShift = 14
    }
}
