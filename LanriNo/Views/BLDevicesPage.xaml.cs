/*
 * Takes a view model from the app locator, sets it as the binding context, and calls its
 * OnNavigatedTo each time the page appears.
 */
using System;

using SafetyApp.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BLDevicesPage : ContentPage
    {
        readonly BLDevicesViewModel _viewModel;

        public BLDevicesPage()
        {
            InitializeComponent();

            _viewModel = App.Locator.BLDevices;
            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, not only after construction, so returning to this
            // page calls OnNavigatedTo again.
            await _viewModel.OnNavigatedTo();
        }
    }
}
