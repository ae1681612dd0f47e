/*
 * Listens for PHONE_STATE broadcasts and records in the shared Storage instance whether a call is
 * in progress. When the phone is ringing or a call is off-hook, IncomingCall is set to true and an
 * incoming-call message goes out through MessagingCenter. Any other state sets IncomingCall to
 * false and sends no message.
 */
using System;

using Android.App;
using Android.Content;
using Android.Telephony;

using SafetyApp.Core;
using SafetyApp.Core.Models;
using SafetyApp.Core.MessagingCenterClasses;

using Xamarin.Forms;

namespace SafetyApp.Android.Services
{
    [BroadcastReceiver]
    [IntentFilter(new[] { "android.intent.action.PHONE_STATE" })]
    public class DetectCallReceiver : BroadcastReceiver
    {
        readonly Storage _storage = Storage.Instance;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                string state = intent.GetStringExtra(TelephonyManager.ExtraState);
                // If the state extra is missing, state is null and Equals throws. The catch only
                // logs it, so IncomingCall keeps its previous value.
                if (state.Equals(TelephonyManager.ExtraStateRinging) || state.Equals(TelephonyManager.ExtraStateOffhook))
                {
                    _storage.IncomingCall = true;
                    MessagingCenter.Send(AppConstants.INCOMING_CALL_MESSAGE_OBJECT, AppConstants.INCOMING_CALL_MESSAGE);
                }
                else
                {
                    _storage.IncomingCall = false;
                }
            }
            catch (Exception ex)
            {
                // The exception text is passed as the log tag and the stack trace as the message.
                global::Android.Util.Log.Debug(ex.ToString(), ex.StackTrace);
            }
        }

        public bool IsAppInForeground(Context context)
        {
            try
            {
                ActivityManager activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
                System.Collections.Generic.IList<ActivityManager.RunningAppProcessInfo> processes = activityManager.RunningAppProcesses;
                // Only the first process in the list is checked. The result is true when that
                // process is in the foreground and its name equals this app's package name.
                ActivityManager.RunningAppProcessInfo runningAppProcessInfo = System.Linq.Enumerable.First(processes);
                if (runningAppProcessInfo.Importance == Importance.Foreground && runningAppProcessInfo.ProcessName.Equals(context.PackageName))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Debug(ex.ToString(), ex.StackTrace);
            }
            // Reached only after an exception, for example on an empty list, so a failed check
            // counts as "in foreground".
            return true;
        }
    }
}
