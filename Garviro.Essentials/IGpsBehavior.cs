using System.Threading.Tasks;
using Garviro.Essentials.Config;
using Garviro.Essentials.Events;

namespace Garviro.Essentials
{
    /// <summary>
    /// Decides the GPS config: the one to start with, and after each fix the one to switch to
    /// (null keeps the current one).
    /// </summary>
    public interface IGpsBehavior
    {
        GpsConfig DefaultConfig { get; }

        Task<GpsConfig> OnBreadcrumbAsync(GpsLocationData locationData);
    }
}
