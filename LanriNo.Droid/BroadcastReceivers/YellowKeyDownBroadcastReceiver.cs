/*
 * Stores when the yellow key was pressed, so the yellow key-up receiver can tell a hold of more
 * than two seconds from a short tap.
 */
using System;
using Android.App;
using Android.Content;

namespace LanriNo.Droid.BroadcastReceivers
{
    [BroadcastReceiver (Enabled = true), IntentFilter(new string[] { "com.sonim.intent.action.YELLOW_KEY_DOWN" })]
    public class YellowKeyDownBroadcastReceiver : KeyBroadcastReceiverBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Sonim.ButtonTime.YellowKeyDown = DateTime.Now;
        }
    }
}
