/*
 * Assigns fixed numbers to device kinds, leaving 6 to 9 unassigned and no member at 0.
 */
namespace Garviro.LanriNo.WebApi.Library.Enums
{
    public enum DeviceType
    {
        WebPhone = 1,
        Telephone = 2,
        Computer = 3,
        Html = 4,
        System = 5,

        HTTP_API = 10,
        SatelliteDevice = 11

    }
}
