/*
 * Motion detection page that binds to the view model from App.Locator and forwards appearing and
 * disappearing to its OnNavigatedTo and OnNavigatedFrom.
 */
using SafetyApp.Core.Resources;
using SafetyApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MotionDetectionPage : ContentPage
    {
        private readonly MotionDetectionViewModel _viewModel;

        public MotionDetectionPage()
        {
            InitializeComponent();
            // Sets the back button text shown on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, AppResources.Back);
            _viewModel = App.Locator.MotionDetection;
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnNavigatedTo();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnNavigatedFrom();
        }
    }
}
