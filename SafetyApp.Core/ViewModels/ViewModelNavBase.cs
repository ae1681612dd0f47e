/*
 * View models derive from this base, which wraps MvvmLight change notification, holds a busy flag
 * and title, and builds one navigation command per page in the parameterless constructor. The
 * commands, the logout path and the alert helpers all go through _navigationService, which only
 * the second constructor sets. ViewLoginAsync and CheckValidCredentials together form the path
 * back to the login page.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Resources;
using SafetyApp.Core.Services;
using Garviro.LanriNo.WebApi.Client.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafetyApp.Core.ViewModels
{
    /// <summary>
    /// Base of the view models: change notices, busy flag, title, the shared Storage and the
    /// commands that open each page. Storage is read on use, as Storage itself derives from here.
    /// </summary>
    public class ViewModelNavBase : ObservableObject
    {
        /// <summary>
        /// Stays null with the parameterless constructor unless a derived class assigns it; every
        /// command and alert here then throws when used.
        /// </summary>
        protected INavigationService _navigationService;

        private string _title;
        private bool _isBusy;

        protected ViewModelNavBase()
        {
            // Commands are built here, not in the other constructor, so they exist before
            // _navigationService is set and read it only when run.
            ViewMainPage = new RelayCommand(async () => await _navigationService.PopToRootAsync());
            // Can execute only while IsConnected sees full internet access, like the custom
            // check-in command.
            ViewVoiceMessagePage = new RelayCommand(() => Push(PageLocator.VoiceMessagePage), IsConnected);
            ViewTextMessagePage = new RelayCommand(() => Push(PageLocator.TextMessagePage));
            ViewWelcomePage = new RelayCommand(() => Push(PageLocator.WelcomePage));
            ViewSettingsCommand = new RelayCommand(() => Push(PageLocator.SettingsPage));
            ViewCustomCheckinCommand = new RelayCommand(() => Push(PageLocator.CustomCheckinPage), IsConnected);
            ViewBLDevicesConnectCommand = new RelayCommand(() => Push(PageLocator.BLDevicesConnectPage));
            ViewBLDevicesCommand = new RelayCommand(() => Push(PageLocator.BLDevicesPage));
            ViewAboutCommand = new RelayCommand(() => Push(PageLocator.AboutPage));
            ViewLoginCommand = new RelayCommand(async () => await ViewLoginAsync());
        }

        protected ViewModelNavBase(INavigationService navigationService) : this()
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Fetched from Storage.Instance on every read rather than kept in a field.
        /// </summary>
        public Models.Storage Storage => Models.Storage.Instance;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public RelayCommand ViewMainPage { get; }
        public RelayCommand ViewVoiceMessagePage { get; }
        public RelayCommand ViewTextMessagePage { get; }
        public RelayCommand ViewWelcomePage { get; }
        public RelayCommand ViewSettingsCommand { get; }
        public RelayCommand ViewCustomCheckinCommand { get; }
        public RelayCommand ViewBLDevicesConnectCommand { get; }
        public RelayCommand ViewBLDevicesCommand { get; }
        public RelayCommand ViewAboutCommand { get; }
        public RelayCommand ViewLoginCommand { get; }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns true and raises PropertyChanged only when the value differs; equal values return
        /// false with no notice.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return Set(propertyName, ref field, value);
        }

        /// <summary>
        /// Logs the user out and makes the login page the root.
        /// </summary>
        public Task ViewLoginAsync()
        {
            // Logout runs before the root page is swapped, so the login page starts with no
            // signed-in user.
            Storage.Logout();
            _navigationService.SetRootPage(PageLocator.LoginPage);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A status of INVALID_LOGIN means the stored credentials were refused: the user is told and
        /// sent back to login.
        /// </summary>
        public async Task CheckValidCredentials(UserStatus userStatus)
        {
            // Any other status does nothing.
            if (userStatus == UserStatus.INVALID_LOGIN)
            {
                await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorCredentials, AppResources.OK);
                await ViewLoginAsync();
            }
        }

        public void DisplayConnectivityDialog()
        {
            // Alerts are UI work, so the dialog is queued on the main thread; callers on
            // background threads can use it.
            Device.BeginInvokeOnMainThread(async () =>
                await _navigationService.DisplayAlert(AppResources.Warning, AppResources.ErrorConnection, AppResources.OK));
        }

        /// <summary>
        /// async void so synchronous command actions can start a push; exceptions from the push are
        /// not returned to the command.
        /// </summary>
        private async void Push(string pageKey)
        {
            await _navigationService.PushAsync(pageKey);
        }

        private bool IsConnected()
        {
            // Only NetworkAccess.Internet counts; ConstrainedInternet, Local and None are treated
            // as offline.
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
