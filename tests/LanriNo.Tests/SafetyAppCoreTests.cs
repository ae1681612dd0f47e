/*
 * Unit tests for the core services: the feature-flag cache in AzureAppConfigService, the
 * company-and-platform flag rule, CountdownTimer, the embedded settings loader, and how each
 * report type becomes web API commands. FeatureManager and TextReader are hand-written fakes.
 * FeatureManager counts calls so a test can tell when the cache was used. The report tests point
 * Storage.Instance.Worker at a LoopbackApi that captures the parsed request and answers with a
 * user-info reply. That is why this class shares the non-parallel Storage collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Enums;
using Garviro.LanriNo.WebApi.Library.Models;
using Garviro.LanriNo.WebApi.Library.V1.Xml;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.FeatureFilters;
using Newtonsoft.Json;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.Models;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Services;
using SafetyApp.Library.Helpers;
using Xunit;

namespace LanriNo.Tests
{
    /// <summary>
    /// Storage.Instance is shared by the whole process; tests that set its Worker run in this
    /// collection.
    /// </summary>
    [Collection(nameof(Storage))]
    public class SafetyAppCoreTests
    {
        /// <summary>
        /// Fake flag source. IsEnabled decides each answer from the feature name and targeting
        /// context, and Calls counts every IsEnabledAsync so a test can tell a cache hit from a
        /// real read.
        /// </summary>
        private class FeatureManager : IFeatureManager
        {
            public Func<string, TargetingContext, bool> IsEnabled = (_, _) => true;
            public int Calls;

            public IAsyncEnumerable<string> GetFeatureNamesAsync() => throw new NotSupportedException();

            /// <summary>
            /// The context-free overload passes a null TargetingContext, so a lambda that reads
            /// context.Groups would throw here.
            /// </summary>
            public Task<bool> IsEnabledAsync(string feature) => IsEnabledAsync<TargetingContext>(feature, null);

            public Task<bool> IsEnabledAsync<TContext>(string feature, TContext context)
            {
                Calls++;
                // The `as` cast gives null for any other context type, which is treated the same
                // as no context.
                return Task.FromResult(IsEnabled(feature, context as TargetingContext));
            }
        }

        /// <summary>
        /// Returns the same text whatever file name is asked for, so a test can feed any JSON to
        /// EmbeddedAppSettingsFactory.
        /// </summary>
        private class TextReader : IEmbeddedResourceTextReader
        {
            private readonly string _text;

            public TextReader(string text) => _text = text;

            public string ReadText(string fileName) => _text;
        }

        /// <summary>
        /// SettingsPlugin.Instance is one shared store. Each test therefore builds its flag key
        /// from a new GUID, so it never reads a value cached by another test.
        /// </summary>
        private static AzureAppConfigService ConfigService(FeatureManager featureManager) =>
            new AzureAppConfigService(null, featureManager, SettingsPlugin.Instance);

        [Fact]
        public async Task FeatureFlagIsCachedForTheInterval()
        {
            var key = "Flag" + Guid.NewGuid().ToString("N");
            var featureManager = new FeatureManager();
            var service = ConfigService(featureManager);

            // First read with a one-hour interval reaches the manager (Calls 1). After the manager
            // flips to false, a second read inside the hour still gives true from the cache
            // without a call. The read with no interval goes back to the manager, gets false and
            // makes Calls 2.
            Assert.True(await service.FeatureFlagIsEnabledAsync(key, TimeSpan.FromHours(1)));
            featureManager.IsEnabled = (_, _) => false;
            Assert.True(await service.FeatureFlagIsEnabledAsync(key, TimeSpan.FromHours(1)));
            Assert.Equal(1, featureManager.Calls);

            Assert.False(await service.FeatureFlagIsEnabledAsync(key));
            Assert.Equal(2, featureManager.Calls);
        }

        [Fact]
        public async Task FailedFlagReadGivesTheCachedValue()
        {
            var key = "Flag" + Guid.NewGuid().ToString("N");
            var featureManager = new FeatureManager();
            var service = ConfigService(featureManager);
            await service.FeatureFlagIsEnabledAsync(key);

            // From here every read throws. The key read once before must fall back to its cached
            // true, while a key never read has nothing cached and gives false.
            featureManager.IsEnabled = (_, _) => throw new InvalidOperationException();

            Assert.True(await service.FeatureFlagIsEnabledAsync(key));
            Assert.False(await service.FeatureFlagIsEnabledAsync(key + "Never"));
        }

        [Theory]
        [InlineData("12", "Android", true)]
        [InlineData("13", "Android", false)]
        [InlineData("12", "iOS", false)]
        public async Task CompanyAndPlatformFlagsMustBothBeOn(string company, string platform, bool expected)
        {
            var key = "Push" + Guid.NewGuid().ToString("N");
            // The company flag is key+"Company" and is on only for group "12"; the platform flag
            // is key+"Platform" and is on only for "Android". Both must be on. For example,
            // ("12","Android") gives true, "13" fails the company flag and "iOS" fails the
            // platform flag.
            var featureManager = new FeatureManager
            {
                IsEnabled = (feature, context) => feature == key + "Company" && context.Groups.Contains("12")
                    || feature == key + "Platform" && context.Groups.Contains("Android")
            };

            Assert.Equal(expected, await ConfigService(featureManager).FeatureFlagIsEnabledAsync(key, company, platform, TimeSpan.FromMinutes(15)));
        }

        [Fact]
        public async Task CountdownFinishesAfterItsWholeStartTime()
        {
            var timer = new CountdownTimer { StartTime = TimeSpan.FromSeconds(2) };
            var finished = new TaskCompletionSource();
            // TrySetResult keeps a repeated finish event from throwing.
            timer.TimerFinishedEvent += (s, e) => finished.TrySetResult();
            var watch = Stopwatch.StartNew();

            timer.Start();
            await finished.Task.WaitAsync(TimeSpan.FromSeconds(10));

            // The 1.9 s lower bound leaves a little slack for timer granularity. The upper bound
            // matches the 10 s wait, after which WaitAsync would already have thrown
            // TimeoutException.
            Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(1.9), TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void EmbeddedSettingsPointAtTheLocalServer()
        {
            // Requires both the API URL and the feature-flag endpoint in the embedded settings to
            // name the loopback server on port 5080.
            var settings = new EmbeddedAppSettingsFactory(new EmbeddedResourceTextReader()).CreateAppSettings();

            Assert.Equal("http://127.0.0.1:5080/api/lanrino", settings.LanriNoAPIUrl);
            Assert.StartsWith("Endpoint=http://127.0.0.1:5080;", settings.LanriNoFeatureFlagsConnectionString);
        }

        /// <summary>
        /// Refused inputs: the API URL is absent, the flag connection string is empty, or there is
        /// no JSON at all. Each must end in JsonSerializationException rather than settings with a
        /// gap.
        /// </summary>
        [Theory]
        [InlineData("{\"LanriNoFeatureFlagsConnectionString\":\"Endpoint=x\"}")]
        [InlineData("{\"LanriNoAPIUrl\":\"http://127.0.0.1/\",\"LanriNoFeatureFlagsConnectionString\":\"\"}")]
        [InlineData("")]
        public void SettingsWithoutARequiredValueAreRefused(string json)
        {
            var factory = new EmbeddedAppSettingsFactory(new TextReader(json));

            Assert.Throws<JsonSerializationException>(() => factory.CreateAppSettings());
        }

        /// <summary>
        /// Each row holds the report, the attachment to send (null for none, "text" or "voice") and
        /// the command names expected ahead of the trailing GetUserInfo.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            yield return new object[] { new Checkin(UserStatus.OK), null, new[] { OkCommand.NAME } };
            // Ending monitoring with text sends EndCommand followed by a ReportDataCommand
            // carrying the message.
            yield return new object[] { new EndMonitoring(UserStatus.NOT_MONITORED), "text", new[] { EndCommand.NAME, ReportDataCommand.NAME } };
            yield return new object[] { new Emergency(UserStatus.PANIC_EMERGENCY), "voice", new[] { EmergencyCommand.NAME } };
            // The custom check-in's "90" must come out as the SetNextCommand time, and its voice
            // data rides on that same first command.
            yield return new object[] { new CustomCheckin("90", UserStatus.OK), "voice", new[] { SetNextCommand.NAME } };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public async Task ReportSendsItsCommandAndStoresTheReply(IReport report, string attachment, string[] expected)
        {
            LanriNoUserData received = null;
            var reply = JsonConvert.SerializeObject(new UserInfoDto { FirstName = "Jane", LastName = "Doe", Login = "jdoe", Status = new UserStatusDto { State = UserState.PanicEmergency } });
            // The handler captures the request as the server parser read it. Whatever report was
            // sent, it replies with a GetUserInfo result whose state is PanicEmergency.
            using var api = new LoopbackApi(data =>
            {
                received = data;
                return (200, XmlGenerator.GenerateApiResponseXml(new[] { XmlGenerator.GenerateCommandWithResultXml(reply, GetUserInfoCommand.NAME, null, null) }));
            });
            var storage = Storage.Instance;
            storage.CompanyID = "42";
            storage.UserID = "jdoe";
            storage.Password = "pw";
            storage.Worker = new Worker(api.Url);

            // Picks the report method by attachment kind. "AAAA" is passed as opaque audio data
            // and must arrive unchanged.
            await (attachment == null ? report.NoMessage() : attachment == "text" ? report.TextMessage("on my way") : report.VoiceMessage("AAAA"));

            var commands = received.Commands.ToArray();
            Assert.Equal(expected.Append(GetUserInfoCommand.NAME), commands.Select(c => c.Name));
            Assert.Equal("42", received.Credentials.CompanyId);
            if (attachment == "voice")
            {
                // Voice data must sit on the first command, tagged M4A/AAC.
                Assert.Equal(("M4A/AAC", "AAAA"), (commands[0].AudioType, commands[0].AudioData));
            }
            if (report is CustomCheckin)
            {
                Assert.Equal("90", ((SetNextCommand)commands[0]).Time);
            }
            // Even after an OK or end-of-monitoring report, both the stored user info and
            // Storage.UserStatus must take the server's PanicEmergency state. This shows the reply
            // is written back to storage.
            Assert.Equal(UserStatus.PANIC_EMERGENCY, storage.CurrentUserInfo.UserStatus);
            Assert.Equal(UserStatus.PANIC_EMERGENCY, storage.UserStatus);
        }
    }
}
