using SafetyApp.Core.Models;

namespace SafetyApp.Core.Services
{
    public interface IAppSettingsFactory
    {
        /// <summary>
        /// Reads the app settings.
        /// </summary>
        AppSettings CreateAppSettings();
    }
}
