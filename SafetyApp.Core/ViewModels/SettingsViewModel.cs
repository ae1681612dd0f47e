/*
 * Keeps Storage.LocationService in step with whether device location is on and location permission
 * is granted, both from a repeating background timer and when the settings page opens. On
 * navigation it also works out whether motion features are visible, requests location permission
 * or warns about disabled GPS, and shows the motion disclaimer once. The timer callback and
 * CheckLocationPermissionAsync write the same flag, so whichever finishes last sets its value.
 */
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace SafetyApp.Core.ViewModels
{
    public class SettingsViewModel : ViewModelNavBase, IViewModel
    {
        #region Service Definitions

        private readonly ILocationService _gpsService;

        #endregion

        #region Private Definitions

        private readonly Timer _checkLocationServiceTimer;

        #endregion


        public SettingsViewModel(INavigationService navigationService, ILocationService gpsService) : base(navigationService)
        {
            try
            {
                _navigationService = navigationService;
                _gpsService = gpsService;

                // A due time of 0 runs the first check at once, then repeats every
                // LOCATION_SERVICE_PERIOD_MILLISECONDS on a thread-pool thread.
                _checkLocationServiceTimer = new Timer(new TimerCallback(LocationServiceTimerTick), null, 0, AppConstants.LOCATION_SERVICE_PERIOD_MILLISECONDS);

                Title = AppResources.Settings;
            }
            catch(Exception ex)
            {
                ex.LogException();
            }
        }

        public async Task OnNavigatedTo()
        {
            try
            {
                AnalyticsHelper.LogEvent("settings_on_navigated_to");

                // Motion detection counts as visible when any of the three access flags is set;
                // DisplayMotionDisclaimerAsync reads this result.
                Storage.MotionDetectionVisibility = Storage.ShakeForEmergencyAccess || Storage.NoMotionDetectionAccess || Storage.FallImpactDetectionAccess;

                IsBusy = true;

                // The permission check runs first, so the location prompt or GPS alert appears
                // before the disclaimer.
                await CheckLocationPermissionAsync();

                await DisplayMotionDisclaimerAsync();

                IsBusy = false;
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }

        private async Task CheckLocationPermissionAsync()
        {
            try
            {
                bool locationIsEnabled = await _gpsService.GetLocationIsEnabledAsync();

                bool permissionIsGranted = await _gpsService.GetLocationPermissionIsGrantedAsync();

                // Branch order matters: when both location and permission are missing, only the
                // permission request runs and no GPS alert is shown.
                if (locationIsEnabled && permissionIsGranted)
                {
                    Storage.LocationService = true;
                }
                else if (!permissionIsGranted)
                {
                    // Storage.LocationService is left unchanged here; the next timer tick sets it
                    // once the user has answered the prompt.
                    await Permissions.RequestAsync<Permissions.LocationAlways>();
                }
                else if(!locationIsEnabled)
                {
                    Storage.LocationService = false;

                    await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorNoGPSService, AppResources.OK);
                }
            }
            catch(Exception ex)
            {
                ex.LogException();
            }
        }

        /// <summary>
        /// This async void timer callback is not observed by the timer, so its exceptions must be
        /// caught here.
        /// </summary>
        private async void LocationServiceTimerTick(Object state)
        {
            try
            {
                bool locationIsEnabled = await _gpsService.GetLocationIsEnabledAsync();

                bool permissionIsGranted = await _gpsService.GetLocationPermissionIsGrantedAsync();

                if (locationIsEnabled && permissionIsGranted)
                {
                    Storage.LocationService = true;
                }
                else
                {
                    Storage.LocationService = false;
                }
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }

        private async Task DisplayMotionDisclaimerAsync()
        {
            if(Storage.MotionDetectionVisibility && !Storage.MotionDisclaimerDisplayed)
            {
                // The flag is set before the alert is awaited, so the disclaimer is shown at most
                // once even if the page opens again while the alert is still up.
                Storage.MotionDisclaimerDisplayed = true;
                await _navigationService.DisplayAlert(AppResources.Alert, AppResources.MotionLegalese, AppResources.OK);
            }
        }
    }
}
