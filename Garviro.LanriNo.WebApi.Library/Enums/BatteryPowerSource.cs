/*
 * Lists the power sources a report can name; Unknown is value 0, the default.
 */
namespace Garviro.LanriNo.WebApi.Library.Enums
{
    public enum BatteryPowerSource
    {
        Unknown,
        Battery,
        AC
    }
}
