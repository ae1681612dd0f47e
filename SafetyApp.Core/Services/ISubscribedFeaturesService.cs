using System.Threading.Tasks;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Subscribed Features service interface
    /// </summary>
    public interface ISubscribedFeaturesService
    {
        /// <summary>
        /// Get features task
        /// </summary>
        /// <param name="useCache">use cache flag</param>
        Task GetFeaturesAsync(bool useCache);
    }
}
