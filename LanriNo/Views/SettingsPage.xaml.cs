/*
 * Presents the app settings, binding to the shared settings view model from App.Locator and using
 * a two-item picker to choose when GPS is used. When the page appears, the view model is refreshed
 * first and the picker is then set from Storage.GPSOnEmergency. When the page disappears, the
 * picker choice is written back, so the stored flag changes only on leaving the page. Each toggle
 * handler reads its matching Storage flag and starts or stops that motion feature. GPS changes are
 * passed to the GPS service.
 */
using System;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafetyApp.Core.Models;
using SafetyApp.Core.ViewModels;
using SafetyApp.Core.Helpers;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        readonly SettingsViewModel _viewModel;
        readonly Storage _storage = Storage.Instance;

        public SettingsPage()
        {
            try
            {
                InitializeComponent();

                NavigationPage.SetBackButtonTitle(this, AppResources.Back);

                _viewModel = App.Locator.Settings;
                BindingContext = _viewModel;

                // The order of these items sets the mapping used in OnAppearing and
                // OnDisappearing: index 0 is "only when checked in" and index 1 is "only in
                // emergency", matching GPSOnEmergency false and true.
                picker.Items.Add(AppResources.OnlyWhenCheckedin);
                picker.Items.Add(AppResources.OnlyInEmergency);
                picker.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                // Construction errors are logged rather than rethrown, so the page is still
                // created.
                AnalyticsHelper.LogException(exc);
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.OnNavigatedTo();
            // Runs after the view model refresh; GPSOnEmergency true selects index 1, false
            // selects index 0.
            picker.SelectedIndex = _storage.GPSOnEmergency ? 1 : 0;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _storage.GPSOnEmergency = picker.SelectedIndex == 1;

        }

        public async void GPSBreadcrumbsToggled(object sender, EventArgs e)
        {
            await App.Locator.GPSService.HandleGPSBreadcrumbsAsync();
        }

        public async void PickerIndexChanged(object sender, EventArgs e)
        {
            await App.Locator.GPSService.HandleGPSBreadcrumbsAsync();
        }

        public void NoMotionDetectionToggled(object sender, EventArgs e)
        {
            // The service is started or stopped to match the stored flag, not the sender's state.
            if (_storage.NoMotionDetection)
            {
                App.Locator.MotionDetectionService.StartNoMotionDetection();
            }
            else
            {
                App.Locator.MotionDetectionService.StopNoMotionDetection();
            }
        }

        public void ShakeForEmergencyToggled(object sender, EventArgs e)
        {
            if (_storage.ShakeForEmergency)
            {
                App.Locator.MotionDetectionService.StartShakeForEmergency();
            }
            else
            {
                App.Locator.MotionDetectionService.StopShakeForEmergency();
            }
        }

        public void FallImpactDetectionToggled(object sender, EventArgs e)
        {
            if (_storage.FallImpactDetection)
            {
                App.Locator.MotionDetectionService.StartFallImpactDetection();
            }
            else
            {
                App.Locator.MotionDetectionService.StopFallImpactDetection();
            }
        }
    }
}
