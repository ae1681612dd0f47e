using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SafetyApp.Core.Services
{
    public interface ILocationService
    {
        /// <summary>
        /// Starts or stops GPS breadcrumbs as the user's settings and status require.
        /// </summary>
        Task HandleGPSBreadcrumbsAsync();

        /// <summary>
        /// Sends the current position to the server.
        /// </summary>
        Task SendGeoLocationAsync();

        /// <summary>
        /// The current position, or null when none could be had.
        /// </summary>
        Task<Location> RetrieveGeolocationAsync();

        Task<bool> GetLocationPermissionIsGrantedAsync();

        Task<bool> GetLocationIsEnabledAsync();
    }
}
