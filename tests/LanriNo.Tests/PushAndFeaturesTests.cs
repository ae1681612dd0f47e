/*
 * Drives the app's login, feature-subscription and push-notification flow end to end through one
 * lazily started ViewModelLocator. Fakes for navigation and local notifications record what the
 * app shows. The static fields are shared by every test, so each test logs in afresh through
 * LoginAsync. It then asserts on Storage.Instance, on the recorded alerts and notifications, or on
 * the registrations seen by NotificationHub. The constructor sets the data folder before the
 * locator is first built. It also waits for DeviceFeed to go idle, so no test acts while startup
 * work is still under way.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using GalaSoft.MvvmLight.Ioc;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Enumerations;
using SafetyApp.Core.Models;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using SafetyApp.Core.ViewModels;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xunit;

namespace LanriNo.Tests
{
    /// <summary>
    /// Storage.Instance and the device's data folder are shared by the whole process, so this
    /// collection runs alone.
    /// </summary>
    [CollectionDefinition(nameof(Storage), DisableParallelization = true)]
    public class StorageCollection
    {
    }

    /// <summary>
    /// Login, subscribed features and push notifications as ViewModelLocator joins them, against
    /// the stand-in server.
    /// </summary>
    [Collection(nameof(Storage))]
    public class PushAndFeaturesTests
    {
        /// <summary>
        /// Named with a fresh GUID, so separate runs never share stored data. It must reach
        /// DeviceFeed.DataDirectory before s_locator is first read.
        /// </summary>
        private static readonly string s_dataDirectory = Path.Combine(Path.GetTempPath(), "lanrino-core-" + Guid.NewGuid().ToString("N"));
        private static readonly Navigation s_navigation = new Navigation();
        private static readonly LocalNotifications s_notifications = new LocalNotifications();
        /// <summary>
        /// Lazy, so StartApp runs once, inside the first test's constructor, after the data folder
        /// has been set.
        /// </summary>
        private static readonly Lazy<ViewModelLocator> s_locator = new Lazy<ViewModelLocator>(StartApp);

        /// <summary>
        /// Navigation fake. Page changes are no-ops, and only the three-argument DisplayAlert
        /// records its message, in order, for the tests to read back with Contains and Last.
        /// </summary>
        private class Navigation : INavigationService
        {
            public readonly ConcurrentQueue<string> Alerts = new ConcurrentQueue<string>();

            public void Initialize(Xamarin.Forms.NavigationPage navigation) { }
            public void SetRootPage(string pageKey) { }
            public Task PushAsync(string pageKey) => Task.CompletedTask;
            public Task PopAsync() => Task.CompletedTask;
            public Task PopToRootAsync() => Task.CompletedTask;
            public Task PushModalAsync(string pageKey) => Task.CompletedTask;
            public Task PopModalAsync() => Task.CompletedTask;

            public Task DisplayAlert(string title, string message, string cancel)
            {
                Alerts.Enqueue(message);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Two-button prompts are never recorded and always answer NoResponse.
            /// </summary>
            public Task<AlertResponse> DisplayAlert(string title, string message, string accept, string cancel) => Task.FromResult(AlertResponse.NoResponse);
        }

        /// <summary>
        /// Always reports permission as granted, so the app goes on to push. Each notification's
        /// description is kept in order of arrival.
        /// </summary>
        private class LocalNotifications : ILocalNotifications
        {
            public readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

            public bool PermissionGranted() => true;
            public void Push(string title, string description, NotificationType notificationType, TimeSpan interval) => Shown.Enqueue(description);
            public void RemoveLocalNotifications() { }
        }

        public PushAndFeaturesTests()
        {
            DeviceFeed.DataDirectory = s_dataDirectory;
            // Reading Value builds the locator only in the first test's constructor; later tests
            // reuse it with all its state.
            _ = s_locator.Value;
            // As MainActivity does; the device hands the app its push token then.
            Platform.Init(new Activity(), null);
            // Blocks until DeviceFeed reports idle, so whatever Platform.Init set going has
            // finished before the test acts.
            DeviceFeed.WaitForIdle();
        }

        /// <summary>
        /// The navigation fake is registered before the locator is built. ILocalNotifications is
        /// swapped only afterwards, because constructing the locator is what registers it and
        /// Unregister must come after that.
        /// </summary>
        private static ViewModelLocator StartApp()
        {
            TestServer.StartForApp();
            SimpleIoc.Default.Register<INavigationService>(() => s_navigation);
            var locator = new ViewModelLocator();
            // ILocalNotifications is an Android DependencyService not in this build.
            SimpleIoc.Default.Unregister<ILocalNotifications>();
            SimpleIoc.Default.Register<ILocalNotifications>(() => s_notifications);
            return locator;
        }

        /// <summary>
        /// Polls the condition on a pool thread for up to 15000 ms and gives false on timeout,
        /// which callers turn into a failed Assert.True.
        /// </summary>
        private static Task<bool> UntilAsync(Func<bool> condition) => Task.Run(() => SpinWait.SpinUntil(condition, 15000));

        /// <summary>
        /// Repeats the login screen: a fresh Worker aimed at the configured API URL, then
        /// OnNavigatedToAsync, then credentials, then the terms flag, then LoginCommand. Execute
        /// gives no task to await, so completion is judged by IsBusy turning false.
        /// </summary>
        private static async Task LoginAsync(string company, string user, string password)
        {
            LoginViewModel login = s_locator.Value.Login;
            Storage.Instance.Worker = new Worker(s_locator.Value.AppSettingsFactory.CreateAppSettings().LanriNoAPIUrl);
            await login.OnNavigatedToAsync();
            Storage.Instance.CompanyID = company;
            Storage.Instance.UserID = user;
            Storage.Instance.Password = password;
            login.TermsOfUse = true;
            login.LoginCommand.Execute(null);
            Assert.True(await UntilAsync(() => !login.IsBusy));
        }

        /// <summary>
        /// Company 42 with jdoe is expected to register for push and company 7 with bking is not.
        /// </summary>
        [Theory]
        [InlineData("42", "jdoe", "secret", true)]
        [InlineData("7", "bking", "lone-worker", false)]
        public async Task LoginRegistersForPushWhenTheFlagIsOnForCompanyAndPlatform(string company, string user, string password, bool registered)
        {
            await LoginAsync(company, user, password);

            // SequenceEqual demands exactly one tag, the UniqueUserID, so a registration carrying
            // extra tags would not count.
            Assert.Equal(registered, NotificationHub.Registrations.Any(r => r.Tags.SequenceEqual(new[] { Storage.Instance.UniqueUserID })));
        }

        [Fact]
        public async Task LoginGoesOnWhenThePushRegistrationFails()
        {
            // Firebase has not handed the app a token yet.
            Preferences.Set("PushNotificationsTokenKey", null);

            // With no push token stored, the login must still succeed. The user ends up logged in
            // with features read, no connection-error alert is shown, and
            // PushNotificationsRegistered stays false.
            await LoginAsync("42", "jdoe", "secret");

            Assert.True(Storage.Instance.UserLoggedIn && Storage.Instance.FallImpactDetectionAccess);
            Assert.DoesNotContain(AppResources.ErrorConnection, s_navigation.Alerts);
            Assert.False(Storage.Instance.PushNotificationsRegistered);
        }

        /// <summary>
        /// Both logins write to the same Storage. The second, restricted company must therefore
        /// clear every access flag the first one set, log the user out and leave
        /// RestrictMobileAppMessage as the latest alert.
        /// </summary>
        [Fact]
        public async Task LoginStoresTheCompanysFeaturesAndARestrictedCompanyLogsOut()
        {
            var storage = Storage.Instance;
            await LoginAsync("42", "jdoe", "secret");
            Assert.True(storage.UserLoggedIn);
            Assert.True(storage.MobileAppAccess && storage.FallImpactDetectionAccess && storage.NoMotionDetectionAccess
                && storage.ShakeForEmergencyAccess && storage.PanicButtonSubscribedFeatures);

            await LoginAsync("7", "bking", "lone-worker");

            Assert.False(storage.MobileAppAccess || storage.FallImpactDetectionAccess || storage.NoMotionDetectionAccess
                || storage.ShakeForEmergencyAccess || storage.PanicButtonAccess);
            Assert.False(storage.UserLoggedIn);
            Assert.Equal(AppResources.RestrictMobileAppMessage, s_navigation.Alerts.Last());
        }

        [Fact]
        public async Task StatusPushGivesItsLocalNotification()
        {
            await LoginAsync("42", "jdoe", "secret");
            // Puts the user into a panic emergency through a real report before the status push is
            // fed in.
            await new Emergency(UserStatus.PANIC_EMERGENCY).NoMessage();

            // Delivers the push as a plain key/value payload, the way the device would hand it
            // over. The assertion below ties this payload to the AlertUnconfirmedEmergency text.
            DeviceFeed.FeedPush(new Dictionary<string, string> { ["notificationtype"] = "UserStatusChanged", ["userstatus"] = "4" });

            Assert.True(await UntilAsync(() => s_notifications.Shown.Contains(AppResources.AlertUnconfirmedEmergency)));
        }
    }
}
