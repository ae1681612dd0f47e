/*
 * Records the moment the green hardware key goes down, so the green key-up receiver can measure
 * how long the key was held.
 */
using System;
using Android.App;
using Android.Content;

namespace LanriNo.Droid.BroadcastReceivers
{
    [BroadcastReceiver (Enabled = true), IntentFilter(new string[] { "com.sonim.intent.action.GREEN_KEY_DOWN" })]
    public class GreenKeyDownBroadcastReceiver : KeyBroadcastReceiverBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Sonim.ButtonTime.GreenKeyDown = DateTime.Now;
        }
    }
}
