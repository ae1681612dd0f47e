/*
 * Lets the user pick a custom check-in interval as hour and minute entries ("Nh", "Mm"), bounded
 * by the user's maximum report interval in Storage.CurrentUserInfo. OnNavigatedTo fills Hours,
 * then Minutes for the selected hour, then picks a minute. Changing SelectedHour rebuilds Minutes
 * and keeps the earlier minute if it still fits the new range. SetChangesAsync parses both strings
 * back to numbers, asks for confirmation when the interval is 15 minutes or less, stores a
 * CustomCheckin with the total minutes and opens the voice message page.
 */
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Enumerations;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace SafetyApp.Core.ViewModels
{
    public class CustomCheckinViewModel : ViewModelNavBase, IViewModel
    {
        #region Public Memebers
        private bool _buttonBlocked;
        public bool ButtonBlocked
        {
            get { return _buttonBlocked; }
            set
            {
                Set(() => ButtonBlocked, ref _buttonBlocked, value);
            }
        }

        private string _maxReportIntervalDisplay;
        public string MaxReportIntervalDisplay
        {
            get => _maxReportIntervalDisplay;
            set
            {
                SetProperty(ref _maxReportIntervalDisplay, value);
            }
        }

        private string _selectedHour;
        public string SelectedHour
        {
            get => _selectedHour;
            set
            {
                // SetProperty returns true only when the value actually changes, so assigning the
                // same hour does not rebuild the minutes.
                var changed = SetProperty(ref _selectedHour, value);
                if (changed)
                {
                    // The minute is read and clamped to the new hour's range before Minutes is
                    // cleared and refilled. Example: with a maximum of 2h30m and "45m" selected,
                    // choosing 2h gives a range of 0–30, and 45 falls back to "30m".
                    var lastMinute = GetLastOrDefaultSelectedMinute();
                    LoadMinutesCollections();
                    //Fix, get current selectedHour without cover minimal and 
                    //maximum limit
                    SelectedMinute = lastMinute;
                }
            }
        }

        private string _selectedMinute;
        public string SelectedMinute
        {
            get => _selectedMinute;
            set => SetProperty(ref _selectedMinute, value);
        }

        public RelayCommand SetChangesCommand { get; private set; }
        public ObservableCollection<string> Hours { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> Minutes { get; set; } = new ObservableCollection<string>();


        #endregion

        #region Constants
        /// <summary>
        /// Every hour except the maximum hour lists minutes up to this value, in steps of 5: 0, 5,
        /// …, 55.
        /// </summary>
        private const int ReportIntervalMinutesMax = 55;
        #endregion

        #region Private Members
        private readonly IReportService _reportService;
        #endregion

        #region Constructor
        public CustomCheckinViewModel(INavigationService navigationService, IReportService reportService) : base(navigationService)
        {
            _navigationService = navigationService;
            _reportService = reportService;

            Title = AppResources.CustomCheckin;
            SetChangesCommand = new RelayCommand(async () => await SetChangesAsync());
        }
        #endregion

        #region Public Methods
        public Task OnNavigatedTo()
        {
            try
            {
                AnalyticsHelper.LogEvent("custom_checkin_on_navigated_to");

                LoadHoursCollections();
                LoadMinutesCollections();

                // When LoadHoursCollections leaves SelectedHour unchanged, its setter does
                // nothing, so Minutes and SelectedMinute are rebuilt here for that case.
                SelectedMinute = GetLastOrDefaultSelectedMinute();
                SetMaximumReportIntervalText();
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }

            return Task.CompletedTask;
        }
        #endregion

        #region Private Methods
        private void SetMaximumReportIntervalText()
        {
            (var maxHours, var maxMinutes, _) = GetUserMaximumReportInterval();
            // A maximum of 2h30m displays as "2h:30m"; any maximum over 96 hours displays as
            // "95h:55m".
            MaxReportIntervalDisplay = $"{maxHours}h:{maxMinutes}m";
        }


        private async Task SetChangesAsync()
        {
            try
            {
                var alertResult = AlertResponse.PositiveResponse;

                // The "h" and "m" suffixes added by the load methods are stripped, so "3h" becomes
                // 3. A null or unparsable value throws, and the catch below logs it.
                int hours = int.Parse(SelectedHour.Replace("h", ""));
                int minutes = int.Parse(SelectedMinute.Replace("m", ""));

                // 0h 10m triggers the confirmation. 0h 20m, or any nonzero hour, skips it, and
                // alertResult stays positive.
                if (hours == 0 && minutes <= 15)
                {
                    alertResult = await _navigationService.DisplayAlert(AppResources.Warning, $"{AppResources.CustomCheckinWarning} {minutes}  {AppResources.Minutes}{AppResources.CustomCheckinWarning2}", AppResources.OK, AppResources.Cancel);
                }

                if (alertResult.Equals(AlertResponse.PositiveResponse))
                {
                    // 1h 25m becomes 85, which is stored as the string "85".
                    var customCheckinResult = hours * 60 + minutes;
                    AnalyticsHelper.LogEvent("custom_checkin_command_set");

                    _reportService.StoreReport(new CustomCheckin(customCheckinResult.ToString(),
                        Garviro.LanriNo.WebApi.Client.Models.UserStatus.OK));

                    ViewVoiceMessagePage.Execute(null);
                }
            }
            catch(Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        private void LoadHoursCollections()
        {
            Hours.Clear();
            (var maxHours, var selectedHour) = GetHourReportInterval();

            // The bound is inclusive: a maximum of 3 gives 0h, 1h, 2h and 3h.
            for (int i = 0; i <= maxHours; i++)
            {
                Hours.Add($"{i}h");
            }

            // This assignment runs the SelectedHour setter, which rebuilds Minutes when the value
            // changes.
            SelectedHour = $"{selectedHour}h";
        }

        private void LoadMinutesCollections()
        {
            Minutes.Clear();
            (int minimumValueForRenderList, int maximumValueForRenderList, _) = GetMinuteReportInterval();

            // Entries step by 5 from the minimum. For hour 0 with a 30-minute cap, the list is 5m
            // to 30m. A cap of 32 still ends at 30m.
            for (int i = minimumValueForRenderList; i <= maximumValueForRenderList; i +=5)
            {
                Minutes.Add($"{i}m");
            }
        }

        private (int maxHours, int currentHour) GetHourReportInterval()
        {
            (int maxHours, _, bool overFlowHour) = GetUserMaximumReportInterval();

            // When the server maximum is over 96 hours, the initial hour is 4 instead of the
            // capped maximum of 95. Otherwise the picker starts at the maximum hour.
            int currentHour = overFlowHour ? 4 : maxHours;

            return (maxHours, currentHour);
        }

        private (int minimumValueForRenderList, int maximumValueForRenderList, int currentMinute) GetMinuteReportInterval()
        {
            (int maxMinuteHour, int maxMinutes, bool overFlowMinutes) = GetUserMaximumReportInterval();
            // TryParse leaves selectedHour at 0 when SelectedHour is null or unparsable, so before
            // any hour is chosen the hour-0 rules apply.
            int.TryParse(SelectedHour?.Replace("h", ""), out int selectedHour);

            int maxMinutesRenderList = ReportIntervalMinutesMax;
            int currentMinute;

            // Only the maximum hour is capped at the user's maximum minutes. For 2h30m, hour 2
            // lists up to 30 and hours 0 and 1 list up to 55.
            if (maxMinuteHour == selectedHour)
            {
                maxMinutesRenderList = maxMinutes;
            }

            int minimumValueForRenderList = 0;
            // Hour 0 starts at 5, so a zero-length interval never appears in the list.
            if (selectedHour == 0)
            {
                minimumValueForRenderList = 5;
            }

            // The default minute is the range minimum on overflow. Otherwise it is the maximum
            // minutes whatever hour is selected: a 2h30m maximum gives 30 even when 1h is chosen.
            currentMinute = overFlowMinutes ? minimumValueForRenderList : maxMinutes;


            return (minimumValueForRenderList, maxMinutesRenderList, currentMinute);
        }

        private (int hour, int minutes, bool overflow) GetUserMaximumReportInterval()
        {
            //Get maximum report interval from webservice
            TimeSpan maximumReportInterval = Storage.CurrentUserInfo.UserInfoDto.MaximumReportInterval;
            // The cast truncates, so 2h30m (TotalHours 2.5) becomes 2.
            int maximumReportIntervalHours = (int)maximumReportInterval.TotalHours;

            // The comparison uses TotalHours, not the truncated value, so 96h 10m counts as
            // overflow but exactly 96h does not.
            if (maximumReportInterval.TotalHours > AppConstants.REPORT_INTERVAL_MAXIMUM_SUPPORTED_HOURS)
            {
                return (95, ReportIntervalMinutesMax, true);
            }

            // soporting 5 minutes min notification
            if (maximumReportIntervalHours == 0 && maximumReportInterval.Minutes < 5)
            {
                // A maximum under 5 minutes, such as 0h 3m, is raised to 5 so that hour 0 keeps
                // its 5m entry.
                return (maximumReportIntervalHours, 5, false);
            }

            // Minutes is the minute component (0–59), not TotalMinutes, so 2h30m yields (2, 30,
            // false).
            return (maximumReportIntervalHours, maximumReportInterval.Minutes, false);
        }


        private string GetLastOrDefaultSelectedMinute()
        {
            (int minimumValueForRenderList, int maximumValueForRenderList, int minuteToSelect) = GetMinuteReportInterval();

            //If selected minute is not null, we need check minimum and maximum value defined for that hour has a new value
            if (int.TryParse(_selectedMinute?.Replace("m", ""), out int currentSelectedMinute))
            {
                // A minute below the range moves up to the range minimum, and one within the range
                // is kept. One above the range, or a null or unparsable value, takes the default
                // from GetMinuteReportInterval.
                if (currentSelectedMinute < minimumValueForRenderList)
                {
                    minuteToSelect = minimumValueForRenderList;
                }
                else if (currentSelectedMinute <= maximumValueForRenderList)
                {
                    minuteToSelect = currentSelectedMinute;
                }
            }

            return $"{minuteToSelect}m";
        }
        #endregion
    }
}
