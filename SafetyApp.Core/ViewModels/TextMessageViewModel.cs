/*
 * Collects a free-text message, sends it through the assigned Report, then returns to the main
 * page and sends the device location. The send command is enabled only while Text holds
 * non-whitespace characters, and clearing Text during a send disables it.
 */
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Reports;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SafetyApp.Core.ViewModels
{
	public class TextMessageViewModel : ViewModelNavBase, IViewModel
    {   
        #region Service Definitions

		private readonly ILocationService _gpsService;

        #endregion

        public IReport Report;

        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                Set(() => Text, ref _text, value);
                // Re-evaluates the command's can-execute test on every change, so the send button
                // follows the typed text.
                SendTextCommand?.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand SendTextCommand { get; private set; }

		public TextMessageViewModel(INavigationService navigationService, ILocationService gpsService) : base(navigationService)
        {
            _navigationService = navigationService;
            _gpsService = gpsService;

			Title = AppResources.TextMessage;

			SendTextCommand = new RelayCommand(async () => await ReportData(), () => !String.IsNullOrWhiteSpace(Text));

            Text = string.Empty;
        }

        public async Task OnNavigatedTo()
        {
            try
			{
				AnalyticsHelper.LogEvent("text_message_on_navigated_to");

				IsBusy = false;

                // Refreshes the cached user info each time the page opens.
                Storage.CurrentUserInfo = await Storage.Worker.GetUserInfo();
            }
			catch (Exception ex)
            {
                ex.LogException();
            }
        }

        public async Task ReportData()
        {
            try
            {
                AnalyticsHelper.LogEvent("text_message_finish");

				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					// Without internet the method returns without a dialog and keeps the typed
					// text; the finally block still clears IsBusy.
					return;
				}

				string text = _text;

                // Clearing the box before the await disables SendTextCommand, so a second tap
                // cannot send the same text twice.
                Text = string.Empty;

				IsBusy = true;

				try
				{
					await ReportTextMessage(text);
				}
				catch
				{
					// Put back, so a failed send loses no message.
					Text = text;
					throw;
				}

				// The location is sent only after a successful send and navigation; if sending it
				// fails, the catch still shows the connectivity dialog.
				ViewMainPage.Execute(null);

                await _gpsService.SendGeoLocationAsync();
            }
			catch (Exception ex)
            {
                ex.LogException();

                DisplayConnectivityDialog();
            }
            finally
            {
				IsBusy = false;
			}
        }

        private async Task ReportTextMessage(string data)
        {
            // Report is public and assigned elsewhere; it must be set before sending.
            await Report.TextMessage(data);
        }
    }
}
