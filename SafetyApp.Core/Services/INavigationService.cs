using System.Threading.Tasks;
using SafetyApp.Core.Enumerations;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Navigation by page key (see PageLocator) and alerts on the current navigation page.
    /// </summary>
    public interface INavigationService
    {
        void Initialize(Xamarin.Forms.NavigationPage navigation);

        void SetRootPage(string pageKey);

        Task PushAsync(string pageKey);

        Task PopAsync();

        Task PopToRootAsync();

        Task PushModalAsync(string pageKey);

        Task PopModalAsync();

        Task DisplayAlert(string title, string message, string cancel);

        Task<AlertResponse> DisplayAlert(string title, string message, string accept, string cancel);
    }
}
