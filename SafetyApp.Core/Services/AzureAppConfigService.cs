/*
 * Answers feature-flag queries through the feature manager and caches each answer in local
 * settings with a UTC timestamp. A caller-supplied interval can throttle remote checks, and any
 * failure falls back to the last stored answer. Both flag checks read the timestamp, decide
 * through ShouldUpdateValuesFromAppConfig whether to query, then either save the fresh result with
 * a new timestamp or return the stored one. Plain configuration values are read straight from the
 * configuration root without caching.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.FeatureFilters;
using Plugin.Settings.Abstractions;
using SafetyApp.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Threading.Tasks;

namespace SafetyApp.Core.Services
{
    public class AzureAppConfigService : IAppConfigService
    {
        private readonly IConfigurationRoot _configuration;
        private readonly IFeatureManager _featureManager;
        private readonly ISettings _storage;

        /// <summary>
        /// Appended to a flag's cache key to form the key of its last-sync timestamp, so each
        /// cached value has its own time.
        /// </summary>
        private const string LAST_SYNCED_SUFFIX = "LastSynced";
        private const string COMPANY_FEATURE_FLAG_SUFFIX = "Company";
        private const string PLATFORM_FEATURE_FLAG_SUFFIX = "Platform";

        [ExcludeFromCodeCoverage]
        public AzureAppConfigService(IConfigurationRoot configuration,
                                     IFeatureManager featureManager,
                                     ISettings storage)
        {
            _configuration = configuration;
            _featureManager = featureManager;
            _storage = storage;
        }

        /// <summary>
        /// With the default interval of zero, every call queries the feature manager. With a
        /// positive interval, the stored value is reused until that interval has passed. A flag
        /// that was never stored yields false when the query fails.
        /// </summary>
        public async Task<bool> FeatureFlagIsEnabledAsync(string key, TimeSpan limitRequestsInterval = default)
        {
            try
            {
                var lastSynced = RetrieveLastSyncedFromStorage(key);

                if (ShouldUpdateValuesFromAppConfig(limitRequestsInterval, lastSynced))
                {
                    bool isEnabled = await _featureManager.IsEnabledAsync(key);

                    SaveFeatureFlagToStorage(key, isEnabled);

                    return isEnabled;
                }

                return RetrieveFeatureFlagFromStorage(key);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(FeatureFlagIsEnabledAsync));
                return RetrieveFeatureFlagFromStorage(key);
            }
        }

        /// <summary>
        /// The cache key joins key, companyId and platform without a separator, so each combination
        /// keeps its own value and timestamp. The result is true only when the Company flag is
        /// enabled for the companyId group and the Platform flag is enabled for the platform group.
        /// </summary>
        public async Task<bool> FeatureFlagIsEnabledAsync(string key, string companyId, string platform, TimeSpan limitRequestsInterval = default)
        {
            try
            {
                var lastSynced = RetrieveLastSyncedFromStorage(key + companyId + platform);

                if (ShouldUpdateValuesFromAppConfig(limitRequestsInterval, lastSynced))
                {
                    var filter = new TargetingContext { Groups = new List<string> { companyId } };
                    var isEnabledForCompany = await _featureManager.IsEnabledAsync(key + COMPANY_FEATURE_FLAG_SUFFIX, filter);

                    filter = new TargetingContext { Groups = new List<string> { platform } };
                    var isEnabledForPlatform = await _featureManager.IsEnabledAsync(key + PLATFORM_FEATURE_FLAG_SUFFIX, filter);

                    var isEnabled = isEnabledForCompany && isEnabledForPlatform;
                    SaveFeatureFlagToStorage(key + companyId + platform, isEnabled);

                    return isEnabled;
                }

                return RetrieveFeatureFlagFromStorage(key + companyId + platform);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(FeatureFlagIsEnabledAsync));
                return RetrieveFeatureFlagFromStorage(key + companyId + platform);
            }
        }

        [ExcludeFromCodeCoverage]
        public string GetConfigurationValue(string key)
        {
            // Returns null for a missing key, as the configuration indexer does.
            return _configuration[key];
        }

        private void SaveFeatureFlagToStorage(string featureFlagName, bool isEnabled)
        {
            _storage.AddOrUpdateValue(featureFlagName, isEnabled);
            _storage.AddOrUpdateValue(featureFlagName + LAST_SYNCED_SUFFIX, DateTime.UtcNow);
        }
        private bool RetrieveFeatureFlagFromStorage(string featureFlagName)
        {
            return _storage.GetValueOrDefault(featureFlagName, false);
        }

        private DateTime RetrieveLastSyncedFromStorage(string featureFlagName)
        {
            // DateTime.MinValue makes a never-synced flag look stale, so its first call queries
            // the feature manager whatever the interval.
            return _storage.GetValueOrDefault(featureFlagName + LAST_SYNCED_SUFFIX, DateTime.MinValue);
        }

        private bool ShouldUpdateValuesFromAppConfig(TimeSpan limitRequestsInterval, DateTime lastSynced)
        {
            // Example: with a 5-minute interval and a sync 2 minutes ago, 2 > 5 is false and the
            // cached value is used; a sync 6 minutes ago triggers a refresh.
            return limitRequestsInterval.Equals(TimeSpan.Zero) || DateTime.UtcNow - lastSynced.ToUniversalTime() > limitRequestsInterval;
        }
    }
}
