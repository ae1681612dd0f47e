/*
 * Main screen that shows an optional location map, a status overlay from the shared main view
 * model, and a secondary toolbar menu. The constructor wires everything up: a position-change
 * handler, a subscription that builds or removes the map, and a menu-rebuild subscription. Each
 * time the page appears it sends the location-permission message, which drives SetupMapAsync to
 * check GPS permission and location state, then call AddMap or RemoveMap. The _map field is the
 * shared state: when it is null, no map exists, and position updates show the provider overlay
 * instead of recentering. All map and overlay changes are queued onto the main thread.
 */
using System;
using System.Threading.Tasks;
using SafetyApp.Core;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using SafetyApp.Core.MessagingCenterClasses;
using SafetyApp.Core.Resources;
using SafetyApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Map = Xamarin.Forms.Maps.Map;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        // 5.0 is the minimum recommended android version for the maps
        private const int MINIMUM_ANDROID_VERSION_FOR_MAP = 5;
        /// <summary>
        /// The 1-mile radius frames a known position, and the 0.3-mile radius is only the initial
        /// frame of a newly built map; the int is widened to double by Distance.FromMiles.
        /// </summary>
        private const int LARGE_MAP_RADIUS = 1;
        private const double SMALL_MAP_RADIUS = 0.3;

        private readonly MainViewModel _viewModel;

        private readonly Storage _storage = Storage.Instance;

        /// <summary>
        /// Null whenever no map is in mapGrid; only AddMap sets it and only RemoveMap clears it,
        /// both on the main thread.
        /// </summary>
        private Map _map;

        public MainPage()
        {
            InitializeComponent();

            // Listen for updates to current position
            App.Locator.Main.CurrentPositionChangedEvent += Main_CurrentPositionChangedEvent;

            NavigationPage.SetBackButtonTitle(this, AppResources.Back);

            _viewModel = App.Locator.Main;
            BindingContext = _viewModel;

            // Must follow InitializeComponent because it reads mapGrid and ToolbarItems.
            SetupPlatformTweaks();
            // Only subscribes here; the map is built later, when OnAppearing sends the permission
            // message.
            HandleMap();

            MessagingCenter.Subscribe<UpdateMenuMessage>(this, AppConstants.UPDATE_MENU_MESSAGE, sender =>
            {
                UpdateMenu();
            });
        }

        /// <summary>
        /// Raised by the view model on position changes; the UI work is posted to the main thread
        /// because map and bound properties are touched.
        /// </summary>
        private void Main_CurrentPositionChangedEvent(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // if the map is NOT displayed, show the additional overlay message:
                    if (_map == null)
                    {
                        // Without a map, the same provider overlay as RemoveMap is shown.
                        _viewModel.MapOverlayVisible = true;
                        _viewModel.MapOverlayMessage = AppResources.MapOverlayProvider;
                    }
                    else
                    {
                        // hide the message, so the map is shown instead
                        _viewModel.MapOverlayVisible = false;

                        // Recenters on the view model's live position, whereas AddMap uses the
                        // cached position in storage.
                        var center = new Position(_viewModel.CurrentPosition.Latitude, _viewModel.CurrentPosition.Longitude);

                        _map.MoveToRegion(
                            MapSpan.FromCenterAndRadius(center, Distance.FromMiles(LARGE_MAP_RADIUS)));
                    }
                });
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(Main_CurrentPositionChangedEvent));
            }
        }

        private void HandleMap()
        {
            // handle map when Location Permission Message is received
            MessagingCenter.Subscribe<MapLocationPermissionMessage>(this, AppConstants.MAP_LOCATION_PERMISSION_MESSAGE,
                async sender => { await SetupMapAsync(); });
        }

        /// <summary>
        /// Both checks must pass; for example, permission granted but location disabled leads to
        /// RemoveMap. Exceptions from either GPS call are logged, and the map is left as it was.
        /// </summary>
        private async Task SetupMapAsync()
        {
            try
            {
                var locationPermissionIsGranted = await App.Locator.GPSService.GetLocationPermissionIsGrantedAsync();
                var locationIsEnabled = await App.Locator.GPSService.GetLocationIsEnabledAsync();

                if (locationPermissionIsGranted && locationIsEnabled)
                {
                    AddMap();
                }
                else
                {
                    RemoveMap();
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(SetupMapAsync));
            }
        }

        /// <summary>
        /// Repeated calls do nothing while a map already exists, so each appearance of the page
        /// does not stack maps.
        /// </summary>
        private void AddMap()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // add map if not already done:
                if (_map == null)
                {
                    var zoomFrame = MapSpan.FromCenterAndRadius(
                        new Position(_storage.Latitude, _storage.Longitude),
                        Distance.FromMiles(SMALL_MAP_RADIUS));

                    _map = new Map(zoomFrame)
                    {
                        IsShowingUser = true,
                        HasZoomEnabled = false
                    };

                    // Index 0 places the map first in mapGrid, so later children such as the
                    // overlay are drawn above it.
                    mapGrid.Children.Insert(0, _map);

                    // if there is no cached position, show the additional overlay message:
                    if (_storage.LocationTimestamp == 0)
                    {
                        // A zero timestamp means no position was ever cached, so the map would
                        // center on the default stored coordinates; the overlay covers that.
                        _viewModel.MapOverlayVisible = true;
                        _viewModel.MapOverlayMessage = AppResources.MapOverlayLocation;
                    }
                    else
                    {
                        // hide the message, so the map is shown instead
                        _viewModel.MapOverlayVisible = false;

                        // Zooms out from the 0.3-mile initial frame to the 1-mile frame around the
                        // cached position.
                        var center = new Position(_storage.Latitude, _storage.Longitude);

                        _map.MoveToRegion(
                            MapSpan.FromCenterAndRadius(center, Distance.FromMiles(LARGE_MAP_RADIUS)));
                    }
                }
            });
        }

        private void RemoveMap()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // show the additional overlay message as location is not enabled / gps permission not granted:
                _viewModel.MapOverlayVisible = true;
                _viewModel.MapOverlayMessage = AppResources.MapOverlayProvider;

                // remove map if present
                if (_map != null && mapGrid.Children.Contains(_map))
                {
                    mapGrid.Children.Remove(_map);
                    // Clearing the field lets a later AddMap build a fresh map once permission and
                    // location become available again.
                    _map = null;
                }
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // fire location serive related checks:
            MessagingCenter.Send(AppConstants.MAP_LOCATION_PERMISSION_OBJECT, AppConstants.MAP_LOCATION_PERMISSION_MESSAGE);

            // Runs after the permission message has been sent, so map setup starts before the view
            // model's own navigation work completes.
            await _viewModel.OnNavigatedTo();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _viewModel.OnNavigatedFrom();
        }

        void SetupPlatformTweaks()
        {
            // Update the Menu
            UpdateMenu();

            // disable the map on android without google services or on older android versions
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                // For example, Android 4.4 has Major 4, which is below 5, so the grid is hidden; a
                // map may still be created inside the hidden grid.
                if (!_storage.GoogleServicesInstalled || DeviceInfo.Version.Major < MINIMUM_ANDROID_VERSION_FOR_MAP)
                {
                    mapGrid.IsVisible = false;
                }
            }
        }

        // Update the Menu
        void UpdateMenu()
        {
            // Don't build the Context Menu on iOS.
            var isIOS = Device.RuntimePlatform.Equals(Device.iOS);
            // On iOS the toolbar is left untouched, so UpdateMenuMessage has no effect there.
            if (isIOS)
                return;

            // Clearing first means repeated calls from UpdateMenuMessage replace the items instead
            // of duplicating them.
            ToolbarItems.Clear();


            var customCheckin = new ToolbarItem
            {
                Text = AppResources.CustomCheckin,
                Command = App.Locator.Main.ViewCustomCheckinCommand,
                Order = ToolbarItemOrder.Secondary
            };

            var settings = new ToolbarItem
            {
                Text = AppResources.Settings,
                Command = App.Locator.Main.ViewSettingsCommand,
                Order = ToolbarItemOrder.Secondary
            };

            var bledevice = new ToolbarItem
            {
                Text = AppResources.BluetoothDevices,
                Command = App.Locator.Main.ViewBLDevicesCommand,
                Order = ToolbarItemOrder.Secondary
            };

            var about = new ToolbarItem
            {
                Text = AppResources.About,
                Command = App.Locator.Main.ViewAboutCommand,
                Order = ToolbarItemOrder.Secondary
            };

            var logout = new ToolbarItem
            {
                Text = AppResources.Logout,
                Command = App.Locator.Main.ViewLoginCommand,
                Order = ToolbarItemOrder.Secondary
            };

            ToolbarItems.Add(customCheckin);
            ToolbarItems.Add(settings);

            // The Bluetooth devices entry appears only with panic-button access, giving the order
            // custom check-in, settings, optional Bluetooth, about, logout.
            if (_storage.PanicButtonAccess)
            {
                ToolbarItems.Add(bledevice);
            }

            ToolbarItems.Add(about);
            ToolbarItems.Add(logout);
        }

        /// <summary>
        /// Returning true marks the press as handled, so the hardware back button never pops this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Disable Back Button
            return true;
        }
    }
}
