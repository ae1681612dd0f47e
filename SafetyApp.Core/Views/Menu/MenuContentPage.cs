using Xamarin.Forms;

namespace SafetyApp.Core.Views.Menu
{
    /// <summary>
    /// Flyout content; Menu must be assigned before HamburgerMenuPage is constructed, which
    /// subscribes to its ItemSelected.
    /// </summary>
    public class MenuContentPage : ContentPage
    {
        /// <summary>
        /// Gets or sets the menu.
        /// </summary>
        /// <value>The menu.</value>
        public ListView Menu { get; set; }
    }
}
