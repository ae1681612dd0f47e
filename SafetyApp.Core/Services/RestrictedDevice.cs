/*
 * Decides whether a device's form factor is in the restricted set.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace SafetyApp.Core.Services
{
  public class RestrictedDevice : IRestrictedDevice
  {
    private readonly IList<DeviceIdiom> _restrictedDevices;

    public RestrictedDevice()
    {
      _restrictedDevices = new List<DeviceIdiom>
      {
        DeviceIdiom.Phone,
        DeviceIdiom.Watch,
        DeviceIdiom.Tablet
      };
    }

    public bool IsRestricted(UserDevice device)
    {
      // A null device counts as restricted; otherwise phone, watch and tablet match, and other
      // idioms such as desktop or TV do not.
      return device == null || _restrictedDevices.Any(p => p == device.DeviceIdiom);
    }
  }
}
