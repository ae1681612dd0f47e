/*
 * Runs the emergency countdown screen shown after a motion event: a 20-second CountdownTimer
 * starts when the page appears with internet access, and each tick copies the seconds left into
 * Countdown for the view. If the user presses OK or Cancel first, SetRootMain clears
 * Storage.MotionEventTimestamp and resets the timer, so a later expiry sends no emergency. On
 * expiry the handler opens the voice message page, stores a panic report and, if the motion event
 * is still active, sends the emergency and location off the UI thread.
 * Storage.MotionEventTimestamp is the shared state that decides whether an emergency is still due.
 */
using GalaSoft.MvvmLight.Command;
using Plugin.BLE.Abstractions;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Services;
using System;
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafetyApp.Core.ViewModels
{
    public class MotionDetectionViewModel : ViewModelNavBase
    {
        #region Service Definitions

        private readonly IMotionDetectionService _motionDetectionService;
        private readonly ILocationService _gpsService;
        private readonly IReportService _reportService;

        #endregion

        #region Private Definitions

        /// <summary>
        /// Raises TimeLeftChangedEvent while counting down and TimerFinishedEvent at zero; both
        /// handlers are wired in the constructor.
        /// </summary>
        private readonly SafetyApp.Library.Helpers.CountdownTimer _emergencyCountdownTimer;

        private int _countdown;
        
        private bool _isConnected;

        #endregion

        #region Public Definitions

        public int Countdown
        {
            get => _countdown;
            set
            {
                _countdown = value;
                OnPropertyChanged(nameof(Countdown));
            }
        }

		public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public RelayCommand OKCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand CallLanriNoCommand { get; private set; }

        #endregion

        public MotionDetectionViewModel(INavigationService navigationService, IMotionDetectionService motionDetectionService, ILocationService gpsService, IReportService reportService) : base(navigationService)
        {
            _navigationService = navigationService;
            _motionDetectionService = motionDetectionService;
            _gpsService = gpsService;
            _reportService = reportService;

            _emergencyCountdownTimer = new SafetyApp.Library.Helpers.CountdownTimer();
            _emergencyCountdownTimer.TimeLeftChangedEvent += _emergencyCountdownTimer_TimeLeftChangedEvent;
            _emergencyCountdownTimer.TimerFinishedEvent += _emergencyCountdownTimer_TimerFinishedEvent;

            OKCommand = new RelayCommand(() => OK());
            CancelCommand = new RelayCommand(() => Cancel());
            CallLanriNoCommand = new RelayCommand(() => CallLanriNo());

            // Starts as true so the view does not show the offline state before OnNavigatedTo
            // checks the real network access.
            IsConnected = true;

            Countdown = 20;
        }

        public void OnNavigatedTo()
        {
            try
            {
                // Without internet the timer is not started, so no countdown runs and this page
                // sends no automatic emergency.
                IsConnected = Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;

                if (IsConnected)
                {
                    // Countdown and StartTime are both set to 20 so the first value shown matches
                    // the timer's starting point.
                    Countdown = 20;
                    _emergencyCountdownTimer.StartTime = new TimeSpan(0, 0, 0, 20);
                    _emergencyCountdownTimer.Start();
                }
            }
            catch(Exception ex)
            {
                ex.LogException();
            }
        }

        public void OnNavigatedFrom()
        {
            try
            {
                // Only restores the displayed value for the next visit; the timer itself is not
                // touched here.
                Countdown = 20;
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }

		#region Timer
        /// <summary>
        /// This is an async void event handler and nothing awaits it, so every failure has to be
        /// caught inside it.
        /// </summary>
        private async void _emergencyCountdownTimer_TimerFinishedEvent(object sender, EventArgs e)
        {
            try
            {
                AnalyticsHelper.LogEvent("motion_detection_emergency_timer_expired");
                // Navigation is marshalled to the main thread because the timer event can arrive
                // on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _navigationService.SetRootPage(PageLocator.MainPage);
                    _navigationService.PushAsync(PageLocator.VoiceMessagePage);
                });
                
                // The panic report is stored before the network step, so it is kept even when
                // sending the emergency fails.
                _reportService.StoreReport(new Emergency(UserStatus.PANIC_EMERGENCY));

                // Only emergency when motion detection event is still active.
                if (Storage.MotionEventTimestamp != 0)
                {
                    // Runs the network calls off the UI thread; awaiting the task still lets their
                    // exceptions reach the catch below with the timestamp left set.
                    await Task.Run(async () =>
                    {
                        Storage.CurrentUserInfo = await Storage.Worker.Emergency();

                        await _gpsService.SendGeoLocationAsync();

                        _motionDetectionService.StopAllServices();
                    });
                }

                // Cleared after the emergency so a later timer expiry does not send a second one
                // for the same event; a failed emergency leaves it set.
                Storage.MotionEventTimestamp = 0;
            }
            catch(Exception ex)
            {
                ex.LogException();
                // A timestamp still set means the emergency did not get through: the user is told,
                // and MotionDetectionService sends it when the connection comes back.
                if (Storage.MotionEventTimestamp != 0)
                {
                    Storage.MotionEventCached = true;
                    DisplayConnectivityDialog();
                }
            }
        }

        private void _emergencyCountdownTimer_TimeLeftChangedEvent(object sender, EventArgs e)
        {
            // The cast truncates toward zero, so 19.7 seconds left shows as 19.
            Countdown = (int)_emergencyCountdownTimer.TimeLeft.TotalSeconds;
        }
        #endregion

        private void OK()
        {
            AnalyticsHelper.LogEvent("motion_detection_ok");
            // OK and Cancel differ only in the analytics event they log before the same reset.
            SetRootMain();
        }

        private void Cancel()
        {
			AnalyticsHelper.LogEvent("motion_detection_cancel");
            SetRootMain();
        }

        private void SetRootMain()
        {
            try
            {
                // Clearing the timestamp here means an expiry handler that runs later sees no
                // active motion event and skips sending the emergency.
                _motionDetectionService.StopCountDown();

                Storage.MotionEventTimestamp = 0;

                _emergencyCountdownTimer.Reset();

				Device.BeginInvokeOnMainThread(() =>
				{
                    _navigationService.SetRootPage(PageLocator.MainPage);
				});
            }
            catch(Exception ex)
            {
                ex.LogException();
            }
        }

		private void CallLanriNo()
		{
			PhoneDialerHelper.PlacePhoneCall("+1-555-010-0100");
		}
	}

}
