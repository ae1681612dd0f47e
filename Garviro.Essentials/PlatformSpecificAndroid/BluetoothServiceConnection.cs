/*
 * Receives the BluetoothBinder when a bind to the service succeeds and forwards scan and device
 * calls to it. IsConnected and Binder change together in the two Android callbacks. Each
 * forwarding method calls the binder only while connected; otherwise it returns the parameterless
 * result that the service uses for success.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.Abstractions.Model;
using System;
using System.Threading.Tasks;
using Garviro.Essentials.Models;
using Garviro.Essentials.Database;

namespace Garviro.Essentials.PlatformSpecificAndroid
{
    internal class BluetoothServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public bool IsConnected { get; private set; }
        public BluetoothBinder Binder { get; private set; }
        public event EventHandler<EventArgs> ServiceConnected;
        public event EventHandler<EventArgs> ServiceDisconnected;

        public BluetoothServiceConnection()
        {
            IsConnected = false;
            Binder = null;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder of any other type leaves IsConnected false and raises no ServiceConnected
            // event.
            Binder = service as BluetoothBinder;
            IsConnected = Binder != null;

            if (IsConnected)
            {
                ServiceConnected?.Invoke(this, new EventArgs());
            }
        }
        public void OnServiceDisconnected(ComponentName name)
        {
            // Android calls this when the service's process is lost; clearing the binder makes
            // later calls return the default result until a new connection arrives.
            IsConnected = false;
            Binder = null;

            ServiceDisconnected?.Invoke(this, new EventArgs());
        }

        public async Task<IBluetoothTaskResult> ConnectionStartScanningAsync()
        {
            // IsConnected is true only while Binder holds a BluetoothBinder, so in this branch the
            // call always reaches the binder.
            if (IsConnected)
            {
                return await Binder?.BinderStartScanningAsync();
            }

            return new BluetoothTaskResult();
        }

        public async Task<IBluetoothTaskResult> ConnectionStopScanningAsync()
        {
            if(IsConnected)
            {
                return await Binder?.BinderStopScanningAsync();
            }

            return new BluetoothTaskResult();
        }

        public async Task<IBluetoothTaskResult> ConnectionConnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            if (IsConnected)
            {
                return await Binder?.BinderConnectBLDeviceAsync(deviceMetadata);
            }

            return new BluetoothTaskResult();
        }

        public async Task<IBluetoothTaskResult> ConnectionDisconnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            if (IsConnected)
            {
                return await Binder?.BinderDisconnectBLDeviceAsync(deviceMetadata);
            }

            return new BluetoothTaskResult();
        }
    }
}
