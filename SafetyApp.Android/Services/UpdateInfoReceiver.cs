/*
 * On each broadcast, such as the repeating alarm scheduled by UpdateInfoThread_Droid, this
 * receiver sends the update-info message through MessagingCenter. It passes no data with it.
 */
namespace SafetyApp.Android.Services
{
    using SafetyApp.Core;
    using SafetyApp.Core.MessagingCenterClasses;
    using global::Android.App;
    using global::Android.Content;
    using Xamarin.Forms;

    [BroadcastReceiver]
    public class UpdateInfoReceiver : BroadcastReceiver
    {
        public static UpdateInfoMessage _updateInfoMessage = new UpdateInfoMessage();

        public override void OnReceive(Context context, Intent intent)
        {
            MessagingCenter.Send(AppConstants.UPDATE_INFO_MESSAGE_OBJECT, AppConstants.UPDATE_INFO_MESSAGE);
        }
    }
}
