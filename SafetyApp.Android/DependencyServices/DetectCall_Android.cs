/*
 * Registers this class with the Xamarin.Forms dependency service as the IDetectCall
 * implementation; Init and ReleaseResources both do nothing.
 */
[assembly: Xamarin.Forms.Dependency(typeof(SafetyApp.Android.DependencyServices.DetectCall_Android))]

namespace SafetyApp.Android.DependencyServices
{
    using SafetyApp.Core.DependencyServices;

    public class DetectCall_Android : IDetectCall
    {
        public void Init()
        {
        }

        public void ReleaseResources()
        {
        }
    }
}
