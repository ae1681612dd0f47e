namespace SafetyApp.Core.Models
{
    /// <summary>
    /// The addresses and connection strings of the services the app uses, from appsettings.json.
    /// </summary>
    public class AppSettings
    {
        public string LanriNoAPIUrl { get; set; }

        public string LanriNoFeatureFlagsConnectionString { get; set; }

        public string NotificationHubName { get; set; }

        public string NotificationHubConnectionString { get; set; }

        public string SubscribedFeaturesAPIUrl { get; set; }
    }
}
