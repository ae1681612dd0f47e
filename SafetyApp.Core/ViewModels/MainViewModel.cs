/*
 * Drives the main monitoring screen by mirroring shared Storage state (user status, user name,
 * next report interval) into bindable properties and running three timers: a countdown to the next
 * check-in, a short press-and-hold emergency countdown, and a periodic position update.
 * Storage.PropertyChanged acts as the hub: a change of NextReport starts or stops the check-in
 * countdown, the local notifications and the motion services, and updates the shown due time.
 * UpdateUserInfoAsync refreshes Storage.CurrentUserInfo from the worker and is called from
 * navigation, connectivity changes, messages and check-in countdown checkpoints. Emergency timer
 * handlers are attached in the constructor on UWP, and on Android and iOS in OnNavigatedTo, then
 * detached in OnNavigatedFrom. Check-in, end of monitoring and a finished emergency countdown each
 * store a report through the report service and then open the voice message page.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.MessagingCenterClasses;
using SafetyApp.Core.Models;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using SafetyApp.Library.Extensions;
using SafetyApp.Library.Helpers;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafetyApp.Core.ViewModels
{
    public class MainViewModel : ViewModelNavBase, IViewModel
    {
        private readonly IMotionDetectionService _motionDetectionService;
        private readonly ILocationService _gpsService;
        private readonly IReportService _reportService;
        private readonly IAppConfigService _azureAppConfigService;
        private readonly IPushNotificationsService _pushNotificationsService;
        /// <summary>
        /// Press-and-hold emergency countdown; its event handlers and start time are set in
        /// SubscribeTimers, not at construction.
        /// </summary>
        private readonly CountdownTimer _emergencyCountdownTimer;
        /// <summary>
        /// Counts down from Storage.NextReport and keeps running past zero until
        /// GRACE_PERIOD_SECONDS, so its time left can become negative once a check-in is overdue.
        /// </summary>
        private readonly CountdownTimer _nextCheckinCountdownTimer;
        private readonly ISubscribedFeaturesService _subscribedFeaturesService;
        private readonly IRestrictMobileAppFeature _restrictMobileAppFeature;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IConnectivityWrapperService _connectivityWrapperService;
        private Location _currentPosition;
        private int _emergencyCounter;
        private bool _mapOverlayVisible;
        private string _mapOverlayMessage;
        /// <summary>
        /// Created once by CreatePositionUpdateTimer; its callback runs on a thread-pool thread,
        /// not the UI thread.
        /// </summary>
        private Timer _positionUpdateTimer;
        private bool _buttonBlocked;
        private string _nextCheckinTimeLeft;
        private DateTime? _nextCheckinDateTime;
        private bool _emergencyLayoutVisible;
        private bool _buttonAvailability;
        private int _isAvailable;

        //Timer settings
        private readonly TimeSpan EMERGENCY_TIMER_SECONDS = TimeSpan.FromSeconds(5);
        private readonly TimeSpan POSITION_UPDATE_INITIAL_PERIOD_MILLISECONDS = TimeSpan.FromMilliseconds(5000);
        /// <summary>
        /// Period between position ticks; the first tick is due immediately, then one every 20
        /// seconds.
        /// </summary>
        private readonly TimeSpan POSITION_UPDATE_PERIOD_MILLISECONDS = TimeSpan.FromMilliseconds(20000);
        /// <summary>
        /// Negative stop time for the check-in countdown, 610 seconds past the due moment, which
        /// takes in both negative checkpoints below.
        /// </summary>
        private readonly TimeSpan GRACE_PERIOD_SECONDS = TimeSpan.FromSeconds(-610);
        /// <summary>
        /// Wait after a connectivity change before the network state is read again.
        /// </summary>
        private readonly TimeSpan CONNECTIVITY_DELAY_SECONDS = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Checkpoints compared with the whole-second time left: exactly due, 20 seconds overdue
        /// and 2 minutes overdue each trigger a fresh user info fetch.
        /// </summary>
        private readonly TimeSpan FIRST_TIME_TO_UPDATE_USERSTATUS = TimeSpan.FromSeconds(0);
        private readonly TimeSpan SECOND_TIME_TO_UPDATE_USERSTATUS = TimeSpan.FromSeconds(-20);
        private readonly TimeSpan THIRD_TIME_TO_UPDATE_USERSTATUS = TimeSpan.FromMinutes(-2);

        /// <summary>
        /// Re-announced from the Storage handler whenever UserStatus changes, since this property
        /// has no backing field of its own.
        /// </summary>
        public bool NextCheckinIsVisible => Storage.UserStatus == UserStatus.OK;
        public UserStatus UserStatus => Storage.UserStatus;
        public string UserName => Storage.Username;
        /// <summary>
        /// Written from the position timer's thread; the setter raises PropertyChanged even when
        /// the new value is null.
        /// </summary>
        public Location CurrentPosition
        {
            get => _currentPosition;

            set
            {
                _currentPosition = value;
                OnPropertyChanged(nameof(CurrentPosition));
            }
        }

        public int EmergencyCounter
        {
            get => _emergencyCounter;

            set
            {
                _emergencyCounter = value;
                OnPropertyChanged(nameof(EmergencyCounter));
            }
        }

        public bool MapOverlayVisible
        {
            get => _mapOverlayVisible;

            set
            {
                _mapOverlayVisible = value;
                OnPropertyChanged(nameof(MapOverlayVisible));
            }
        }

        public string MapOverlayMessage
        {
            get => _mapOverlayMessage;

            set
            {
                _mapOverlayMessage = value;
                OnPropertyChanged(nameof(MapOverlayMessage));
            }
        }
        public bool ButtonBlocked
        {
            get => _buttonBlocked;

            set
            {
                _buttonBlocked = value;
                OnPropertyChanged(nameof(ButtonBlocked));
            }
        }

        public string NextCheckinTimeLeft
        {
            get => _nextCheckinTimeLeft;

            set
            {
                _nextCheckinTimeLeft = value;
                OnPropertyChanged(nameof(NextCheckinTimeLeft));
            }
        }

        /// <summary>
        /// Null when the status is not OK, otherwise the wall-clock time the next check-in is due;
        /// set only by UpdateNextCheckinDateTime.
        /// </summary>
        public DateTime? NextCheckinDateTime
        {
            get => _nextCheckinDateTime;

            set => SetProperty(ref _nextCheckinDateTime, value, nameof(NextCheckinDateTime));
        }

        public bool EmergencyLayoutVisible
        {
            get => _emergencyLayoutVisible;

            set
            {
                _emergencyLayoutVisible = value;
                OnPropertyChanged(nameof(EmergencyLayoutVisible));
            }
        }

        public bool ButtonAvailability
        {
            get => _buttonAvailability;

            set
            {
                _buttonAvailability = value;
                OnPropertyChanged(nameof(ButtonAvailability));
            }
        }

        public int IsAvailable
        {
            get => _isAvailable;

            set
            {
                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        /// <summary>
        /// Check-in and end-report commands run async work without awaiting in the command; the
        /// emergency commands wrap the press and release handlers.
        /// </summary>
        public RelayCommand EndReportCommand { get; private set; }
        public RelayCommand CheckinCommand { get; private set; }
        public RelayCommand EmergencyPressedCommand { get; private set; }
        public RelayCommand EmergencyReleasedCommand { get; private set; }

        /// <summary>
        /// Raised only after a position tick retrieves a non-null location.
        /// </summary>
        public event EventHandler<EventArgs> CurrentPositionChangedEvent;

        protected virtual void OnCurrentPositionChangedEvent(EventArgs e)
        {
            CurrentPositionChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// The order matters: the emergency timer must exist before SubscribeTimers runs on UWP,
        /// and the check-in timer is wired before Storage events can start it.
        /// </summary>
        public MainViewModel(INavigationService navigationService, IMotionDetectionService  motionDetectionService,
             ILocationService gpsService, IReportService reportService, IAppConfigService azureAppConfigService,
             IPushNotificationsService   pushNotificationsService, ISubscribedFeaturesService subscribedFeaturesService,
             IRestrictMobileAppFeature restrictMobileAppFeature, ILocalNotificationService localNotificationService,
             IConnectivityWrapperService connectivityWrapperService) : base (navigationService)
        {
            _navigationService = navigationService;
            _motionDetectionService = motionDetectionService;
            _reportService = reportService;
            _gpsService = gpsService;
            _subscribedFeaturesService = subscribedFeaturesService;
            _restrictMobileAppFeature = restrictMobileAppFeature;
            _azureAppConfigService = azureAppConfigService;
            _pushNotificationsService = pushNotificationsService;
            _connectivityWrapperService = connectivityWrapperService;

            //Sets Info on Map overlay
            MapOverlayMessage = AppResources.MapOverlayLocation;

            //Always remove Emergency overlay when ViewModel is created
            EmergencyLayoutVisible = false;
            _emergencyCountdownTimer = new CountdownTimer();

            // UWP hooks the emergency handlers once here, because OnNavigatedTo only hooks them on
            // Android and iOS.
            if (Device.RuntimePlatform.Equals(Device.UWP))
            {
                SubscribeTimers();
            }

            _nextCheckinCountdownTimer = new CountdownTimer { StopTime = GRACE_PERIOD_SECONDS };
            _nextCheckinCountdownTimer.TimeLeftChangedEvent += NextCheckinCountdownTimer_TimeLeftChangedEventAsync;
            _nextCheckinCountdownTimer.TimerFinishedEvent += NextCheckinCountdownTimer_TimerFinishedEventAsync;

            EndReportCommand = new RelayCommand(async () => await EndMonitoringAsync());
            CheckinCommand = new RelayCommand(async () => await CheckinAsync());
            EmergencyPressedCommand = new RelayCommand(() => EmergencyPressed());
            EmergencyReleasedCommand = new RelayCommand(() => EmergencyReleased());

            InitConnectivityChangedEvent();
            MessagingCenter.Send(AppConstants.MAP_LOCATION_PERMISSION_OBJECT, AppConstants.MAP_LOCATION_PERMISSION_MESSAGE);
            // An UpdateInfoMessage refreshes user info first so HandleMotionDetection sees the new
            // status.
            MessagingCenter.Subscribe<UpdateInfoMessage>(this, AppConstants.UPDATE_INFO_MESSAGE, async sender =>
            {
                await UpdateUserInfoAsync();
                HandleMotionDetection();
            });
            Storage.PropertyChanged += Storage_PropertyChangedAsync;

            _localNotificationService = localNotificationService;
        }

        /// <summary>
        /// Fires when the countdown reaches its stop time, 610 seconds overdue, and refreshes user
        /// info one more time.
        /// </summary>
        private async void NextCheckinCountdownTimer_TimerFinishedEventAsync(object sender, EventArgs e)
        {
            await UpdateUserInfoAsync();
        }

        /// <summary>
        /// Milliseconds are stripped so the exact comparisons in TimeLeftToUpdateStatus can match
        /// on whole-second ticks. Before the due time the label shows the remaining time; at a
        /// checkpoint the countdown is reset and user info fetched; otherwise, while overdue, the
        /// label reads ReportDue. For example, time left of -00:00:20 matches a checkpoint, while
        /// -00:00:19 shows ReportDue.
        /// </summary>
        private async void NextCheckinCountdownTimer_TimeLeftChangedEventAsync(object sender, EventArgs e)
        {
            var timeLeft = _nextCheckinCountdownTimer.TimeLeft.StripMilliseconds();
            if (!CheckInDue(timeLeft))
            {
                NextCheckinTimeLeft = FormatNextCheckinTimeLeft(_nextCheckinCountdownTimer.TimeLeft);
            }
            else if (TimeLeftToUpdateStatus(timeLeft))
            {
                _nextCheckinCountdownTimer.Reset();
                await UpdateUserInfoAsync();
            }
            else
            {
                NextCheckinTimeLeft = AppResources.ReportDue;
            }
        }

        /// <summary>
        /// Zero itself counts as due, so the first checkpoint at 0 is handled in the due branch.
        /// </summary>
        private bool CheckInDue(TimeSpan timeLeft)
        {
            return timeLeft <= TimeSpan.Zero;
        }

        /// <summary>
        /// Exact equality: a checkpoint only fires if a tick lands on that whole second.
        /// </summary>
        private bool TimeLeftToUpdateStatus(TimeSpan timeLeft)
        {
            return timeLeft == FIRST_TIME_TO_UPDATE_USERSTATUS || timeLeft == SECOND_TIME_TO_UPDATE_USERSTATUS ||
                   timeLeft == THIRD_TIME_TO_UPDATE_USERSTATUS;
        }

        /// <summary>
        /// Runs when the 5 second emergency countdown completes: the worker call returns the new
        /// user info, then the location is sent and an Emergency report stored. Any failure is
        /// logged and skips the remaining steps. UI changes are posted to the main thread, and the
        /// voice message page opens only if its command can execute.
        /// </summary>
        private async void EmergencyCountdownTimer_TimerFinishedEventAsync(object sender, EventArgs e)
        {
            try
            {
                Storage.CurrentUserInfo = await Storage.Worker.Emergency();
                await _gpsService.SendGeoLocationAsync();
                _reportService.StoreReport(new Emergency(UserStatus.PANIC_EMERGENCY));
                Device.BeginInvokeOnMainThread(() =>
                {
                    EmergencyLayoutVisible = false;
                    if (ViewVoiceMessagePage.CanExecute(null))
                    {
                        ViewVoiceMessagePage.Execute(null);
                    }
                });
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        private void EmergencyCountdownTimer_TimeLeftChangedEvent(object sender, EventArgs e)
        {
            // The cast truncates, so 3.7 seconds left shows as 3.
            EmergencyCounter = (int) _emergencyCountdownTimer.TimeLeft.TotalSeconds;
        }

        /// <summary>
        /// Handles properties by name. A NextReport change passes through both NextReport branches.
        /// For example, with status OK, NextReport of 30 minutes and a clock of 10:00, the
        /// countdown starts at 30 minutes and NextCheckinDateTime becomes 10:30.
        /// </summary>
        private async void Storage_PropertyChangedAsync(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only an OK status starts the countdown and schedules reminders; any
            // other status stops the countdown, the motion services and the pending notifications.
            if (e.PropertyName.Equals(nameof(Storage.NextReport)))
            {
                if (Storage.UserStatus == UserStatus.OK)
                {
                    _nextCheckinCountdownTimer.StartTime = Storage.NextReport;
                    _nextCheckinCountdownTimer.Start();
                    await _localNotificationService.ScheduleLocalNotificationsAsync();
                }
                else
                {
                    _nextCheckinCountdownTimer.Reset();
                    _motionDetectionService.StopAllServices();
                    _localNotificationService.RemoveLocalNotifications();
                }
            }

            if (e.PropertyName.Equals(nameof(Storage.UserStatus)))
            {
                OnPropertyChanged(nameof(UserStatus));
                OnPropertyChanged(nameof(NextCheckinIsVisible));
            }

            if (e.PropertyName.Equals(nameof(Storage.Username)))
            {
                OnPropertyChanged(nameof(UserName));
            }

            if (e.PropertyName.Equals(nameof(Storage.NextReport)))
            {
                UpdateNextCheckinDateTime(DateTime.Now);
            }
        }

        /// <summary>
        /// Each tick records breadcrumbs, re-sends the map permission message and retrieves a
        /// position. A null position is still stored in CurrentPosition, but the change event is
        /// skipped.
        /// </summary>
        private async void PositionUpdateTimerTickAsync(object state)
        {
            await _gpsService.HandleGPSBreadcrumbsAsync();
            MessagingCenter.Send(AppConstants.MAP_LOCATION_PERMISSION_OBJECT, AppConstants.MAP_LOCATION_PERMISSION_MESSAGE);
            try
            {
                CurrentPosition = await _gpsService.RetrieveGeolocationAsync();
                if (CurrentPosition == null) return;
                OnCurrentPositionChangedEvent(new EventArgs());
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Setup runs in this order: restriction check, mobile timer hooks, push notification
        /// state, user info refresh, button state, credential check, position timer, then the
        /// location permission request. An exception is logged and stops the steps after it.
        /// </summary>
        public async Task OnNavigatedTo()
        {
            try
            {
                AnalyticsHelper.LogEvent("main_on_navigated_to");

                // A restricted device is sent to login, and none of the setup below runs.
                if (await IsCurrentDeviceRestrictedAsync())
                {
                    await ViewLoginAsync();
                    return;
                }

                if (Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
                {
                    SubscribeTimers();
                }

                await _pushNotificationsService.EnableOrDisablePushNotificationsAsync();
                await UpdateUserInfoAsync();
                HandleButtonAvailability();
                await CheckValidCredentials(Storage.UserStatus);
                CreatePositionUpdateTimer();
                await PermissionsHelper.CheckAndRequestPermissionAsync(new Permissions.LocationAlways());
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        private async Task<bool> IsCurrentDeviceRestrictedAsync()
        {
            // Features are fetched before the restriction check so the check sees the current
            // subscription.
            await _subscribedFeaturesService.GetFeaturesAsync(true);
            var userDeviceType = new UserDevice(DeviceInfo.Idiom);
            var isCurrentDeviceRestricted = await _restrictMobileAppFeature.RestrictMobileAppFeatureAsync(userDeviceType);
            return isCurrentDeviceRestricted;
        }

        /// <summary>
        /// On Android and iOS, leaving the page cancels any running emergency countdown and
        /// detaches its handlers.
        /// </summary>
        public void OnNavigatedFrom()
        {
            AnalyticsHelper.LogEvent("main_on_navigated_from");

            //Some servoces aren't running in the background so we need to unsubscribe events
            if (Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
            {
                UnsubscribeTimers();
            }
        }

        /// <summary>
        /// Pressing starts the 5 second countdown and shows the overlay. Releasing before it
        /// finishes cancels it; letting it run out sends the emergency.
        /// </summary>
        public void EmergencyPressed()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The full count shows until the timer's first tick, a second on.
                    EmergencyCounter = (int)EMERGENCY_TIMER_SECONDS.TotalSeconds;
                    EmergencyLayoutVisible = true;
                    _emergencyCountdownTimer.Start();
                });
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        public void EmergencyReleased()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reset then Pause leaves the countdown stopped at its start time, ready for
                    // the next press.
                    _emergencyCountdownTimer.Reset();
                    _emergencyCountdownTimer.Pause();
                    EmergencyLayoutVisible = false;
                });
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Cancels any emergency countdown in progress before storing a NOT_MONITORED report and
        /// opening the voice message page. A failure shows a connection error alert.
        /// </summary>
        public async Task EndMonitoringAsync()
        {
            try
            {
                EmergencyReleased();
                AnalyticsHelper.LogEvent("main_end_report");
                _reportService.StoreReport(new EndMonitoring(UserStatus.NOT_MONITORED));
                ViewVoiceMessagePage.Execute(null);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
                await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK);
            }
        }

        /// <summary>
        /// Same flow as EndMonitoringAsync, but stores a Checkin report with status OK.
        /// </summary>
        public async Task CheckinAsync()
        {
            try
            {
                EmergencyReleased();
                AnalyticsHelper.LogEvent("main_checkin");
                _reportService.StoreReport(new Checkin(UserStatus.OK));
                ViewVoiceMessagePage.Execute(null);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
                await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK);
            }
        }

        /// <summary>
        /// The null check makes repeated navigations reuse the first timer. A due time of 0 fires
        /// the first tick at once.
        /// </summary>
        private void CreatePositionUpdateTimer()
        {
            if (_positionUpdateTimer == null)
            {
                _positionUpdateTimer = new Timer(PositionUpdateTimerTickAsync, null, 0,
                    (int) POSITION_UPDATE_PERIOD_MILLISECONDS.TotalMilliseconds);
            }
        }

        /// <summary>
        /// After each connectivity change is handled, the base commands re-evaluate whether they
        /// can execute.
        /// </summary>
        private void InitConnectivityChangedEvent()
        {
            _connectivityWrapperService.AddConnectivityChangedHandler(async (sender, e) =>
            {
                await HandleConnectivityAsync();
                ViewCustomCheckinCommand.RaiseCanExecuteChanged();
                ViewVoiceMessagePage.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// After the delay, going offline while the app is open shows the dialog and disables the
        /// buttons. Every other case, including offline with the app not open, enables the buttons
        /// and refreshes user info; offline, that refresh sets the status to Default.
        /// </summary>
        public async Task HandleConnectivityAsync()
        {
            try
            {
                await Task.Delay(CONNECTIVITY_DELAY_SECONDS);
                //Shows the popup when there is no internet connection
                if (_connectivityWrapperService.GetCurrentNetworkAccess() != NetworkAccess.Internet &&
                    Storage.AppOpened)
                {
                    DisplayConnectivityDialog();
                    Device.BeginInvokeOnMainThread(() => { ButtonAvailability = false; });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { ButtonAvailability = true; });
                    await UpdateUserInfoAsync();
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Logged out disables the buttons and logged in with internet enables them; logged in
        /// without internet leaves the current value unchanged.
        /// </summary>
        private void HandleButtonAvailability()
        {
            try
            {
                if (Storage.UserLoggedIn == false)
                {
                    ButtonAvailability = false;
                }
                else if (Storage.UserLoggedIn && Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    ButtonAvailability = true;
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Online, the fetch and breadcrumb upload run on the main thread while IsBusy is true.
        /// IsBusy is cleared in finally whether the fetch succeeds, fails or is skipped offline.
        /// </summary>
        public async Task UpdateUserInfoAsync()
        {
            try
            {
                AnalyticsHelper.LogEvent("main_update_user_info");
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    IsBusy = true;
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        Storage.CurrentUserInfo = await Storage.Worker.GetUserInfo();
                        await _gpsService.HandleGPSBreadcrumbsAsync();
                    });
                }

                else
                {
                    // Offline the status falls back to Default, which by the NextReport handler
                    // does not count as OK.
                    Storage.UserStatus = UserStatus.Default;
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        // Ensure Background services are only started when they need to be started
        private void HandleMotionDetection()
        {
            try
            {
                // Only these two statuses stop the services; every other status leaves them as
                // they are.
                if (Storage.UserStatus == UserStatus.NOT_MONITORED ||
                    Storage.UserStatus == UserStatus.Connected)
                {
                    _motionDetectionService.StopAllServices();
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Adds the NextReport interval to the given base time, for example 14:00 plus 00:45 gives
        /// 14:45; any status other than OK clears it.
        /// </summary>
        private void UpdateNextCheckinDateTime(DateTime baseDateTime)
        {
            NextCheckinDateTime = Storage.UserStatus == UserStatus.OK
                ? baseDateTime.Add(Storage.NextReport)
                : (DateTime?)null;
        }

        /// <summary>
        /// Zero day, hour and minute parts are removed. For example, 5 seconds formats as 0d 0h 00m
        /// 05s and becomes 05s, and 1h 5m 3s becomes 1h 05m 03s.
        /// </summary>
        private string FormatNextCheckinTimeLeft(TimeSpan timeSpan)
        {
            return timeSpan
                .ToString(@"d\d\ h\h\ mm\m\ ss\s")
                .Replace("0d", "")
                .Replace(" 0h", "")
                .Replace(" 00m", "")
                .Trim();
        }

        /// <summary>
        /// Handlers are added with +=, so each call needs one matching UnsubscribeTimers to keep a
        /// single subscription. The countdown length is set here, not in the constructor.
        /// </summary>
        private void SubscribeTimers()
        {
            try
            {
                _emergencyCountdownTimer.TimeLeftChangedEvent +=
                    EmergencyCountdownTimer_TimeLeftChangedEvent;
                _emergencyCountdownTimer.TimerFinishedEvent +=
                    EmergencyCountdownTimer_TimerFinishedEventAsync;
                _emergencyCountdownTimer.StartTime = EMERGENCY_TIMER_SECONDS;
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Releasing first stops the countdown and hides the overlay before the handlers are
        /// detached, so a countdown already running cannot finish unseen.
        /// </summary>
        private void UnsubscribeTimers()
        {
            try
            {
                EmergencyReleased();
                _emergencyCountdownTimer.TimeLeftChangedEvent -= EmergencyCountdownTimer_TimeLeftChangedEvent;
                _emergencyCountdownTimer.TimerFinishedEvent -= EmergencyCountdownTimer_TimerFinishedEventAsync;
                _emergencyCountdownTimer.Reset();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }
    }
}
