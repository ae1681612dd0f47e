using System.Threading.Tasks;

namespace SafetyApp.Core.ViewModels
{
    /// <summary>
    /// Base view model has to be implement all other view models
    /// Intended to be override by all other view model can required to support overriding navigate logic
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Called after navigation arrives at the view model's screen; the returned task lets
        /// callers await its loading.
        /// </summary>
        Task OnNavigatedTo();
    }
}
