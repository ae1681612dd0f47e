/*
 * Wraps Xamarin.Forms navigation around one NavigationPage that most calls act on, resolving pages
 * by string key from SimpleIoc. SetRootPage or Initialize sets that page, so one of them must run
 * before any push, pop or alert. Alerts are de-duplicated by message text, so the same message is
 * not shown twice at once.
 */
using SafetyApp.Core.Enumerations;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SafetyApp.Core.Services
{
	public class NavigationService : INavigationService
	{
		private Xamarin.Forms.NavigationPage _navigationPage;

		private readonly Dictionary<string, bool> _alertStacking = new Dictionary<string, bool>();

		public string LastPage { get; set; } = string.Empty;

		public async Task PushAsync(string pageKey)
		{
			try
			{
				var page = ResolvePage(pageKey);

				var navigation = _navigationPage.Navigation;

				// Skips the push when the top page already has the same type, so repeated requests
				// do not stack duplicate pages.
				if (navigation.NavigationStack.Count == 0 ||
					navigation.NavigationStack.Last().GetType() != page.GetType())
				{
					await navigation.PushAsync(page);
				}
			}
			catch (Exception ex)
			{
				AnalyticsHelper.LogException(ex, nameof(PushAsync));
			}
		}

		public void SetRootPage(string pageKey)
		{
			// On iOS the main page is a hamburger menu whose inner NavPage becomes the navigation
			// target; otherwise the resolved page is wrapped in a new NavigationPage.
			if (Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.iOS) && pageKey.Equals(PageLocator.MainPage))
			{
				var mainPage = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Views.Menu.HamburgerMenuPage>(pageKey);
				Initialize(mainPage.NavPage);
				Xamarin.Forms.Application.Current.MainPage = mainPage;
			}
			else
			{
				_navigationPage = new Xamarin.Forms.NavigationPage(ResolvePage(pageKey));
				Initialize(_navigationPage);

				Xamarin.Forms.Application.Current.MainPage = _navigationPage;
			}
		}

		public async Task PopToRootAsync()
		{
			LastPage = string.Empty;
			await _navigationPage.Navigation.PopToRootAsync();
		}

		public async Task PopAsync()
		{
			LastPage = string.Empty;
			await _navigationPage.Navigation.PopAsync();
		}

		public async Task PushModalAsync(string pageKey)
		{
			var page = ResolvePage(pageKey);
			// The modal page is pushed inside its own NavigationPage wrapper rather than bare.
			await _navigationPage.Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(page));
		}

		public async Task PopModalAsync()
		{
			await _navigationPage.Navigation.PopModalAsync();
		}

		public Xamarin.Forms.Page ResolvePage(string pageKey)
		{
			return GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Xamarin.Forms.Page>(pageKey);
		}

		/// <summary>
		/// While an alert with this message is open, further calls with the same message return at
		/// once without showing anything.
		/// </summary>
		public async Task DisplayAlert(string title, string message, string cancel)
		{
			InitNewPair(message);
			if (!_alertStacking[message])
			{
				_alertStacking[message] = true;
				await _navigationPage.DisplayAlert(title, message, cancel);
				_alertStacking[message] = false;
			}
		}

		public async Task<AlertResponse> DisplayAlert(string title, string message, string accept, string cancel)
		{
			var result = AlertResponse.NoResponse;

			InitNewPair(message);
			if (!_alertStacking[message])
			{
				_alertStacking[message] = true;
				if (await _navigationPage.DisplayAlert(title, message, accept, cancel))
				{
					result = AlertResponse.PositiveResponse;
				}
				else
				{
					result = AlertResponse.NegativeResponse;
				}
				_alertStacking[message] = false;
			}
			else
			{
				// A repeated request for a message already on screen gets NoResponse, not the
				// first alert's answer.
				result = AlertResponse.NoResponse;
			}

			return result;
		}

		private void InitNewPair(string message)
		{
			if (!_alertStacking.ContainsKey(message))
			{
				_alertStacking.Add(message, false);
			}
		}

		public void Initialize(Xamarin.Forms.NavigationPage navigation)
		{
			_navigationPage = navigation;
		}
	}
}
