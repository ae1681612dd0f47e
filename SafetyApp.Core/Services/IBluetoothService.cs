/*
 * Bluetooth device management: scanning, connecting and disconnecting devices by metadata, a
 * background task, and the observable list of connected devices.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.Abstractions.Model;

namespace SafetyApp.Core.Services
{
    public interface IBluetoothService
    {
        Task ConnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata);

        Task DisconnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata);

        Task StartBackgroundThreadAsync();

        Task StartScanningAsync();

        Task StopScanningAsync();

        ObservableCollection<BluetoothDeviceMetadata> GetConnectedDevices();
    }
}
