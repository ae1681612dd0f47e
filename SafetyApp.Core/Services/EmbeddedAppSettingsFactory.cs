using Newtonsoft.Json;
using SafetyApp.Core.Models;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Loads an AppSettings instance from a json file embedded as a 'resource' in the main assembly.
    /// Make sure Build Action for the json file is set to 'Embedded resource'.
    /// </summary>
    public class EmbeddedAppSettingsFactory : IAppSettingsFactory
    {
        private readonly string _fileName;
        private readonly IEmbeddedResourceTextReader _reader;

        /// <summary>
        /// Instantiates EmbeddedAppSettingsFactory.
        /// </summary>
        /// <param name="reader">Reader implementation for retreiving settings file as string.</param>
        /// <param name="fileName">The file name of the appsettings json file that was originally embedded as a resource. Defaults to 'appsettings.json'.</param>
        public EmbeddedAppSettingsFactory(IEmbeddedResourceTextReader reader, string fileName = "appsettings.json")
        {
            _reader = reader ?? throw new System.ArgumentNullException(nameof(reader));
            _fileName = fileName ?? throw new System.ArgumentNullException(nameof(fileName));
        }

        /// <inheritdoc/>
        public AppSettings CreateAppSettings()
        {
            // Missing or unreadable resources surface from the reader, not from here.
            var settingsJson = _reader.ReadText(_fileName);
            return DeserializeJson(settingsJson);
        }

        /// <summary>
        /// Throws JsonSerializationException when the JSON yields null or either required URL or
        /// connection string is null or empty, so the app fails at startup rather than on first
        /// use.
        /// </summary>
        private AppSettings DeserializeJson(string json)
        {
            var settings = JsonConvert.DeserializeObject<AppSettings>(json);
            if (settings == null)
            {
                // This should never happen since we know the json file is embedded as a resource in our
                // main assembly and we've shipped a validated configuration, but check it anyway.
                throw new JsonSerializationException("Failed to deserialize to AppSettings.");
            }
            // Only these two values are checked; other settings may still be missing or default.
            if (string.IsNullOrEmpty(settings.LanriNoFeatureFlagsConnectionString))
            {
                throw new JsonSerializationException($"Required {nameof(settings.LanriNoFeatureFlagsConnectionString)} property cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(settings.LanriNoAPIUrl))
            {
                throw new JsonSerializationException($"Required {nameof(settings.LanriNoAPIUrl)} property cannot be null or empty.");
            }
            return settings;
        }
    }
}
