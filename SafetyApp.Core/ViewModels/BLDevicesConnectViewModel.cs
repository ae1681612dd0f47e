/*
 * Lists Bluetooth devices found during a scan so the user can pick one to connect. Scanning starts
 * in OnNavigatedTo and stops in OnNavigatedFrom. Discovered devices arrive through the static
 * BluetoothDevices.DeviceDiscovered event and are added on the main thread, one entry per name.
 * Picking an item pops the page, connects through the service, and then empties the list.
 */
using Plugin.Abstractions.Model;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Garviro.Essentials;
using Xamarin.Essentials;

namespace SafetyApp.Core.ViewModels
{
    public class BLDevicesConnectViewModel : ViewModelNavBase
    {
        #region Public Members
        public ObservableCollection<BluetoothDeviceMetadata> DevicesToConnect;

        #endregion

        #region Private Memebers
        private readonly IBluetoothService _bluetoothService;
        #endregion
        #region Constructor

        public BLDevicesConnectViewModel(INavigationService navigationService, IBluetoothService bluetoothService) : base(navigationService)
        {
            _navigationService = navigationService;
            _bluetoothService = bluetoothService;

            DevicesToConnect = new ObservableCollection<BluetoothDeviceMetadata>();

            BluetoothDevices.DeviceDiscovered += BluetoothDevices_DeviceDiscovered;
        }

        #endregion

        #region Public Methods
        public async Task OnNavigatedTo()
        {
            try
            {
                AnalyticsHelper.LogEvent("bldevices_connect_on_navigated_to");
                await _bluetoothService.StartScanningAsync();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        public async Task OnNavigatedFrom()
        {
            try
            {
                await _bluetoothService.StopScanningAsync();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        public async Task ProcessSelectedItem(BluetoothDeviceMetadata item)
        {
            try
            {
                // The page is popped before the connect call, so a connect failure is only logged
                // after the page has closed. The finally block resets IsBusy whether the
                // connection succeeds or fails.
                await _navigationService.PopAsync();
                await _bluetoothService.ConnectBLDeviceAsync(item);
                DevicesToConnect.Clear();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region Private Methods
        private void BluetoothDevices_DeviceDiscovered(object sender, Garviro.Essentials.Events.BluetoothEventArgs e)
        {
            try
            {
                // ObservableCollection changes are made on the UI thread. The duplicate check runs
                // inside the same dispatched action, so it sees devices added by earlier
                // dispatched calls. The surrounding try/catch covers only the scheduling, because
                // the lambda runs later.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Devices are compared by Name alone, so a second device with the same name as
                    // one already listed is not added.
                    if (!DevicesToConnect.Where(x => x.Name.Equals(e.Device.Name)).Any())
                    {
                        DevicesToConnect.Add(e.Device);
                    }
                });
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }
        #endregion
    }
}
