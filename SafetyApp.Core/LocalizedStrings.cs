using SafetyApp.Core.Resources;

namespace SafetyApp.Core
{
    /// <summary>
    /// Exposes one static AppResources instance so XAML bindings can reach localized strings.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Gets instance to localized resources
        /// </summary>
        public AppResources LocalizedResources { get { return _localizedResources; } }

        private static readonly AppResources _localizedResources = new AppResources();
    }
}
