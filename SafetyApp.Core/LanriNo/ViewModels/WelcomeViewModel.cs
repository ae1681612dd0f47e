/*
 * Backs the welcome screen with two commands. Each command replaces the navigation root with the
 * main page and then runs a base-class command that opens either the main page or settings.
 * ImageVisible hides an image on displays shorter than 800 pixels. Failures in either command are
 * logged to analytics and not rethrown.
 */
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Services;
using SafetyApp.Core.ViewModels;
using System;
using Xamarin.Essentials;

namespace LanriNo.ViewModels
{
    public class WelcomeViewModel : ViewModelNavBase
    {
        #region Private Memebers
        private const int MINIMUM_DISPLAY_HEIGHT = 800;
        #endregion

        #region Public Members
        public bool ButtonBlocked { get; set; }
        /// <summary>
        /// A display height of 799 gives false and a height of 800 or more gives true. The value is
        /// read from the display on every access and raises no change notification.
        /// </summary>
        public bool ImageVisible { get { return DeviceDisplay.MainDisplayInfo.Height < MINIMUM_DISPLAY_HEIGHT ? false : true; } }

        public RelayCommand NavigateToMainCommand { get; private set; }
        public RelayCommand NavigateToSettingsCommand { get; private set; }
        #endregion

        #region Constructor
        
        public WelcomeViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;

            NavigateToMainCommand = new RelayCommand(NavigateToMain);
            NavigateToSettingsCommand = new RelayCommand(NavigateToSettings);
        }
        #endregion

        #region Private Methods
        private void NavigateToMain()
        {
            try
            {
                AnalyticsHelper.LogEvent("welcome_navigated_to_main");
                // The root is replaced first, and ViewMainPage then runs against that new root.
                _navigationService.SetRootPage(PageLocator.MainPage);
                ViewMainPage.Execute(null);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }

        private void NavigateToSettings()
        {
            try
            {
                AnalyticsHelper.LogEvent("welcome_navigated_to_settings");
                _navigationService.SetRootPage(PageLocator.MainPage);
                ViewSettingsCommand.Execute(null);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogException(ex);
            }
        }
        #endregion
    }
}
