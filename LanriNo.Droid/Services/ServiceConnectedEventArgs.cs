/*
 * Event data that hands an Android IBinder to subscribers.
 */
using System;
using Android.OS;
namespace LanriNo.Droid.Services
{
    public class ServiceConnectedEventArgs : EventArgs
    {
        public IBinder Binder { get; set; }
    }
}
