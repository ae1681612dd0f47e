namespace Garviro.LanriNo.WebApi.Client.Models
{
    /// <summary>
    /// UNKNOWN is 0, so a default value means no valid state was read. The server's states come
    /// first; the app's own states follow from 6 on.
    /// </summary>
    public enum UserStatus
    {
        UNKNOWN = 0,
        INVALID_LOGIN = 1,
        NOT_MONITORED = 2,
        OK = 3,
        PANIC_EMERGENCY = 4,
        UNCONFIRMED_EMERGENCY = 5,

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
