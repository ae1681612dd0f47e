/*
 * Drives a one-minute voice message screen. Recording starts on arrival, a one-second timer counts
 * down and fills a progress value, and the user either sends the recording, confirms there is no
 * message, or switches to text. Each sending path stops the recorder first so the captured audio
 * lands in _audio, then sends a report through Report, opens the main page and sends the location.
 * The timer callback and the commands share _streamOpen and _voiceExecuted to decide when a stop
 * is due and to keep one recording from being sent twice. While the screen is shown, an incoming
 * call message sends the user back to the main page.
 */
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Enumerations;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.MessagingCenterClasses;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafetyApp.Core.ViewModels
{
    public class VoiceMessageViewModel : ViewModelNavBase
    {
        /// <summary>
        /// Length of the countdown in seconds, and the start value of Time and TimeLeft whenever
        /// recording starts again.
        /// </summary>
        private const int RECORDING_LIMIT_SECONDS = 60;

        private readonly ILocationService _gpsService;

        private string _audio;
        /// <summary>
        /// Set after each start attempt, whether or not the recorder opened, and cleared after a
        /// stop; the timer only triggers the voice report while it is set.
        /// </summary>
        private bool _streamOpen;
        /// <summary>
        /// Keeps the timer trigger and a tap from both sending the same recording;
        /// StartRecordingAsync clears it for the next recording.
        /// </summary>
        private bool _voiceExecuted;
        private PermissionStatus _microphonePermissionStatus;
        private bool _microphoneAvailable;
        private bool _progressBarVisibility;
        private string _time;
        private double _progressIndicator;
        private bool _buttonBlocked;
        private int _isAvailable;
        private TimeSpan _timeLeft;
        /// <summary>
        /// Must be assigned before a report is sent; a null value throws inside the report helpers,
        /// which log the error and show the connectivity dialog.
        /// </summary>
        public IReport Report { private get; set; }
        /// <summary>
        /// True only when the recorder actually opened; it is also the can-execute condition of
        /// ReportVoiceCommand.
        /// </summary>
        public bool MicrophoneAvailable
        {
            get => _microphoneAvailable;
            private set
            {
                _microphoneAvailable = value;
                OnPropertyChanged(nameof(MicrophoneAvailable));
            }
        }
        public bool ProgressBarVisibility
        {
            get => _progressBarVisibility;
            private set
            {
                _progressBarVisibility = value;
                OnPropertyChanged(nameof(ProgressBarVisibility));
            }
        }
        public string Time
        {
            get => _time;
            private set
            {
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }
        public double ProgressIndicator
        {
            get => _progressIndicator;
            private set
            {
                _progressIndicator = value;
                OnPropertyChanged(nameof(ProgressIndicator));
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
        /// Setting this also refreshes Time with the remaining whole seconds, e.g. 60 seconds gives
        /// "60".
        /// </summary>
        public TimeSpan TimeLeft
        {
            get => _timeLeft;
            set
            {
                _timeLeft = value;
                Time = _timeLeft.TotalSeconds.ToString();
                OnPropertyChanged(nameof(TimeLeft));
            }
        }
        public RelayCommand ReportOkCommand { get; private set; }
        public RelayCommand ReportVoiceCommand { get; private set; }
        public RelayCommand NavigateToReportTextCommand { get; private set; }

        public VoiceMessageViewModel(INavigationService navigationService, ILocationService gpsService)
            : base(navigationService)
        {
            TimeLeft = TimeSpan.FromSeconds(RECORDING_LIMIT_SECONDS);

            ReportOkCommand = new RelayCommand(async () => await ReportOkAsync());
            ReportVoiceCommand = new RelayCommand(async () => await ReportVoiceAsync(), () => MicrophoneAvailable);
            NavigateToReportTextCommand = new RelayCommand(async () => await NavigateToReportTextAsync());

            Title = AppResources.VoiceMessage;
            MicrophoneAvailable = false;

            _navigationService = navigationService;
            _gpsService = gpsService;

            // The timer starts with the view model, not on navigation, and keeps ticking for its
            // whole lifetime because its callback returns true. Resetting ProgressIndicator to 0
            // is what restarts the countdown.
            InitStartTimer();
        }

        public async Task OnNavigatedTo(Page page)
        {
            try
            {
                AnalyticsHelper.LogEvent("voice_message_on_navigated_to", "OnNavigatedTo");

                IsBusy = false;
                Time = RECORDING_LIMIT_SECONDS.ToString();
                TimeLeft = TimeSpan.FromSeconds(RECORDING_LIMIT_SECONDS);
                ProgressIndicator = 0;
                ProgressBarVisibility = true;

                // Recording starts before the call listener is set up, so a call already in
                // progress is caught by the Storage.IncomingCall check in ReportVoiceStartAsync.
                await StartRecordingAsync();

                DependencyService.Get<IDetectCall>().Init();

                // A call that arrives during recording leaves the screen. The recorder is then
                // stopped in OnNavigatedFrom while _streamOpen is still set, and the subscription
                // ends there.
                MessagingCenter.Subscribe<IncomingCallMessage>(this, nameof(IncomingCallMessage), (sender) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewMainPage.Execute(null);
                    });
                });
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(OnNavigatedTo));
            }
        }

        public async Task OnNavigatedFrom()
        {
            try
            {
                ProgressBarVisibility = false;
                ProgressIndicator = 0;

                // Leaving while recording stops the recorder before the call detector and
                // subscription set up in OnNavigatedTo are released.
                if (_streamOpen)
                {
                    await ReportVoiceStopAsync();
                    _streamOpen = false;
                }

                DependencyService.Get<IDetectCall>().ReleaseResources();
                MessagingCenter.Unsubscribe<IncomingCallMessage>(this, nameof(IncomingCallMessage));
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(OnNavigatedFrom));
            }
        }

        private async Task ReportOkAsync()
        {
            try
            {
                AnalyticsHelper.LogEvent("voice_message_no_message", nameof(ReportOkAsync));
                IsBusy = true;
                ProgressBarVisibility = false;

                // Stops the recorder before the confirmation dialog so it does not keep recording
                // while the dialog is open.
                if (_streamOpen)
                {
                    await ReportVoiceStopAsync();
                    _streamOpen = false;
                }

                AlertResponse response = await _navigationService.DisplayAlert(AppResources.Alert, AppResources.VoiceMessageAlert
                                                                                                     , AppResources.Yes
                                                                                                     , AppResources.No);
                // Yes sends a no-message report, opens the main page and then sends the location.
                // No resets the countdown and records again. Any other response leaves the
                // recorder stopped.
                if (response.Equals(AlertResponse.PositiveResponse))
                {
                    ProgressBarVisibility = false;
                    await ReportNoMessageAsync();
                    ViewMainPage.Execute(null);
                    await _gpsService.SendGeoLocationAsync();
                }
                else if (response.Equals(AlertResponse.NegativeResponse))
                {
                    Time = RECORDING_LIMIT_SECONDS.ToString();
                    TimeLeft = TimeSpan.FromSeconds(RECORDING_LIMIT_SECONDS);
                    ProgressIndicator = 0;
                    ProgressBarVisibility = true;

                    await StartRecordingAsync();
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(ReportOkAsync));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ReportVoiceAsync()
        {
            if (!_voiceExecuted)
            {
                // The flag is set before any await, so a second trigger arriving while this call
                // runs returns at once.
                _voiceExecuted = true;
                try
                {
                    AnalyticsHelper.LogEvent("voice_message_voice", nameof(ReportVoiceAsync));
                    IsBusy = true;
                    ProgressBarVisibility = false;

                    if (_streamOpen)
                    {
                        await ReportVoiceStopAsync();
                        _streamOpen = false;
                    }

                    // The stop above fills _audio with the recording sent here. Navigation and the
                    // location send still run if the report fails, because ReportVoiceMessageAsync
                    // handles its own errors.
                    await ReportVoiceMessageAsync();
                    ViewMainPage.Execute(null);
                    await _gpsService.SendGeoLocationAsync();
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.LogException(ex, nameof(ReportVoiceAsync));
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private async Task NavigateToReportTextAsync()
        {
            try
            {
                AnalyticsHelper.LogEvent("voice_message_text_instead", nameof(NavigateToReportTextAsync));
                // Tests MicrophoneAvailable rather than _streamOpen, so the recorder is stopped
                // only when it actually opened.
                if (MicrophoneAvailable)
                {
                    await ReportVoiceStopAsync();
                    _streamOpen = false;
                }

                ViewTextMessagePage.Execute(null);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(NavigateToReportTextAsync));
            }
        }

        private async Task ReportVoiceStartAsync()
        {
            try
            {
                _microphonePermissionStatus = await PermissionsHelper.CheckAndRequestPermissionAsync(new Permissions.Microphone());
                bool open = false;
                // Without permission, or during an incoming call, the recorder is not started;
                // MicrophoneAvailable stays false and the voice command cannot run.
                if (_microphonePermissionStatus == PermissionStatus.Granted && !Storage.IncomingCall)
                {
                    open = await DependencyService.Get<IRecordAudio>().Start();
                }
                else
                {
                    open = false;
                }

                if (!open)
                {
                    MicrophoneAvailable = false;
                    return;
                }
                MicrophoneAvailable = true;
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(ReportVoiceStartAsync));
            }
        }

        private async Task ReportVoiceStopAsync()
        {
            // Permission is checked outside the try block, so an error here reaches the caller's
            // handler. Stop runs only when permission is granted; otherwise _audio keeps its
            // previous value.
            _microphonePermissionStatus = await PermissionsHelper.CheckAndRequestPermissionAsync(new Permissions.Microphone());

            try
            {
                if (_microphonePermissionStatus == PermissionStatus.Granted)
                {
                    _audio = await DependencyService.Get<IRecordAudio>().Stop();
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(ReportVoiceStopAsync));
            }
        }

        private void InitStartTimer()
        {
            try
            {
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    UpdateTimer();
                    return true;
                });
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(InitStartTimer));
            }
        }

        private void UpdateTimer()
        {
            try
            {
                // Example: each tick adds 0.016666, so after 59 ticks the value is 0.983294, and
                // the 60th tick brings it to 0.99996 with TimeLeft at zero. The next tick finds it
                // above 0.99 and, if recording, sends the voice report. Once the value is above
                // 0.99 with no open stream, ticks change nothing.
                if (ProgressIndicator > 0.99 && _streamOpen)
                {
                    if (_streamOpen)
                    {
                        ReportVoiceCommand.Execute(null);
                    }
                }
                else if (ProgressIndicator < 0.99)
                {
                    TimeLeft = _timeLeft.Subtract(TimeSpan.FromSeconds(1));
                    ProgressIndicator += 0.016666; // Increment: (1 * 100) / 60 seconds / 100
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(UpdateTimer));
            }
        }

        /// <summary>
        /// Called on arrival and after a No answer; clearing _voiceExecuted lets the new recording
        /// be sent.
        /// </summary>
        private async Task StartRecordingAsync()
        {
            try
            {
                await ReportVoiceStartAsync();
                _streamOpen = true;
                _voiceExecuted = false;
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(StartRecordingAsync));
            }
        }

        private async Task ReportNoMessageAsync()
        {
            try
            {
                await Report.NoMessage();
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(ReportNoMessageAsync));

                // The exception is not rethrown, so the caller still goes on to the main page and
                // sends the location after the dialog is shown.
                DisplayConnectivityDialog();
            }
        }

        private async Task ReportVoiceMessageAsync()
        {
            try
            {
                await Report.VoiceMessage(_audio);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex, nameof(ReportVoiceMessageAsync));

                DisplayConnectivityDialog();
            }
        }
    }
}
