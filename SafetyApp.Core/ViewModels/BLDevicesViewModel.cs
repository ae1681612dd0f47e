/*
 * Shows the devices the Bluetooth service reports as connected and lets the user open the connect
 * page or remove a device. ConnectedDevices holds whatever GetConnectedDevices returned at
 * construction. On navigation to the page, the location permission is checked on Android only; the
 * result goes into GeolocationPermissionsGranted, and a warning alert appears when permission is
 * missing. A removal takes the device out of ConnectedDevices first and then asks the service to
 * disconnect it.
 */
using GalaSoft.MvvmLight.Command;
using Plugin.Abstractions.Model;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SafetyApp.Core.ViewModels
{
    public class BLDevicesViewModel : ViewModelNavBase

    {
        #region Public Members
        public ObservableCollection<BluetoothDeviceMetadata> ConnectedDevices { get; set; }

        private bool _geolocationPermissionsGranted;
        public bool GeolocationPermissionsGranted
        {
            get { return _geolocationPermissionsGranted; }
            set
            {
                _geolocationPermissionsGranted = value;
                OnPropertyChanged("GeolocationPermissionsGranted");
            }
        }

        public RelayCommand ViewBluetoothConnectPage { get; private set; }
        /// <summary>
        /// This command is static, so each new instance overwrites it. Bindings that read it get a
        /// command that calls the most recently constructed instance.
        /// </summary>
        public static RelayCommand<string> RemoveBluetoothDevice { get; private set; }
        #endregion

        #region Private Memebers
        private readonly IBluetoothService _bluetoothService;
        private readonly ILocationService _gpsService;
        #endregion

        #region Constructor
        public BLDevicesViewModel(INavigationService navigationService, ILocationService gpsService, IBluetoothService bluetoothService) : base(navigationService)
        {
            _navigationService = navigationService;
            _gpsService = gpsService;
            _bluetoothService = bluetoothService;

            ConnectedDevices = _bluetoothService.GetConnectedDevices();

            ViewBluetoothConnectPage = new RelayCommand(() =>
            {
                ViewBLDevicesConnectCommand.Execute(null);
            });
            RemoveBluetoothDevice = new RelayCommand<string>(async (deviceName) => await RemoveBluetoothDeviceAsync(deviceName));

            // The flag starts true, and only CheckLocationPermissions can set it false, on
            // Android.
            GeolocationPermissionsGranted = true;

        }
        #endregion

        #region Public Methods
        public async Task OnNavigatedTo()
        {
            try
            {
                AnalyticsHelper.LogEvent("bldevices_connect_on_navigated_to");
                await CheckLocationPermissions();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }
        #endregion

        #region Private Methods
        private async Task RemoveBluetoothDeviceAsync(string deviceName)
        {
            try
            {
                AnalyticsHelper.LogEvent("bldevices_remove_device");
                // First throws InvalidOperationException when no device has this name. The catch
                // then logs it, and nothing is removed or disconnected.
                var deviceToRemove = ConnectedDevices.Where(x => x.Name.Equals(deviceName)).First();

                // The device leaves the list before the disconnect is awaited, so the list updates
                // even if disconnecting fails.
                RemoveDevice(deviceToRemove);
                await _bluetoothService.DisconnectBLDeviceAsync(deviceToRemove);
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        private void AddDevice(BluetoothDeviceMetadata device)
        {
            try
            {
                AnalyticsHelper.LogEvent("bldevices_add_device");
                ConnectedDevices.Add(device);
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        private void RemoveDevice(BluetoothDeviceMetadata device)
        {
            try
            {
                // The device is looked up again by name, and the first match is removed, not
                // necessarily the instance passed in. With duplicate names, only the first entry
                // goes.
                var deviceToRemove = ConnectedDevices.Where(x => x.Name.Equals(device.Name)).First();
                ConnectedDevices.Remove(deviceToRemove);
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }
        
        private async Task CheckLocationPermissions()
        {
            try
            {
                // On any platform other than Android the method returns at once, and
                // GeolocationPermissionsGranted keeps its current value.
                if (!Device.RuntimePlatform.Equals(Device.Android))
                    return;

                if (await _gpsService.GetLocationPermissionIsGrantedAsync())
                {
                    GeolocationPermissionsGranted = true;
                }
                else
                {
                    GeolocationPermissionsGranted = false;
                    await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorNoGPSService, AppResources.OK);
                }
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }
        #endregion

    }
}
