/*
 * Drives the app's Xamarin.Forms pages in process: AppStart builds one App for the class, and each
 * test makes a page root, changes controls on the main thread and checks labels, button state or
 * the current page. OnMainAsync runs code on the main thread and brings its result or exception
 * back; UntilAsync polls for states reached later; Descendants walks logical children to find
 * controls. The Storage collection keeps these tests from running in parallel with others that
 * share Storage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Library.Models;
using GalaSoft.MvvmLight.Ioc;
using LanriNo.Views;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Models;
using SafetyApp.Core.Renderers;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xunit;

namespace LanriNo.Tests
{
    /// <summary>
    /// Starts App as MainActivity does: Forms.Init's platform on the main looper, the three Android
    /// dependency services App's start resolves (the Android app registers its own), then App,
    /// against the stand-in server at the embedded settings' address (one already listening there
    /// serves as well). SimpleIoc is process-wide, so it is emptied before and after.
    /// </summary>
    public sealed class AppStart : IDisposable
    {
        private sealed class UpdateInfoThread : IUpdateInfoThread
        {
            public void Start() { }
            public void Stop() { }
        }

        private sealed class LocalNotifications : ILocalNotifications
        {
            public bool PermissionGranted() => true;
            public void Push(string title, string description, NotificationType notificationType, TimeSpan interval) { }
            public void RemoveLocalNotifications() { }
        }

        private sealed class Localize : ILocalize
        {
            public CultureInfo GetCurrentCultureInfo() => CultureInfo.InvariantCulture;
            public void SetLocale(CultureInfo ci) { }
        }

        private readonly IDisposable _server;

        public AppStart()
        {
            // Must run before DependencyService and App, which depend on Forms being initialised.
            Forms.Init(null, null);
            DependencyService.Register<IUpdateInfoThread, UpdateInfoThread>();
            DependencyService.Register<ILocalNotifications, LocalNotifications>();
            DependencyService.Register<ILocalize, Localize>();
            SimpleIoc.Default.Reset();
            _server = TestServer.StartForApp();
            // Set before App is built, so the app starts as on a first visit.
            Storage.Instance.FirstVisit = true;
            // Blocking on Result is possible here because App is built on the main thread, not on
            // this one.
            App = PagesTests.OnMainAsync(() => new App()).Result;
        }

        public App App { get; }

        public void Dispose()
        {
            SimpleIoc.Default.Reset();
            _server?.Dispose();
        }
    }

    [Collection(nameof(Storage))]
    public class PagesTests : IClassFixture<AppStart>
    {
        private readonly App _app;

        public PagesTests(AppStart start) => _app = start.App;

        internal static Task<T> OnMainAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(() =>
            {
                // An exception from func faults the task, so awaiting it rethrows on the test
                // thread.
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }

        private static async Task UntilAsync(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart, about ten seconds; the last check asserts so a
            // timeout fails the test.
            for (var i = 0; i < 100 && !await OnMainAsync(condition); i++)
                await Task.Delay(100);
            Assert.True(await OnMainAsync(condition));
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        private Page ShowRoot(string pageKey) => OnMainAsync(() =>
        {
            App.Locator.Navigation.SetRootPage(pageKey);
            var page = ((NavigationPage)_app.MainPage).CurrentPage;
            // Raised by hand so the page runs what it does on appearing.
            page.SendAppearing();
            return page;
        }).Result;

        [Fact]
        public async Task LoginButtonIsEnabledOnlyWithAllFieldsAndTheTerms()
        {
            var page = (LoginPage)ShowRoot("LoginPage");
            var entries = Descendants(page).OfType<Entry>().ToList();
            var terms = Descendants(page).OfType<CustomSwitch>().Single();
            var login = Descendants(page).OfType<CustomButton>().Single();

            await OnMainAsync(() =>
            {
                entries[0].Text = "42";
                entries[1].Text = "jdoe";
                entries[2].Text = "secret";
                // Returns the assignment so the lambda has a value for OnMainAsync.
                return terms.IsToggled = true;
            });
            // Typing the user name writes it to Storage.
            Assert.Equal("jdoe", Storage.Instance.UserID);
            Assert.True(await OnMainAsync(() => login.IsEnabled));

            Assert.False(await OnMainAsync(() => { entries[2].Text = ""; return login.IsEnabled; }));
            Assert.True(await OnMainAsync(() => { entries[2].Text = "secret"; return login.IsEnabled; }));
            Assert.False(await OnMainAsync(() => { terms.IsToggled = false; return login.IsEnabled; }));
        }

        [Fact]
        public async Task MainPageAfterLoginShowsTheStatusAndNextCheckinFromTheServer()
        {
            var url = App.Locator.AppSettingsFactory.CreateAppSettings().LanriNoAPIUrl;
            var before = DateTime.Now;
            // The user is checked in directly first; with asmith's 30-minute interval the page
            // must show about 29 minutes left.
            await new Worker(url) { Credentials = new UserCredentials("42", "asmith", "s&fe<1>") }.Checkin();
            Storage.Instance.FirstVisit = false;
            var login = (LoginPage)ShowRoot("LoginPage");
            var entries = Descendants(login).OfType<Entry>().ToList();
            await OnMainAsync(() =>
            {
                entries[0].Text = "42";
                entries[1].Text = "asmith";
                entries[2].Text = "s&fe<1>";
                Descendants(login).OfType<CustomSwitch>().Single().IsToggled = true;
                ((IButtonController)Descendants(login).OfType<CustomButton>().Single()).SendClicked();
                return 0;
            });
            await UntilAsync(() => ((NavigationPage)_app.MainPage).CurrentPage is MainPage);
            var page = (MainPage)ShowRoot("MainPage");
            Label Label(string name) => page.FindByName<Label>(name);

            await UntilAsync(() => Label("lblStatus").Text == AppResources.StatusCheckinRequired);
            await UntilAsync(() => Label("lblNextCheckinTimeLeft").Text?.StartsWith("29m") == true);
            // The due time is built from both before and now, so a minute changing during the test
            // still matches one of them.
            var due = new[] { before, DateTime.Now }.Select(t => t.AddMinutes(30).ToString("HH:mm"));
            Assert.Contains(due, time => Label("lblNextCheckinDateTime").Text.EndsWith(time));
            Assert.Contains("asmith", Label("lblUserName").Text);
        }

        [Fact]
        public async Task MotionPageCountsDownAndOkReturnsToMain()
        {
            var page = (MotionDetectionPage)ShowRoot("MotionDetectionPage");
            var countdown = page.FindByName<Label>("lblCountdown");

            // Values below 20 show the countdown is running; the Text must parse as an integer.
            await UntilAsync(() => int.Parse(countdown.Text) < 20);

            await OnMainAsync(() => { ((IButtonController)page.FindByName<Button>("buttonOK")).SendClicked(); return 0; });

            await UntilAsync(() => ((NavigationPage)_app.MainPage).CurrentPage is MainPage);
        }
    }
}
