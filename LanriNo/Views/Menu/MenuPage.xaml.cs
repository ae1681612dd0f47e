/*
 * Sets up the menu page's title and blue background, then fills its list with a fresh menu list.
 * It subscribes to the update-menu message, and each message rebuilds the list so
 * storage-dependent entries can appear or disappear.
 */
using SafetyApp.Core;
using SafetyApp.Core.MessagingCenterClasses;
using SafetyApp.Core.Models;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage
    {
        public MenuPage()
        {
            InitializeComponent();

            Title = AppResources.TitleMenu;
            BackgroundColor = Color.FromHex(AppConstants.Blue);
            MenuItemsListView.BackgroundColor = Color.FromHex(AppConstants.Blue);
            UpdateMenu();
            RegisterUpdateMenuListener();
        }

        private void UpdateMenu()
        {
            // A new instance is needed because the menu list reads storage only in its
            // constructor.
            MenuItemsListView.ItemsSource = new MenuListData();
            Menu = MenuItemsListView;
        }

        /// <summary>
        ///     Register update menu listener.
        /// </summary>
        private void RegisterUpdateMenuListener()
        {
            // The message sender is ignored, and every message replaces the list's item source.
            MessagingCenter.Subscribe<UpdateMenuMessage>(this, AppConstants.UPDATE_MENU_MESSAGE,
                sender => { UpdateMenu(); });
        }
    }
}
