/*
 * Supplies the About page title from localized resources and the app version string. VersionNumber
 * reads AppInfo on each access.
 */
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using Xamarin.Essentials;

namespace SafetyApp.Core.ViewModels
{
    public class AboutViewModel : ViewModelNavBase
    {
        #region Public Members
        public string VersionNumber { get { return AppInfo.VersionString; } }
        #endregion

        #region Constructor

        public AboutViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            Title = AppResources.About;
        }
        #endregion
    }
}
