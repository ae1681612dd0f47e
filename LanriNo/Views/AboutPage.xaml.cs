/*
 * Builds the about screen from its XAML, binds it to the view model taken from the app-wide
 * locator, and opens the product and help pages in the preferred system browser.
 */
using System;
using SafetyApp.Core.ViewModels;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        readonly AboutViewModel _viewModel;
        public AboutPage()
        {
            InitializeComponent();

            // Sets the localized back-button title that pages pushed from this one display.
            NavigationPage.SetBackButtonTitle(this, AppResources.Back);

            _viewModel = App.Locator.About;
            BindingContext = _viewModel;

        }

        /// <summary>
        /// This is async void to match the event-handler signature, so exceptions from OpenAsync
        /// are not caught here.
        /// </summary>
        public async void NavigateAbout(object sender, EventArgs e) 
        {
            await Browser.OpenAsync("https://product-info.example", BrowserLaunchMode.SystemPreferred);
        }
        public async void NavigateSupport(object sender, EventArgs e) 
        {
            await Browser.OpenAsync("https://helpdesk.example", BrowserLaunchMode.SystemPreferred);
        }
    }
}
