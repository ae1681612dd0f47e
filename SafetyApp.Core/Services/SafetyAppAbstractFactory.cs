/*
 * Builds a subscribed-features API client with fixed network credentials and the base URL from app
 * settings.
 */
using SafetyApp.Core.Models;
using System;
using System.Net;
using System.Net.Http;
using Garviro.LanriNo.SubscribedFeatures.Client;

namespace SafetyApp.Core.Services
{
  public class SafetyAppAbstractFactory : ISafetyAppAbstractFactory
  {
    private readonly IAppSettingsFactory _appSettingsFactory;

    public SafetyAppAbstractFactory(IAppSettingsFactory appSettingsFactory)
    {
      _appSettingsFactory = appSettingsFactory ?? throw new ArgumentNullException(nameof(appSettingsFactory));
    }

    public ISubscribedFeaturesClient CreateSubscribedFeaturesClient()
    {
      // Settings are read on every call, and each call creates a new handler and HttpClient.
      AppSettings appSettings = _appSettingsFactory.CreateAppSettings();
      // PreAuthenticate lets the handler send the credentials on later requests without waiting
      // for a challenge each time.
      var handler = new HttpClientHandler
      {
        Credentials = new NetworkCredential("<SUBSCRIBED_FEATURES_USER>", "<SUBSCRIBED_FEATURES_PASSWORD>"),
        PreAuthenticate = true
      };

      var client = new SubscribedFeaturesClient(new System.Net.Http.HttpClient(handler))
      {
        BaseUrl = appSettings.SubscribedFeaturesAPIUrl
      };

      return client;
    }
  }
}
