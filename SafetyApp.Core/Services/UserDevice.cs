/*
 * Carries a device's form factor, fixed at construction, for the restriction checks.
 */
using Xamarin.Essentials;

namespace SafetyApp.Core.Services
{
  public class UserDevice
  {
    public UserDevice(DeviceIdiom deviceIdiom)
    {
      DeviceIdiom = deviceIdiom;
    }

    public DeviceIdiom DeviceIdiom { get; private set; }
  }
}
