/*
 * An internal class with no members and no behaviour.
 */
namespace SafetyApp.Android.Services
{
    internal class DetectLockScreenReceiver
    {
    }
}
