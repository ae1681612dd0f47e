/*
 * Shows a list of Bluetooth devices from a view model, tells it when the page appears or
 * disappears, and passes it each selected device.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafetyApp.Core.ViewModels;
using Plugin.Abstractions.Model;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BLDevicesConnectPage : ContentPage
    {
        private readonly BLDevicesConnectViewModel _viewModel;

        public BLDevicesConnectPage()
        {
            InitializeComponent();

            // The view model comes from App.Locator, not from this page, so the list source and
            // bindings below depend on it being set.
            _viewModel = App.Locator.BLDevicesConnect;
            
            //_viewModel 중 runtime 중 변화하는 객체, 값들 넣기
            BLDevicesListView.ItemsSource = _viewModel.DevicesToConnect;
            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The await happens after the base call, so the page shows before the view model
            // finishes.
            await _viewModel.OnNavigatedTo();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            await _viewModel.OnNavigatedFrom();
        }

        private async void BLDevicesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // On deselection SelectedItem is null, and the cast passes null through.
            await _viewModel.ProcessSelectedItem((BluetoothDeviceMetadata)e.SelectedItem);
        }

    }
}
