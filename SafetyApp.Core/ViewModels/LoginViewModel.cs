/*
 * Drives the login screen through static Storage, which holds the credentials, user status and
 * flags that the login command and navigation read and write. On each arrival at the page,
 * OnNavigatedToAsync clears terms acceptance, stops motion services and unregisters push
 * notifications. It then shows the Android location disclosure once and requests location
 * permission. LoginCommand is enabled only when company ID, user ID and password are non-blank and
 * the terms are accepted. When it runs, UpdateAsync fetches user info and branches on
 * Storage.UserStatus. On success it registers push, checks whether the device is restricted, and
 * then opens the welcome or main page.
 */
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using SafetyApp.Core.Services;
using System;
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Essentials;
using AppResources = SafetyApp.Core.Resources.AppResources;

namespace SafetyApp.Core.ViewModels
{
    public class LoginViewModel : ViewModelNavBase
    {
        private readonly ISubscribedFeaturesService _subscribedFeaturesService;
        private readonly IMotionDetectionService _motionDetectionService;
        private readonly IAppSettingsFactory _appSettingsFactory;
        private readonly IPushNotificationsService _pushNotificationsService;
        private readonly IRestrictMobileAppFeature _restrictMobileAppFeature;

        private bool _termsOfUse;
        public bool TermsOfUse
        {
            get { return _termsOfUse; }
            set
            {
                _termsOfUse = value;
                OnPropertyChanged(nameof(TermsOfUse));
                // The login predicate reads _termsOfUse, so the command must re-query it here. The
                // null check matters because the constructor sets TermsOfUse before LoginCommand
                // is assigned.
                LoginCommand?.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand LoginCommand { get; private set; }
        public RelayCommand TermsOfUseCommand { get; private set; }

        public LoginViewModel(INavigationService navigationService
                              , ISubscribedFeaturesService subscribedFeaturesService
                              , IMotionDetectionService motionDetectionService
                              , IAppSettingsFactory appSettingsFactory
                              , IPushNotificationsService pushNotificationsService
                              , IRestrictMobileAppFeature restrictMobileAppFeature) : base(navigationService)
        {
            _navigationService = navigationService;
            _subscribedFeaturesService = subscribedFeaturesService;
            _motionDetectionService = motionDetectionService;
            _appSettingsFactory = appSettingsFactory;
            _restrictMobileAppFeature = restrictMobileAppFeature;
            _pushNotificationsService = pushNotificationsService;
            TermsOfUse = false;
            TermsOfUseCommand = new RelayCommand(async () => await NavigateTermsOfUseAsync());
            // The predicate needs all three Storage credentials to be non-blank and the terms to
            // be accepted; failing any one disables the command.
            LoginCommand = new RelayCommand(async () => await UpdateAsync(), () => !string.IsNullOrWhiteSpace(Storage.CompanyID)
                                                                               && !string.IsNullOrWhiteSpace(Storage.UserID)
                                                                               && !string.IsNullOrWhiteSpace(Storage.Password)
                                                                               && _termsOfUse);
        }
        private bool _buttonBlocked;

        public bool ButtonBlocked
        {
            get { return _buttonBlocked; }
            set
            {
                _buttonBlocked = value;
                OnPropertyChanged(nameof(ButtonBlocked));
            }
        }

        /// <summary>
        /// All steps share one try block, so an exception stops the rest. For example, if
        /// unregistering push throws, the disclosure and the permission request are skipped and the
        /// error is only logged.
        /// </summary>
        public async Task OnNavigatedToAsync()
        {
            try
            {
                AnalyticsHelper.LogEvent("login_on_navigated_to");
                // Acceptance resets on every visit, which also disables LoginCommand until the
                // user accepts again.
                TermsOfUse = false;
                _motionDetectionService.StopAllServices();
                await _pushNotificationsService.UnregisterPushNotificationsAsync(Storage.UniqueUserID);
                await ShowAndroidProminentDisclosureAsync();
                await Permissions.RequestAsync<Permissions.LocationAlways>();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// User click on LOGIN button (Send pin and companyid and userid to webservice)
        /// </summary>
        private async Task UpdateAsync()
        {
            AnalyticsHelper.LogEvent("login_command");

            // Repeats the terms part of the command predicate, so a call that bypasses CanExecute
            // still does nothing.
            if (!TermsOfUse)
            {
                return;
            }

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // IsBusy is set only on the online path, but the finally block clears it on
                    // every exit, including the early returns.
                    IsBusy = true;
                    Storage.CurrentUserInfo = await Storage.Worker.GetUserInfo();

                    // On invalid login the stored password is cleared, which makes the command
                    // predicate false until a new password is stored.
                    if (Storage.UserStatus == UserStatus.INVALID_LOGIN)
                    {
                        AnalyticsHelper.LogEvent("login_command_failed");
                        Storage.UserLoggedIn = false;
                        Storage.Password = string.Empty;
                        await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorCredentials, AppResources.OK);
                        return;
                    }

                    // A connection error leaves the password and the logged-in flag as they were.
                    if (Storage.UserStatus == UserStatus.ConnectionError)
                    {
                        await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK);
                        return;
                    }

                    AnalyticsHelper.LogEvent("login_command_success");
                    // The flag is set before push registration and the restriction check, so it
                    // stays true even when the device turns out to be restricted.
                    Storage.UserLoggedIn = true;
                    await RegisterUserToPushNotificationAsync();

                    // A restricted device returns here without navigating, so the user stays on
                    // the login page.
                    if (await IsCurrentDeviceRestrictedAsync())
                    {
                        return;
                    }
                    RedirectToMainPage();
                }
                else
                {
                    await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK);
                    AnalyticsHelper.LogEvent("login_command_failed_connection");
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
                await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A failed registration is only logged and does not stop the login.
        /// </summary>
        private async Task RegisterUserToPushNotificationAsync()
        {
            var registerNotificationsResult = await _pushNotificationsService.RegisterPushNotificationsAsync(Storage.UniqueUserID);
            if (registerNotificationsResult.HasError)
            {
                AnalyticsHelper.LogException(registerNotificationsResult.Error);
            }
        }

        /// <summary>
        /// Resets the stored features to defaults, refreshes them, then passes the device idiom to
        /// the restriction service; its result decides whether UpdateAsync stops.
        /// </summary>
        private async Task<bool> IsCurrentDeviceRestrictedAsync()
        {
            Storage.ResetSubscribedFeaturesToDefault();
            await _subscribedFeaturesService.GetFeaturesAsync(false);
            var userDevice = new UserDevice(DeviceInfo.Idiom);
            return await _restrictMobileAppFeature.RestrictMobileAppFeatureAsync(userDevice);
        }

        private void RedirectToMainPage()
        {
            // FirstVisit is cleared before the welcome page opens, so only the first successful
            // login shows it; later logins set the root page and then open the main page.
            if (Storage.FirstVisit)
            {
                Storage.FirstVisit = false;
                ViewWelcomePage.Execute(null);
            }
            else
            {
                _navigationService.SetRootPage(PageLocator.MainPage);
                ViewMainPage.Execute(null);
            }
        }

        /// <summary>
        /// Any failure opening the terms page is logged and shown with the connection error text.
        /// </summary>
        private async Task NavigateTermsOfUseAsync()
        {
            try
            {
                await Browser.OpenAsync(new Uri("https://vendor.example/terms-use/"));
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
                await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK);
            }
        }

        private async Task ShowAndroidProminentDisclosureAsync()
        {
            // Shown only on Android and only once. The flag is stored before the alert is awaited,
            // so a failing alert is not retried, and the disclosure always comes before the
            // location permission request.
            if (DeviceInfo.Platform == DevicePlatform.Android
                    && !Storage.LocationProminentDisclosureDisplayed)
            {
                Storage.LocationProminentDisclosureDisplayed = true;
                await _navigationService.DisplayAlert(
                                    AppResources.UsingYourLocation
                                    , AppResources.AndroidProminentDisclosure
                                    , AppResources.OK);
            }
        }
    }
}
