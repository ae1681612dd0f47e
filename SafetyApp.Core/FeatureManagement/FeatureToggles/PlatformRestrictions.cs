using Xamarin.Forms;

namespace SafetyApp.Core.FeatureManagement.FeatureToggles
{
    /// <summary>
    /// Whether a toggle is on, per platform; App.xaml holds one per toggle, keyed by its class
    /// name.
    /// </summary>
    public class PlatformRestrictions
    {
        public bool AndroidEnabled { get; set; }
        public bool iOSEnabled { get; set; }
        public bool UWPEnabled { get; set; }

        public bool IsEnabledOn(string runtimePlatform)
        {
            switch (runtimePlatform)
            {
                case Device.Android:
                    return AndroidEnabled;
                case Device.iOS:
                    return iOSEnabled;
                case Device.UWP:
                    return UWPEnabled;
                default:
                    return false;
            }
        }
    }
}
