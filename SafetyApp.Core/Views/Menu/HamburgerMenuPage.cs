/*
 * Builds the flyout shell: the given main page is wrapped in a NavigationPage as the detail, and
 * the given menu page becomes the flyout. Selecting a MenuItem runs its command, clears the
 * ListView selection and closes the flyout. The swipe gesture that opens the flyout is disabled.
 */
using SafetyApp.Core.DependencyServices;
using Garviro.Essentials;
using Xamarin.Forms;

namespace SafetyApp.Core.Views.Menu
{
    public class HamburgerMenuPage : FlyoutPage
    {
        #region Public Properties
        public NavigationPage NavPage { get; }
        #endregion

        #region Constructors
        public HamburgerMenuPage(ContentPage mainPage, MenuContentPage menuPage)
        {
            NavPage = new NavigationPage(mainPage);

            _menuPage = menuPage;
            _menuPage.Menu.ItemSelected += Menu_ItemSelected;

            Flyout = _menuPage;
            Detail = NavPage;

            this.IsGestureEnabled = false;
        }
        #endregion

        #region Private Methods
        private void Menu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is MenuItem item)
            {
                item.Command.Execute(null);
                // Clearing the selection raises ItemSelected again with null, which the type check
                // above ignores. It also lets the user pick the same item again.
                _menuPage.Menu.SelectedItem = null;
                IsPresented = false;
            }
        }
        #endregion

        #region Private Members
        private readonly MenuContentPage _menuPage;
        #endregion
    }
}
