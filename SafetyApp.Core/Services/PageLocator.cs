/*
 * Holds one string constant per page, so code can name a page by a shared key instead of repeating
 * the literal; the class has no state or methods.
 */
namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Defines locator of pages
    /// </summary>
    public static class PageLocator
    {
        /// <summary>
        /// Each value spells out its constant's name, so renaming a constant without its string
        /// makes the two differ.
        /// </summary>
        public const string AboutPage = "AboutPage";
        public const string CustomCheckinPage = "CustomCheckinPage";
        public const string LoginPage = "LoginPage";
        public const string MainPage = "MainPage";
        public const string SettingsPage = "SettingsPage";
        public const string TextMessagePage = "TextMessagePage";
        public const string VoiceMessagePage = "VoiceMessagePage";
        public const string WelcomePage = "WelcomePage";
        public const string MotionDetectionPage = "MotionDetectionPage";
        public const string BLDevicesConnectPage = "BLDevicesConnectPage";
        public const string BLDevicesPage = "BLDevicesPage";
    }
}
