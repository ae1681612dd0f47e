/*
 * Gives bound clients a handle to a BluetoothBoundService. The constructor rejects a null service,
 * and each async method awaits the matching BoundService call and returns its IBluetoothTaskResult
 * unchanged, so the binder adds no logic of its own.
 */
using Android.OS;
using System;
using System.Threading.Tasks;
using Plugin.Abstractions.Model;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.PlatformSpecificAndroid
{
    internal class BluetoothBinder : Binder
    {
        public BluetoothBoundService BluetoothService { get; private set; }

        public BluetoothBinder(BluetoothBoundService bluetoothBoundService)
        {
            // Because this throws on null and the setter is private, BluetoothService stays set
            // for the binder's whole life.
            BluetoothService = bluetoothBoundService ?? throw new ArgumentNullException("service");
        }

        public async Task<IBluetoothTaskResult> BinderStartScanningAsync()
        {
            return await BluetoothService?.BoundServiceStartScanningAsync();
        }

        public async Task<IBluetoothTaskResult> BinderStopScanningAsync()
        {
            return await BluetoothService?.BoundServiceStopScanningAsync();
        }

        public async Task<IBluetoothTaskResult> BinderConnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            return await BluetoothService?.BoundServiceConnectBLDeviceAsync(deviceMetadata);
        }

        public async Task<IBluetoothTaskResult> BinderDisconnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            return await BluetoothService?.BoundServiceDisconnectBLDeviceAsync(deviceMetadata);
        }
    }
}
