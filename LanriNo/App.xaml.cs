/*
 * Builds the app's startup state and picks the first page to show. The constructor registers
 * feature toggles, pages and the Bluetooth service with the shared SimpleIoc container, then binds
 * the Storage singleton to an API worker. It then roots navigation on the login page, the
 * motion-detection page or the main page. That choice comes from login flags and the age of the
 * last motion event held in Storage. The OnStart, OnSleep and OnResume lifecycle handlers keep the
 * Storage AppOpened flag current, and OnResume can redirect to motion detection again. A static
 * handler logs unobserved task exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using SafetyApp.Core;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.FeatureManagement.FeatureToggles;
using FeatureToggles = SafetyApp.Core.FeatureManagement.FeatureToggles;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.MessagingCenterClasses;
using SafetyApp.Core.Models;
using SafetyApp.Core.Services;
using SafetyApp.Core.ViewModels;
using SafetyApp.Core.Views.Menu;
using LanriNo.Views;
using LanriNo.Views.Menu;
using Garviro.Essentials;
using Garviro.LanriNo.API.Client.V1.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Created on first access through Locator and then shared by every App instance in the
        /// process.
        /// </summary>
        private static ViewModelLocator s_locator;
        private static BluetoothService s_bluetoothService;
        private Storage _storage;
        /// <summary>
        /// Cached once in the constructor so the lifecycle handlers can compare it against
        /// Device.iOS and Device.Android.
        /// </summary>
        private readonly string _runtimePlatform;
        /// <summary>
        /// Lets up to ten OnResume bodies run at once; each WaitAsync is paired with a Release in
        /// the finally block.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(10);

        public App()
        {
            InitializeComponent();

            // Reads Locator here, so the shared ViewModelLocator exists before any registration
            // runs.
            var navigationService = Locator.Navigation;

            // Toggles must be registered before RegisterBluetoothService and OnStart ask whether
            // TogglePanicButton is enabled.
            RegisterFeatureToggles();

            RegisterPages();

            RegisterBluetoothService();

            _runtimePlatform = Device.RuntimePlatform;

            ConfigureWorkerObject();

            // A first visit or a logged-out user always gets a fresh login stack, whatever motion
            // state is stored.
            if (_storage.FirstVisit || !_storage.UserLoggedIn)
            {
              var navPage = new NavigationPage(new LoginPage());
              navigationService.Initialize(navPage);
              MainPage = navPage;
            } 
            else 
              if (TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _storage.MotionEventTimestamp).TotalSeconds < TimeSpan.FromSeconds(30).TotalSeconds ||
                    _storage.MotionEventCached)
                {
                  // Records when the motion page was opened so OnResume does not open it again
                  // within ten seconds, and clears the cached flag so a later start does not
                  // repeat it.
                  _storage.MotionDetectionOpenedTimestamp = DateTime.UtcNow.Ticks;
                  Locator.Navigation.SetRootPage("MotionDetectionPage");
                  _storage.MotionEventCached = false;
                }
                else
                  Locator.Navigation.SetRootPage("MainPage");

            // Started both here and in OnStart.
            DependencyService.Get<IUpdateInfoThread>().Start();
            Locator.MotionDetectionService.ResetAllServices(_storage.NoMotionDetection, _storage.ShakeForEmergency,
                _storage.FallImpactDetection);

            // The handler is static, so an App made again replaces it rather than adding another.
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// Lazily creates the locator with a null-coalescing assignment, so every later access
        /// returns the same instance.
        /// </summary>
        public static ViewModelLocator Locator => (s_locator = s_locator ?? new ViewModelLocator());

        protected override void OnStart()
        {
            _storage.AppOpened = true;
            DependencyService.Get<IUpdateInfoThread>().Start();
            AnalyticsHelper.InitAnalytics("<android-analytics-key>", "<ios-analytics-key>", "<uwp-analytics-key>");

            if (FeatureToggles.Feature.IsEnabled<TogglePanicButton>())   
                CreateBluetoothService();
        }

        /// <summary>
        /// async void: the platform does not wait for this, so cleanup runs after the Android pop
        /// completes rather than before sleep returns.
        /// </summary>
        protected override async void OnSleep()
        {
            _storage.AppOpened = false;

            if (_runtimePlatform.Equals(Device.Android))
            {
                // On Android the navigation stack is reduced to its root before the main view
                // model's emergency state is released.
                await Locator.Navigation.PopToRootAsync();
            }

            MainViewModelCleanUp();
        }

        protected override async void OnResume()
        {
            try
            {
                await _semaphoreSlim.WaitAsync();

                _storage.AppOpened = true;
                MessagingCenter.Send<MapLocationPermissionMessage>(AppConstants.MAP_LOCATION_PERMISSION_OBJECT, AppConstants.MAP_LOCATION_PERMISSION_MESSAGE);

                if (_runtimePlatform.Equals(Device.iOS) || _runtimePlatform.Equals(Device.Android))
                {
                    // Skips redirection if the motion page was opened in the last ten seconds. For
                    // example, opened 4 s ago gives 4 > 10 as false, so nothing is re-rooted. This
                    // stops a resume shortly after a launch into that page from resetting it.
                    if (TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _storage.MotionDetectionOpenedTimestamp).TotalSeconds > 10)
                    {
                        if (TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _storage.MotionEventTimestamp).TotalSeconds < 30 ||
                            _storage.MotionEventCached)
                        {
                            _storage.MotionDetectionOpenedTimestamp = DateTime.UtcNow.Ticks;
                            _storage.MotionEventCached = false;

                            // The root page change is marshalled to the UI thread because the code
                            // after WaitAsync may resume on another thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Locator.Navigation.SetRootPage("MotionDetectionPage");
                            });
                        }
                    }
                }

                // Any failure here or above is logged and swallowed, so a failed refresh leaves
                // the previous CurrentUserInfo in place.
                _storage.CurrentUserInfo = await _storage.Worker.GetUserInfo(); 
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(OnResume));
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marks the exception as observed so the runtime does not escalate it; each one is
            // logged.
            e.SetObserved();

            // After marking the exception as observed, each inner exception of the aggregate is
            // logged separately.
            if (e.Exception == null) return;

            foreach (var exception in e.Exception.InnerExceptions)
            {
                AnalyticsHelper.LogException(exception, nameof(TaskScheduler_UnobservedTaskException));
            }
        }

        private void MainViewModelCleanUp()
        {
            Locator.Main.EmergencyReleased();
        }

        /// <summary>
        /// Each key is registered only if absent, so building App again leaves the existing
        /// factories untouched. An exception is logged, and any keys after the failing one stay
        /// unregistered.
        /// </summary>
        private void RegisterPages()
        {
            try
            {
                if (!SimpleIoc.Default.IsRegistered<Page>("AboutPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new AboutPage(), "AboutPage");
                }


                if (!SimpleIoc.Default.IsRegistered<Page>("CustomCheckinPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new CustomCheckinPage(), "CustomCheckinPage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("LoginPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new LoginPage(), "LoginPage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("VoiceMessagePage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new VoiceMessagePage(), "VoiceMessagePage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("TextMessagePage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new TextMessagePage(), "TextMessagePage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("SettingsPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new SettingsPage(), "SettingsPage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("WelcomePage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new WelcomePage(), "WelcomePage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("MotionDetectionPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new MotionDetectionPage(), "MotionDetectionPage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("BLDevicesPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new BLDevicesPage(), "BLDevicesPage");
                }

                if (!SimpleIoc.Default.IsRegistered<Page>("BLDevicesConnectPage"))
                {
                    SimpleIoc.Default.Register<Page>(() => new BLDevicesConnectPage(), "BLDevicesConnectPage");
                }

                //We don't even need separate MainPage files for Android and iOS - only the HamburgerMenuPage 
                //that is part of the SafetyApp.Core project so that does not seem like it makes any sense.
                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    // On iOS the "MainPage" key is registered under the HamburgerMenuPage type,
                    // which wraps MainPage and MenuPage. Other platforms register a plain MainPage
                    // under Page, so lookups for this key must use the matching type.
                    if (!SimpleIoc.Default.IsRegistered<HamburgerMenuPage>("MainPage"))
                    {
                        SimpleIoc.Default.Register(() => new HamburgerMenuPage(new MainPage(), new MenuPage()),
                            "MainPage");
                    }
                }
                else
                {
                    if (!SimpleIoc.Default.IsRegistered<Page>("MainPage"))
                    {
                        SimpleIoc.Default.Register<Page>(() => new MainPage(), "MainPage");
                    }
                }
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e, "RegisterPages");
            }
        }

        /// <summary>
        /// Replaces any earlier registration so the container's factory always hands back the
        /// single shared instance.
        /// </summary>
        private void RegisterBluetoothService()
        {
            if (FeatureToggles.Feature.IsEnabled<TogglePanicButton>())
            {
                // One per process: it subscribes to BluetoothDevices' static events, so an App made
                // again reuses it rather than adding a second subscriber.
                var bleInstance = s_bluetoothService ??= new BluetoothService();
                if (SimpleIoc.Default.IsRegistered<IBluetoothService>())
                {
                    SimpleIoc.Default.Unregister<IBluetoothService>();
                }

                SimpleIoc.Default.Register<IBluetoothService>(() => bleInstance);
            }
        }

        private void CreateBluetoothService()
        {
            try
            {
                // The call is not awaited; the catch only sees exceptions thrown synchronously by
                // the call itself.
                BluetoothDevices.StartBackgroundThreadAsync();
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e, "CreateBluetoothService");
            }
        }

        /// <summary>
        /// Registration failures are logged and swallowed, and IsEnabled checks then run against
        /// whatever registry state resulted.
        /// </summary>
        private void RegisterFeatureToggles()
        {
            try
            {
                FeatureToggleRegistry.Add<TogglePanicButton>();
                FeatureToggleRegistry.Add<ToggleAlertLocalNotificationsByDefault>();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, "RegisterFeatureToggles");
            }
        }

        /// <summary>
        /// Shell-based variant of the constructor's page choice, using the same login and 30-second
        /// motion rules, with routes instead of SetRootPage.
        /// </summary>
        private async Task DetermineMainPageForShellAsync()
        {
            MainPage = new AppShell();
            if (_storage.FirstVisit || !_storage.UserLoggedIn)
            {
                await Shell.Current.GoToAsync("///Main/Login");
            }
            else if (TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _storage.MotionEventTimestamp).TotalSeconds <
                        TimeSpan.
            FromSeconds(30).TotalSeconds || _storage.MotionEventCached)
            {
                // As in the constructor, the open time is stamped and the cached flag cleared
                // before navigating, so OnResume's ten-second guard applies.
                _storage.MotionDetectionOpenedTimestamp = DateTime.UtcNow.Ticks;
                _storage.MotionEventCached = false;

                await Shell.Current.GoToAsync("///Main/MotionDetection");
            }
            else
                await Shell.Current.GoToAsync("///Main");
        }

        /// <summary>
        /// Binds the app to the Storage singleton and gives it a Worker aimed at the API URL from
        /// the app settings; OnResume relies on this Worker for GetUserInfo.
        /// </summary>
        private void ConfigureWorkerObject()
        {
            _storage = Storage.Instance;

            var appSettings = Locator.AppSettingsFactory.CreateAppSettings();

            _storage.Worker = new Worker(appSettings.LanriNoAPIUrl);
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless the DEBUG symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void ConfigureUserDebugProperties()
        {
            _storage.CompanyID = "99";
            _storage.UserID = "1234";
            _storage.Password = "1234";

            _storage.FirstVisit = false;
            _storage.UserLoggedIn = false;
        }
    }
}
