/*
 * Page that binds to a view model taken from the app's shared locator and asks it to refresh each
 * time the page appears.
 */
using SafetyApp.Core.Resources;
using SafetyApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomCheckinPage : ContentPage
    {
        private readonly CustomCheckinViewModel _viewModel;

        public CustomCheckinPage()
        {
            InitializeComponent();
            // This title shows on the back button of pages pushed on top of this one, not on this
            // page.
            NavigationPage.SetBackButtonTitle(this, AppResources.Back);
            _viewModel = App.Locator.CustomCheckin;
            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing fires again whenever the page returns to view, so the view model reloads
            // then too.
            await _viewModel.OnNavigatedTo();
        }
    }
}
