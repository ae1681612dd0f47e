namespace Garviro.LanriNo.WebApi.Client.Models
{
    /// <summary>
    /// UNKNOWN is 0, so a default value means no valid state was read.
    /// </summary>
    public enum UserStatus
    {
        UNKNOWN = 0,
        INVALID_LOGIN = 1,
        NOT_MONITORED = 2,
        OK = 3,
        PANIC_EMERGENCY = 4,
        UNCONFIRMED_EMERGENCY = 5
    }
}
