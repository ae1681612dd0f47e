/*
 * Stores when the red SOS key was pressed, which the red key-up receiver compares against to
 * require a hold of more than two seconds.
 */
using System;
using Android.App;
using Android.Content;

namespace LanriNo.Droid.BroadcastReceivers
{
    [BroadcastReceiver (Enabled = true), IntentFilter(new string[] { "com.sonim.intent.action.SOS_KEY_DOWN" })]
    public class RedKeyDownBroadcastReceiver : KeyBroadcastReceiverBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Sonim.ButtonTime.RedKeyDown = DateTime.Now;
        }
    }
}
