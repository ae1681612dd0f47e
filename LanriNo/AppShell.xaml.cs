/*
 * Gives the app's Shell its page routes and the flyout commands that move between those pages. The
 * constructor loads the XAML, makes the shell its own binding source and registers the routes.
 * Each command property then navigates to one of the registered routes and closes the flyout menu.
 */
using System;
using System.Windows.Input;
using LanriNo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            // The shell is its own binding source, so bindings in its XAML resolve to the Navigate
            // and Logout command properties below.
            BindingContext = this;
            // Routes are registered at construction, so the paths used by GoToAsync in the
            // commands can be resolved.
            RegisterRoutes();
        }

        /// <summary>
        /// Registers the navigation routes used by the Shell NavigationService
        /// </summary>
        private void RegisterRoutes()
        {
            // Each path maps a route string to a page type, and the strings passed to GoToAsync
            // must match one of them exactly. VoiceMessagePage is registered under two different
            // paths, so it can be reached from either.
            Routing.RegisterRoute("Main/CustomCheckin", typeof(CustomCheckinPage));
            Routing.RegisterRoute("Main/CustomCheckin/VoiceMessage", typeof(VoiceMessagePage));
            Routing.RegisterRoute("Main/Settings", typeof(SettingsPage));
            Routing.RegisterRoute("Main/About", typeof(AboutPage));
            Routing.RegisterRoute("Main/Login", typeof(LoginPage));
            Routing.RegisterRoute("Main/BLDevicePage/BLDevicesConnectPage", typeof(BLDevicesConnectPage));
            Routing.RegisterRoute("Main/BLDevicePage", typeof(BLDevicesPage));
            Routing.RegisterRoute("VoiceMessage/TextMessage", typeof(TextMessagePage));
            Routing.RegisterRoute("Main/VoiceMessage", typeof(VoiceMessagePage));
            Routing.RegisterRoute("Main/Login/Welcome", typeof(WelcomePage));
            Routing.RegisterRoute("Main/MotionDetection", typeof(MotionDetectionPage));
        }

        public ICommand NavigateCustomCheckinCommand
        {
            get
            {
                // Every read of this getter builds a new Command. The flyout is closed only after
                // the awaited navigation has finished.
                return new Command(async () =>
                {
                    // go to the page
                    await GoToAsync("Main/CustomCheckin");

                    // hide the menu
                    Shell.Current.FlyoutIsPresented = false;
                });
            }
        }
        public ICommand NavigateSettingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // go to the page
                    await GoToAsync("Main/Settings");

                    // hide the menu
                    Shell.Current.FlyoutIsPresented = false;
                });
            }
        }
        public ICommand NavigateAboutCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // go to the page
                    await GoToAsync("Main/About");

                    // hide the menu
                    Shell.Current.FlyoutIsPresented = false;
                });
            }
        }

        public ICommand NavigateBluetoothCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // go to the page
                    await GoToAsync("Main/BLDevicePage");

                    // hide the menu
                    Shell.Current.FlyoutIsPresented = false;
                });
            }
        }

        public ICommand ExecuteLogoutCommand
        {
            get
            {
                // Logout only navigates to the Login route and closes the flyout; this lambda
                // clears no other state.
                return new Command(async () =>
                {
                    // go to the page
                    await GoToAsync("Main/Login");

                    // hide the menu
                    Shell.Current.FlyoutIsPresented = false;
                });
            }
        }
    }
}
