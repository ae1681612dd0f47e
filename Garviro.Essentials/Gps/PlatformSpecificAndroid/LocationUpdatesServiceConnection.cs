/*
 * Tracks the binding to the location service. On connect, the IBinder is cast to
 * LocationUpdatesBinder, and IsConnected is set and ServiceConnected raised only when the cast
 * succeeds. On disconnect, both are cleared and ServiceDisconnected is always raised.
 */
using System;
using Android.Content;
using Android.OS;
using Java.Lang;
using Garviro.Essentials.Config;
namespace Garviro.Essentials.Gps.PlatformSpecificAndroid
{
    internal class LocationUpdatesServiceConnection : Java.Lang.Object, IServiceConnection
    {

        public bool IsConnected { get; private set; }
        public LocationUpdatesBinder Binder { get; private set; }

        public event EventHandler<EventArgs> ServiceConnected;
        public event EventHandler<EventArgs> ServiceDisconnected;

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            Binder = service as LocationUpdatesBinder;
            IsConnected = this.Binder != null;

            if (IsConnected)
                ServiceConnected?.Invoke(this, new EventArgs());
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            IsConnected = false;
            Binder = null;
            ServiceDisconnected?.Invoke(this, new EventArgs());
        }
    }
}
