/*
 * Handles release of the green hardware key. Only a hold longer than two seconds counts. It then
 * ends monitoring through the storage worker, stores the returned user info and vibrates once if
 * the status is NOT_MONITORED. It then sends the location, and any failure is logged rather than
 * thrown.
 */
using System;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using GalaSoft.MvvmLight.Ioc;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Essentials;

namespace LanriNo.Droid.BroadcastReceivers
{
    [BroadcastReceiver (Enabled = true), IntentFilter(new string[] { "com.sonim.intent.action.GREEN_KEY_UP" })]
    public class GreenKeyUpBroadcastReceiver : KeyBroadcastReceiverBase
    {
        private readonly Storage _storage = Storage.Instance;

        public override async void OnReceive(Context context, Intent intent)
        {
            // The press time comes from the green key-down receiver. For example, down at 10:00:00
            // and up at 10:00:03 gives 3 s and proceeds, while a 1.5 s tap does nothing.
            if ((DateTime.Now - Sonim.ButtonTime.GreenKeyDown) > TimeSpan.FromSeconds(2))
            {
                try
                {
                    _storage.CurrentUserInfo = await _storage.Worker.EndMonitoring();

                    if (_storage.CurrentUserInfo.UserStatus == UserStatus.NOT_MONITORED)
                    {
                        Vibration.Vibrate();
                    }

                    await SendGPSAsync();
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.LogException(ex, "Sonim Green Button");
                }
            }
        }
    }
}
