using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LanriNo.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.FeatureFilters;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanriNo.Tests
{
    /// <summary>
    /// The stand-in server's subscribed-features API and App Configuration endpoint, called the way
    /// the app calls them (SafetyAppAbstractFactory's handler, ViewModelLocator's configuration).
    /// </summary>
    public sealed class FeatureEndpointsTests : IDisposable
    {
        private readonly int _port = LoopbackApi.FreePort();
        private readonly IHost _server;

        public FeatureEndpointsTests()
        {
            _server = LanriNoServer.Start(_port, Path.Combine(AppContext.BaseDirectory, ServerData.FileName));
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task FeaturesOfACompanyNeedTheAppsCredentials()
        {
            var handler = new HttpClientHandler
            {
                Credentials = new NetworkCredential("<SUBSCRIBED_FEATURES_USER>", "<SUBSCRIBED_FEATURES_PASSWORD>"),
                PreAuthenticate = true
            };
            var client = new HttpClient(handler);
            string url = $"http://127.0.0.1:{_port}/features";

            var features = JObject.Parse(await client.GetStringAsync(url + "/7"));
            Assert.False((bool)features["MobileApps"]);
            Assert.False((bool)features["PanicButton"]);
            features = JObject.Parse(await client.GetStringAsync(url + "/42"));
            Assert.True((bool)features["MobileApps"]);
            Assert.True((bool)features["FallDetection"]);

            Assert.Equal(HttpStatusCode.Unauthorized, (await new HttpClient().GetAsync(url + "/42")).StatusCode);
        }

        [Fact]
        public async Task PushFlagsAreOnForTheirCompanyAndPlatformOnly()
        {
            var config = new ConfigurationBuilder()
                .AddAzureAppConfiguration(options => options.Connect($"Endpoint=http://127.0.0.1:{_port};Id=lanrino;Secret=c2VjcmV0").UseFeatureFlags())
                .Build();
            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(config).AddFeatureManagement().AddFeatureFilter<ContextualTargetingFilter>();
            var featureManager = services.BuildServiceProvider().GetRequiredService<IFeatureManager>();

            Task<bool> IsEnabledAsync(string flag, string group) =>
                featureManager.IsEnabledAsync(flag, new TargetingContext { Groups = new List<string> { group } });
            Assert.True(await IsEnabledAsync("PushNotificationsCompany", "42"));
            Assert.False(await IsEnabledAsync("PushNotificationsCompany", "7"));
            Assert.True(await IsEnabledAsync("PushNotificationsPlatform", "Android"));
            Assert.False(await IsEnabledAsync("PushNotificationsPlatform", "iOS"));
        }
    }
}
