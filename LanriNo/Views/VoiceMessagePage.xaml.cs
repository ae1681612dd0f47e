/*
 * Binds the page to the view model from App.Locator.Report, forwards appearing and disappearing to
 * it, and turns back presses into a pop to the navigation root. ButtonClicked records a click
 * time, and both back paths skip the pop if that click was two seconds ago or less.
 */
using System;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Resources;
using SafetyApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceMessagePage
    {
        /// <summary>
        /// MinValue means no click yet, so the first back press passes the two-second check.
        /// </summary>
        private DateTime _buttonClickedTimestamp = DateTime.MinValue;

        private readonly VoiceMessageViewModel _viewModel;

        public VoiceMessagePage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, AppResources.Back);
            _viewModel = App.Locator.Report;
            BindingContext = _viewModel;

            BackButtonHack();
        }

        public void ButtonClicked(object s, EventArgs e)
        {
            _buttonClickedTimestamp = DateTime.Now;
        }
      
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.OnNavigatedTo(this);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            await _viewModel.OnNavigatedFrom();
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true cancels the default back navigation, and only this posted action
                // may pop. Example: a click at 10:00:00 and a back press at 10:00:01 give one
                // second, not over two, so nothing happens.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (DateTime.Now - _buttonClickedTimestamp > TimeSpan.FromSeconds(2.0))
                    {
                        await Navigation.PopToRootAsync();
                    }
                });

                return true;
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
                return true;
            }
        }

        private void BackButtonHack()
        {
            try
            {
                // Applies the same two-second rule to the base page's back action.
                base.BackButtonAction = async () =>
                {
                    if (DateTime.Now - _buttonClickedTimestamp > TimeSpan.FromSeconds(2.0)) await Navigation.PopToRootAsync();
                };
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }
    }
}
