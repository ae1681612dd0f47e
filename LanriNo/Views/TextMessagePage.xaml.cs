/*
 * Hosts a text-entry page bound to the ReportText view model from App.Locator, hiding reportText
 * while the editor has focus and showing it again on unfocus. Each appearance awaits the view
 * model's OnNavigatedTo, and each disappearance clears the editor.
 */
using SafetyApp.Core.Resources;
using SafetyApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextMessagePage : ContentPage
    {
        private readonly TextMessageViewModel _viewModel;

        public TextMessagePage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, AppResources.Back);

            // The view model is taken from the app locator rather than created here.
            _viewModel = App.Locator.ReportText;
            BindingContext = _viewModel;

            textEditor.Focused += (o, e) =>
            {
                reportText.IsVisible = false;
            };

            textEditor.Unfocused += (o, e) =>
            {
                reportText.IsVisible = true;
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Because the override is async void, the caller does not wait for OnNavigatedTo to
            // finish.
            await _viewModel.OnNavigatedTo();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clearing here means a return visit starts with an empty editor.
            textEditor.Text = string.Empty;
        }
    }
}
