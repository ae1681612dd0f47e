/*
 * Supplies one fixed GPS configuration: the constructor stores it as DefaultConfig, and every
 * breadcrumb is answered with an already completed task whose result is null.
 */
using System.Threading.Tasks;
using Garviro.Essentials.Config;
using Garviro.Essentials.Events;

namespace Garviro.Essentials.Behaviors
{
    /// <summary>
    /// Tracks with one config and never switches.
    /// </summary>
    public class GpsBasicBehaviour : IGpsBehavior
    {
        public GpsBasicBehaviour(GpsConfig config)
        {
            DefaultConfig = config;
        }

        public GpsConfig DefaultConfig { get; }

        public Task<GpsConfig> OnBreadcrumbAsync(GpsLocationData locationData) => Task.FromResult<GpsConfig>(null);
    }
}
