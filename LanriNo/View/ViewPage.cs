/*
 * Generic Xamarin.Forms page that builds its own view model, makes it the binding context, and
 * notifies it each time the page appears.
 */
using Xamarin.Forms;
namespace LanriNo.View
{
    public class ViewPage<T> : ContentPage where T : SafetyApp.Core.ViewModels.IViewModel, new()
    {
        readonly T _viewModel;

        public T ViewModel => _viewModel;
        
        public ViewPage()
        {
            // The new() constraint on T lets the page construct its view model with no arguments.
            _viewModel = new T();
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnNavigatedTo();
        }
    }
}
