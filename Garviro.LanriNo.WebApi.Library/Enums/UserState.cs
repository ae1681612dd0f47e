/*
 * Fixed numeric user states; 0 and 3 have no member, so a default UserState names none.
 */
namespace Garviro.LanriNo.WebApi.Library.Enums
{
    public enum UserState
    {
        NotSystemMonitored = 1,
        Ok = 2,
        PanicEmergency = 4,
        UnconfirmedEmergency = 5
    }
}
