/*
 * Login screen that binds to a view model from the app-wide locator, lets it reload whenever the
 * page appears, and rechecks login availability as entry text changes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SafetyApp.Core.ViewModels;
using SafetyApp.Core.Resources;

namespace LanriNo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		private readonly LoginViewModel _viewModel;

		public LoginPage ()
		{
			InitializeComponent ();

			NavigationPage.SetBackButtonTitle(this, AppResources.Back);

			_viewModel = App.Locator.Login;

			BindingContext = _viewModel;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			await _viewModel.OnNavigatedToAsync();
		}

		void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Runs on every keystroke, so the login command can enable or disable as fields are
			// filled.
			_viewModel.LoginCommand?.RaiseCanExecuteChanged();
		}
	}
}
