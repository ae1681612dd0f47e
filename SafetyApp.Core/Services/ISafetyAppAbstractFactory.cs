using Garviro.LanriNo.SubscribedFeatures.Client;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Factory seam so callers obtain the subscribed features client without constructing it
    /// themselves.
    /// </summary>
    public interface ISafetyAppAbstractFactory
    {
        /// <summary>
        /// Get instance of subscribed features client
        /// </summary>
        ISubscribedFeaturesClient CreateSubscribedFeaturesClient();
    }
}
