/*
 * Creates worker API clients for the configured API address, using the credentials currently in
 * storage.
 */
using System;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Xamarin;
using SafetyApp.Core.Models;
using Garviro.LanriNo.WebApi.Library.Models;

namespace SafetyApp.Core.Services
{
  public class WorkerClientFactoryFromStorage : IWorkerClientFactory
  {
    private readonly Uri _apiUrl;
    private readonly IStorage _storage;

    public WorkerClientFactoryFromStorage(IAppSettingsFactory appSettingsFactory, IStorage storage)
    {
      // The URL is parsed once here; a missing setting passes null to Uri, which throws.
      _apiUrl = new Uri(appSettingsFactory?.CreateAppSettings()?.LanriNoAPIUrl);
      _storage = storage ?? throw new ArgumentNullException(nameof(storage));
    }

    public IWorkerClient CreateClient()
    {
      // Credentials are read on each call, so a client made after they change uses the new values.
      return new ManagedWorkerClient(new Worker(_apiUrl.ToString())
      {
        Credentials = new UserCredentials(_storage.CompanyID, _storage.UserID, _storage.Password)
      });
    }
  }
}
