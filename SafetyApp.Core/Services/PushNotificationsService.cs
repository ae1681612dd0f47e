/*
 * Registers and unregisters the device for push notifications, gated by the PushNotifications
 * feature flag for the company and platform. The constructor sets up the notification hub from app
 * settings and forwards every received push to the injected processor.
 * Storage.PushNotificationsRegistered records the state, so registration runs only once until an
 * unregister clears it.
 */
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.Models;
using SafetyApp.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garviro.Essentials;
using Garviro.Essentials.Models;
using Xamarin.Essentials;

namespace SafetyApp.Core.Services
{
  public class PushNotificationsService : IPushNotificationsService
  {
    private readonly List<string> _payloadStructure;
    private readonly IPushNotificationsClient _pushNotificationsWrapper;
    private readonly IAppConfigService _azureAppConfigService;
    private readonly Storage _storage = Storage.Instance;
    private readonly IPushNotificationsProcessor _pushNotificationsProcessor;

    public PushNotificationsService(IAppConfigService azureAppConfigService,
      IPushNotificationsClient pushNotificationsWrapper,
      IAppSettingsFactory appSettingsFactory,
      IPushNotificationsProcessor pushNotificationsProcessor)
    {
      _azureAppConfigService = azureAppConfigService;
      _pushNotificationsWrapper = pushNotificationsWrapper;
      AppSettings appSettings = appSettingsFactory.CreateAppSettings();
      InitializePushNotifications(appSettings.NotificationHubName, appSettings.NotificationHubConnectionString);
      // Payload keys passed along at registration; the processor reads notificationtype and
      // userstatus from incoming content.
      _payloadStructure = new List<string>()
      {
        "notificationtype",
        "author",
        "userstatus",
        "expiresin",
        "data"
      };
      _pushNotificationsProcessor = pushNotificationsProcessor;
      // The async lambda cannot be awaited by the event, so exceptions are left to the processor's
      // own handling.
      PushNotifications.PushNotificationReceived += async (sender, args) => await _pushNotificationsProcessor.ProcessNotificationAsync(args);
    }

    public async Task<IPushNotificationsTaskResult> RegisterPushNotificationsAsync(string uniqueUserId)
    {
      IPushNotificationsTaskResult result = new PushNotificationsTaskResult();
      var featureFlagIsEnabled = await _azureAppConfigService.FeatureFlagIsEnabledAsync("PushNotifications",
          _storage.CompanyID,
          DeviceInfo.Platform.ToString(),
          TimeSpan.FromMinutes(15.0));

      // The non-short-circuit & evaluates both operands, but both are already computed. If already
      // registered or the flag is off, the default result constructed above is returned unchanged.
      if (!_storage.PushNotificationsRegistered & featureFlagIsEnabled)
      {
        var tags = new List<string> { uniqueUserId };
        result = await _pushNotificationsWrapper.RegisterUserAsync(tags, _payloadStructure);
        // On error the registered flag stays false, so the next call tries again.
        if (result.HasError)
        {
          return result;
        }

        _storage.PushNotificationsRegistered = true;
      }

      return result;
    }

    public async Task<IPushNotificationsTaskResult> UnregisterPushNotificationsAsync(string uniqueUserId)
    {
      var tags = new List<string> { uniqueUserId };
      var result = await _pushNotificationsWrapper.UnregisterUserAsync(tags);
      if (result.HasError)
      {
        // The registered flag is cleared whether or not unregistering succeeded; a failure is then
        // thrown as the result's error.
        _storage.PushNotificationsRegistered = false;
        throw result.Error;
      }

      _storage.PushNotificationsRegistered = false;
      return result;
    }

    /// <summary>
    /// Brings registration in line with the flag; exceptions from unregistering reach the caller.
    /// </summary>
    public async Task EnableOrDisablePushNotificationsAsync()
    {
      var pushFeatureIsEnabled = await _azureAppConfigService.FeatureFlagIsEnabledAsync("PushNotifications", _storage.CompanyID, DeviceInfo.Platform.ToString(), TimeSpan.FromMinutes(15.0));
      if (pushFeatureIsEnabled)
      {
        await RegisterPushNotificationsAsync(_storage.UniqueUserID);
      }
      else
      {
        await UnregisterPushNotificationsAsync(_storage.UniqueUserID);
      }
    }

    /// <summary>
    /// Hub setup failures are only logged, so construction still completes.
    /// </summary>
    private void InitializePushNotifications(string notificationHubName, string notificationHubConnectionString)
    {
      try
      {
        _pushNotificationsWrapper.InitializeNotificationHub(notificationHubName, notificationHubConnectionString);
      }
      catch(Exception e)
      {
        AnalyticsHelper.LogException(e, _storage.CompanyID, _storage.UserID);
      }
    }
  }
}
