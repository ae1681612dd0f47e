using System.Threading.Tasks;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Asynchronous counterpart to the device check; a true result means the user must be denied
    /// the requested feature.
    /// </summary>
    public interface IRestrictMobileAppFeature
    {
        /// <summary>
        /// Indicates if required access to mobile app feature should be restricted to user
        /// </summary>
        /// <param name="device"><see cref="UserDevice"/></param>
        /// <returns>true if have to be restrict, otherwise false</returns>
        Task<bool> RestrictMobileAppFeatureAsync(UserDevice device);
    }
}
