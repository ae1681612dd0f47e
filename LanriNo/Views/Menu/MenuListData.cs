/*
 * Builds the side menu's entries once, in the constructor, as a list of items that each pair a
 * localized title and an icon file with a command taken from the main view model. Entries are
 * added in a fixed display order: custom check-in, settings, Bluetooth devices, about, logout. The
 * Bluetooth entry appears only if panic button access is enabled in storage when the list is
 * built.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using SafetyApp.Core.Models;
using SafetyApp.Core.Resources;
using SafetyApp.Core.ViewModels;
using SafetyApp.Core.Views.Menu;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using MenuItem = SafetyApp.Core.Views.Menu.MenuItem;

namespace LanriNo.Views.Menu
{
    /// <summary>
    ///     Side menu list data.
    /// </summary>
    public class MenuListData : List<MenuItem>
    {
        /// <summary>
        /// Shared storage instance, read only while the menu is being built.
        /// </summary>
        private readonly Storage _storage = Storage.Instance;

        public MenuListData()
        {
            // The list is filled only here, so a change to stored access flags shows up only in a
            // newly constructed instance.
            UpdateMenu();
        }

        /// <summary>
        ///     Update menu.
        /// </summary>
        private void UpdateMenu()
        {
            Add(new MenuItem
            {
                Title = AppResources.CustomCheckin,
                IconSource = "timer.png",
                Command = App.Locator.Main.ViewCustomCheckinCommand
            });

            Add(new MenuItem
            {
                Title = AppResources.Settings,
                IconSource = "settings.png",
                Command = App.Locator.Main.ViewSettingsCommand
            });

            // This is checked once per construction, so the list has four or five entries.
            if (_storage.PanicButtonAccess)
                Add(new MenuItem
                {
                    Title = AppResources.BluetoothDevices,
                    IconSource = "bluetooth.png",
                    Command = App.Locator.Main.ViewBLDevicesCommand
                });

            Add(new MenuItem
            {
                Title = AppResources.About,
                IconSource = "info.png",
                Command = App.Locator.Main.ViewAboutCommand
            });

            // Logout reuses the command that opens the login view.
            Add(new MenuItem
            {
                Title = AppResources.Logout,
                IconSource = "logout.png",
                Command = App.Locator.Main.ViewLoginCommand
            });
        }
    }
}
