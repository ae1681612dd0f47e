/*
 * Shared base for the hardware key receivers. Its one helper sends the device location through the
 * location service resolved from the IoC container at call time, and logs any failure rather than
 * throwing it.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GalaSoft.MvvmLight.Ioc;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using SafetyApp.Core.Services;

namespace LanriNo.Droid.BroadcastReceivers
{
    public abstract class KeyBroadcastReceiverBase : BroadcastReceiver
    {
        private readonly Storage _storage = Storage.Instance;

        public async Task SendGPSAsync()
        {
            try
            {
                var locationService = SimpleIoc.Default.GetInstance<ILocationService>();
                await locationService.SendGeoLocationAsync();
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }
    }
}
