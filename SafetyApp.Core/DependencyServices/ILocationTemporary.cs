/*
 * Platform service that reports whether the device's GPS is turned on.
 */
using System.Threading.Tasks;

namespace SafetyApp.Core.DependencyServices
{
    public interface ILocationTemporary
    {
        Task<bool> IsGPSEnabledInDeviceAsync();
    }
}
