/*
 * On release of the yellow key after a hold longer than two seconds, checks in through the storage
 * worker, saves the returned user info, vibrates when the status is OK and sends the location;
 * errors are only logged.
 */
using System;
using Android.App;
using Android.Content;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using Xamarin.Essentials;

namespace LanriNo.Droid.BroadcastReceivers
{
    [BroadcastReceiver (Enabled = true), IntentFilter(new string[] { "com.sonim.intent.action.YELLOW_KEY_UP" })]
    public class YellowKeyUpBroadcastReceiver : KeyBroadcastReceiverBase
    {
        private readonly Storage _storage = Storage.Instance;

        public override async void OnReceive(Context context, Intent intent)
        {
            if ((DateTime.Now - Sonim.ButtonTime.YellowKeyDown) > TimeSpan.FromSeconds(2))
            {
                try
                {
                    // The info returned by the worker replaces the storage's current user info
                    // before its status is checked.
                    _storage.CurrentUserInfo = await _storage.Worker.Checkin();

                    if (_storage.CurrentUserInfo.UserStatus == Garviro.LanriNo.WebApi.Client.Models.UserStatus.OK)
                    {
                        Vibration.Vibrate();
                    }

                    await SendGPSAsync();
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.LogException(ex);
                }
            }
        }
    }
}
