/*
 * The default limitRequestsInterval is TimeSpan.Zero; the second overload adds a company id and
 * platform to the lookup.
 */
using System;
using System.Threading.Tasks;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Remote feature flags and configuration values.
    /// </summary>
    public interface IAppConfigService
    {
        Task<bool> FeatureFlagIsEnabledAsync(string key, TimeSpan limitRequestsInterval = default);

        Task<bool> FeatureFlagIsEnabledAsync(string key, string companyId, string platform, TimeSpan limitRequestsInterval = default);
    }
}
