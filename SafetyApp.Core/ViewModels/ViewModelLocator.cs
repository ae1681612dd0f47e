/*
 * Builds and serves the app's object graph through the MvvmLight SimpleIoc default container. The
 * constructor registers navigation, location, motion, settings, feature-flag, Bluetooth, report
 * and notification services plus the page view models, and most of these registrations are guarded
 * with IsRegistered so an existing registration is kept. Each public property repeats that guard
 * for its own type and then asks the container for the instance, so a binding still gets an object
 * even when the registration was absent. The settings factory has to be registered before the
 * feature-flag service, because building that service reads its connection string from the
 * settings. Pages are stored under string keys through RegisterPage.
 */
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.FeatureFilters;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.FeatureManagement.FeatureToggles;
using SafetyApp.Core.Services;
using LanriNo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyApp.Core.ViewModels
{
    // In order to build up the Code Coverage in the solution it is better to exclude this class from code coverage
    [ExcludeFromCodeCoverage]
    public class ViewModelLocator
    {
        /// <summary>
        /// Set only when this instance made the IAppSettingsFactory registration. If the container
        /// already had one, the field stays null and everything goes through the AppSettingsFactory
        /// property instead.
        /// </summary>
        private readonly IAppSettingsFactory _appSettingsFactory;
        /// <summary>
        /// Holds the feature-flag service only when this constructor built and registered it.
        /// Otherwise it stays null and the AzureAppConfigService property resolves it from the
        /// container.
        /// </summary>
        private readonly IAppConfigService _azureAppConfigService;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelLocator"/> class.
        /// </summary>
        public ViewModelLocator()
        {
            // A registration with a factory lambda defers construction until the first GetInstance
            // call. SimpleIoc then keeps that object as the default instance for the type.
            if (!SimpleIoc.Default.IsRegistered<INavigationService>())
            {
                SimpleIoc.Default.Register<INavigationService>(() => new NavigationService());
            }

            if (!SimpleIoc.Default.IsRegistered<ILocationService>())
            {
                SimpleIoc.Default.Register<ILocationService>(() => new LocationService());
            }
            
            if (!SimpleIoc.Default.IsRegistered<IMotionDetectionService>())
            {
                SimpleIoc.Default.Register<IMotionDetectionService>(() => new MotionDetectionService());
            }

            // This block must come before the IAppConfigService block.
            // CreateAzureConfigurationService reads the settings factory through the
            // AppSettingsFactory property, and finding it already registered here means both use
            // the one instance held in the field.
            if (!SimpleIoc.Default.IsRegistered<IAppSettingsFactory>())
            {
                _appSettingsFactory = CreateAppSettingsFactory();
                // The lambda hands back the same instance that is cached in the field, so the
                // container and CreateAzureConfigurationService use one factory.
                SimpleIoc.Default.Register(() => _appSettingsFactory);
            }

            if (!SimpleIoc.Default.IsRegistered<IAppConfigService>())
            {
                // CreateAzureConfigurationService runs immediately on this path. Constructing the
                // locator therefore reads app settings and builds the Azure App Configuration
                // source right away, not on first resolve.
                _azureAppConfigService = CreateAzureConfigurationService();
                SimpleIoc.Default.Register(() => _azureAppConfigService);
            }

            // Bluetooth is registered here only when the panic-button toggle reports enabled.
            // Otherwise IBluetoothService stays unregistered until the BluetoothService property
            // registers it on first read.
            if (Feature.IsEnabled<TogglePanicButton>())
            {
                // The instance is created before the registration check, so the lambda below
                // returns this pre-built object instead of constructing one on resolve.
                var bluetoothService = new BluetoothService();
                if (!SimpleIoc.Default.IsRegistered<IBluetoothService>())
                {
                    SimpleIoc.Default.Register<IBluetoothService>(() => bluetoothService);
                }
            }

            if (!SimpleIoc.Default.IsRegistered<ISubscribedFeaturesService>())
            {
                // This maps the interface to its type. SimpleIoc constructs
                // SubscribedFeaturesService on first resolve and fills its constructor parameters
                // from the container, so those dependencies must be registered by then.
                SimpleIoc.Default.Register<ISubscribedFeaturesService, SubscribedFeaturesService>();
            }

            // The view models are registered by concrete type alone. SimpleIoc builds each one on
            // first GetInstance, injects constructor arguments from the services registered here,
            // and returns that same instance on later lookups.
            if (!SimpleIoc.Default.IsRegistered<MainViewModel>())
            {
                SimpleIoc.Default.Register<MainViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<VoiceMessageViewModel>())
            {
                SimpleIoc.Default.Register<VoiceMessageViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<TextMessageViewModel>())
            {
                SimpleIoc.Default.Register<TextMessageViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<SettingsViewModel>())
            {
                SimpleIoc.Default.Register<SettingsViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<CustomCheckinViewModel>())
            {
                SimpleIoc.Default.Register<CustomCheckinViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<AboutViewModel>())
            {
                SimpleIoc.Default.Register<AboutViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<LoginViewModel>())
            {
                SimpleIoc.Default.Register<LoginViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<WelcomeViewModel>())
            {
                SimpleIoc.Default.Register<WelcomeViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<MotionDetectionViewModel>())
            {
                SimpleIoc.Default.Register<MotionDetectionViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<BLDevicesConnectViewModel>())
            {
                SimpleIoc.Default.Register<BLDevicesConnectViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<BLDevicesViewModel>())
            {
                SimpleIoc.Default.Register<BLDevicesViewModel>();
            }

            // Registration order among these blocks does not affect injection. Nothing is
            // constructed until a type is first resolved, and by then the whole constructor has
            // run.
            if (!SimpleIoc.Default.IsRegistered<IReportService>())
            {
                SimpleIoc.Default.Register<IReportService>(() => new ReportService());
            }

            // DependencyService.Get sits inside the lambda, so the platform lookup for
            // ILocalNotifications happens on first resolve rather than while the locator is being
            // constructed.
            SimpleIoc.Default.Register(() => DependencyService.Get<ILocalNotifications>());
            // These interface-to-implementation mappings are built by the container on first
            // resolve. Their constructor arguments are drawn from the registrations made in this
            // constructor.
            SimpleIoc.Default.Register<IPushNotificationsClient, PushNotificationsClient>();
            SimpleIoc.Default.Register<IPushNotificationsService, PushNotificationsService>();
            SimpleIoc.Default.Register<IRestrictedDevice, RestrictedDevice>();
            SimpleIoc.Default.Register<IRestrictMobileAppFeature, RestrictMobileAppFeature>();
            SimpleIoc.Default.Register<ISafetyAppAbstractFactory, SafetyAppAbstractFactory>();
            SimpleIoc.Default.Register<ILocalNotificationService, LocalNotificationService>();
            SimpleIoc.Default.Register<IPushNotificationsProcessor, UserStatusPushNotificationProcessor>();
            SimpleIoc.Default.Register<IConnectivityWrapperService, ConnectivityWrapperService>();
        }
        
        /// <summary>
        /// Gets the Main property.
        /// </summary>
        /// <value>The main.</value>
        public MainViewModel Main
        {
            // The getter registers MainViewModel if nothing has yet, then resolves it. SimpleIoc
            // caches the default instance, so every read of Main returns the same view model. The
            // view-model properties below follow this pattern.
            get
            {
                if (!SimpleIoc.Default.IsRegistered<MainViewModel>())
                {
                    SimpleIoc.Default.Register<MainViewModel>();
                }
                return SimpleIoc.Default.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Gets the Report.
        /// </summary>
        /// <value>The report.</value>
        public VoiceMessageViewModel Report
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<VoiceMessageViewModel>())
                {
                    SimpleIoc.Default.Register<VoiceMessageViewModel>();
                }
                return SimpleIoc.Default.GetInstance<VoiceMessageViewModel>();
            }
        }

        /// <summary>
        /// Gets the ReportText.
        /// </summary>
        /// <value>The ReportText.</value>
        public TextMessageViewModel ReportText
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<TextMessageViewModel>())
                {
                    SimpleIoc.Default.Register<TextMessageViewModel>();
                }
                return SimpleIoc.Default.GetInstance<TextMessageViewModel>();
            }
        }

        /// <summary>
        /// Gets the Settings.
        /// </summary>
        /// <value>The settings.</value>
        public SettingsViewModel Settings
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<SettingsViewModel>())
                {
                    SimpleIoc.Default.Register<SettingsViewModel>();
                }
                return SimpleIoc.Default.GetInstance<SettingsViewModel>();
            }
        }

        /// <summary>
        /// Gets the CustomCheckin.
        /// </summary>
        /// <value>The CustomCheckin.</value>
        public CustomCheckinViewModel CustomCheckin
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<CustomCheckinViewModel>())
                {
                    SimpleIoc.Default.Register<CustomCheckinViewModel>();
                }
                return SimpleIoc.Default.GetInstance<CustomCheckinViewModel>();
            }
        }

        /// <summary>
        /// Gets the About.
        /// </summary>
        /// <value>The about.</value>
        public AboutViewModel About
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<AboutViewModel>())
                {
                    SimpleIoc.Default.Register<AboutViewModel>();
                }
                return SimpleIoc.Default.GetInstance<AboutViewModel>();
            }
        }

        /// <summary>
        /// Gets the Login.
        /// </summary>
        /// <value>The login.</value>
        public LoginViewModel Login
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<LoginViewModel>())
                {
                    SimpleIoc.Default.Register<LoginViewModel>();
                }
                return SimpleIoc.Default.GetInstance<LoginViewModel>();
            }
        }

        /// <summary>
        /// This uses the same register-if-missing-then-resolve pattern and yields the container's
        /// cached WelcomeViewModel, whether this getter or the constructor made the registration.
        /// </summary>
        public WelcomeViewModel Welcome
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<WelcomeViewModel>())
                {
                    SimpleIoc.Default.Register<WelcomeViewModel>();
                }
                return SimpleIoc.Default.GetInstance<WelcomeViewModel>();
            }
        }

        /// <summary>
        /// Gets the MotionDetection.
        /// </summary>
        /// <value>The MotionDetection.</value>
        public MotionDetectionViewModel MotionDetection
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<MotionDetectionViewModel>())
                {
                    SimpleIoc.Default.Register<MotionDetectionViewModel>();
                }
                return SimpleIoc.Default.GetInstance<MotionDetectionViewModel>();
            }
        }

        /// <summary>
        /// Gets the BLDevicesConnect.
        /// </summary>
        /// <value>The BLDevicesConnect.</value>
        public BLDevicesConnectViewModel BLDevicesConnect
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<BLDevicesConnectViewModel>())
                {
                    SimpleIoc.Default.Register<BLDevicesConnectViewModel>();
                }
                return SimpleIoc.Default.GetInstance<BLDevicesConnectViewModel>();
            }
        }

        /// <summary>
        /// Gets the BLDevices.
        /// </summary>
        /// <value>The BLDevices.</value>
        public BLDevicesViewModel BLDevices
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<BLDevicesViewModel>())
                {
                    SimpleIoc.Default.Register<BLDevicesViewModel>();
                }
                return SimpleIoc.Default.GetInstance<BLDevicesViewModel>();
            }
        }

        /// <summary>
        /// The lambda here is the same one the constructor registers. Whichever path runs first
        /// decides the registration, and both return one shared NavigationService.
        /// </summary>
        public INavigationService Navigation
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<INavigationService>())
                {
                    SimpleIoc.Default.Register<INavigationService>(() => new NavigationService());
                }

                return SimpleIoc.Default.GetInstance<INavigationService>();
            }
        }
        
        public ILocationService GPSService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<ILocationService>())
                {
                    SimpleIoc.Default.Register<ILocationService>(() => new LocationService());
                }

                return SimpleIoc.Default.GetInstance<ILocationService>();
            }
        }

        /// <summary>
        /// If the constructor has already registered the motion service, its lambda wins and this
        /// guard is skipped. Either way the container hands back a single cached instance.
        /// </summary>
        public IMotionDetectionService MotionDetectionService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<IMotionDetectionService>())
                {
                    SimpleIoc.Default.Register<IMotionDetectionService>(() => new MotionDetectionService());
                }

                return SimpleIoc.Default.GetInstance<IMotionDetectionService>();
            }
        }

        public ISubscribedFeaturesService SubscribedFeaturesService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<ISubscribedFeaturesService>())
                {
                    SimpleIoc.Default.Register<ISubscribedFeaturesService, SubscribedFeaturesService>();
                }

                return SimpleIoc.Default.GetInstance<ISubscribedFeaturesService>();
            }
        }

        /// <summary>
        /// The constructor normally registers this first. This getter's registration only takes
        /// effect if nothing has registered IReportService yet.
        /// </summary>
        public IReportService ReportService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<IReportService>())
                {
                    SimpleIoc.Default.Register<IReportService>(() => new ReportService());
                }

                return SimpleIoc.Default.GetInstance<IReportService>();
            }
        }

        /// <summary>
        /// If the panic-button toggle was off during construction, this is the first place
        /// IBluetoothService gets registered. If it was on, the getter returns the instance
        /// pre-built in the constructor.
        /// </summary>
        public IBluetoothService BluetoothService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<IBluetoothService>())
                {
                    SimpleIoc.Default.Register<IBluetoothService>(() => new BluetoothService());
                }

                return SimpleIoc.Default.GetInstance<IBluetoothService>();
            }
        }

        /// <summary>
        /// The constructor registers this mapping too, so this guard only matters if the getter is
        /// read before that registration exists.
        /// </summary>
        public IPushNotificationsService PushNotificationsService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<IPushNotificationsService>())
                {
                    SimpleIoc.Default.Register<IPushNotificationsService, PushNotificationsService>();
                }

                return SimpleIoc.Default.GetInstance<IPushNotificationsService>();
            }
        }

        /// <summary>
        /// When this path does the registration, its lambda calls CreateAppSettingsFactory on first
        /// resolve and leaves the _appSettingsFactory field untouched. The field and this property
        /// refer to the same object only when the constructor made the registration.
        /// </summary>
        public IAppSettingsFactory AppSettingsFactory
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<IAppSettingsFactory>())
                {
                    SimpleIoc.Default.Register<IAppSettingsFactory>(() => CreateAppSettingsFactory());
                }

                return SimpleIoc.Default.GetInstance<IAppSettingsFactory>();
            }
        }
        
        /// <summary>
        /// On this path the service is built lazily by the registered lambda, while the constructor
        /// path builds it eagerly. After either path, reads return the container's single cached
        /// instance.
        /// </summary>
        public IAppConfigService AzureAppConfigService
        {
            get
            {
                if (!SimpleIoc.Default.IsRegistered<IAppConfigService>())
                {
                    // Resolving through this path still calls CreateAzureConfigurationService,
                    // which reads the registered settings factory.
                    SimpleIoc.Default.Register(() => CreateAzureConfigurationService());
                }

                return SimpleIoc.Default.GetInstance<IAppConfigService>();
            }
        }

        /// <summary>
        /// Only the first page registered under a key is kept, and later calls with the same key
        /// are ignored. The lambda captures the given page, so resolving Page with that key returns
        /// that exact object.
        /// </summary>
        public void RegisterPage(Page page, string key)
        {
            if (!SimpleIoc.Default.IsRegistered<Page>(key))
            {
                SimpleIoc.Default.Register(() => page, key);
            }
        }

        /// <summary>
        /// Settings come from the embedded resource named appsettings.json, read through
        /// EmbeddedResourceTextReader. Each call creates a new factory, so sharing one depends on
        /// the container registration.
        /// </summary>
        private IAppSettingsFactory CreateAppSettingsFactory()
        {
            return new EmbeddedAppSettingsFactory(new EmbeddedResourceTextReader(), "appsettings.json");
        }

        /// <summary>
        /// Builds the feature-flag service from the connection string in the registered settings.
        /// </summary>
        private IAppConfigService CreateAzureConfigurationService()
        {
            // This goes through the AppSettingsFactory property rather than the field, so it works
            // whether or not this instance made the factory registration.
            var settings = AppSettingsFactory.CreateAppSettings();

            // This connects to Azure App Configuration with the connection string from settings
            // and turns on feature-flag loading. Build produces the configuration root that holds
            // those flags.
            var config = new ConfigurationBuilder()
                .AddAzureAppConfiguration(options =>
                {
                    options
                        .Connect(settings.LanriNoFeatureFlagsConnectionString)
                        .UseFeatureFlags();
                })
                .Build();
            // A private service collection exists only to obtain an IFeatureManager bound to that
            // configuration. The percentage and contextual-targeting filters are made available to
            // flags that name them.
            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(config)
                .AddFeatureManagement()
                .AddFeatureFilter<PercentageFilter>();
            services.AddSingleton<IConfiguration>(config)
                .AddFeatureManagement()
                .AddFeatureFilter<ContextualTargetingFilter>();
            
            // GetRequiredService throws when the type is missing; the AddFeatureManagement calls
            // above register IFeatureManager, so the lookup finds it.
            var featureManager =
                services.BuildServiceProvider().GetRequiredService<IFeatureManager>();
            

            // The returned service pairs the built configuration with the feature manager that
            // evaluates its flags, and also receives SettingsPlugin.Instance.
            return new AzureAppConfigService(config, featureManager, SettingsPlugin.Instance);
        }
    }
}
