/*
 * Logs the user out and shows a warning when a restricted device is used without mobile app
 * access.
 */
using SafetyApp.Core.Resources;
using SafetyApp.Core.Models;
using Xamarin.Forms;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.Models;

namespace SafetyApp.Core.Services
{
  public class RestrictMobileAppFeature : IRestrictMobileAppFeature
  {
    private readonly Storage _storage = Storage.Instance;
    private readonly INavigationService _navigationService;
    private readonly IRestrictedDevice _restrictedDevice;

    public RestrictMobileAppFeature(INavigationService navigationService, IRestrictedDevice restrictedDevice)
    {
      _navigationService = navigationService;
      _restrictedDevice = restrictedDevice;
    }

    public async Task<bool> RestrictMobileAppFeatureAsync(UserDevice device)
    {
      // All three must hold. For example, a phone with MobileAppAccess false logs out and returns
      // true, while the same phone with access on returns false.
      if (device != null &&
        !_storage.MobileAppAccess &&
        _restrictedDevice.IsRestricted(device))
      {
        _storage.Logout();
        await _navigationService.DisplayAlert(
            AppResources.Warning,
            AppResources.RestrictMobileAppMessage,
            AppResources.OK);
        return true;
      }

      return false;
    }
  }
}
