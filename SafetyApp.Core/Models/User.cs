/*
 * Reads and writes some of the same key names Storage uses, taking its store from
 * SettingsPlugin.Instance and its password from secure storage as Storage does. Unlike Storage,
 * its setters ignore whether the store changed anything and raise no change notices, and it holds
 * no values of its own: every read goes to the store.
 */
using Plugin.Settings.Abstractions;

using SafetyApp.Core.Abstractions;
using SafetyApp.Core.ViewModels;

using System;

using Garviro.LanriNo.WebApi.Client.Models;

using Xamarin.Essentials;

namespace SafetyApp.Core.Models
{
    public class User
    {
        private readonly ISettings _storage;

        public User()
        {
            _storage = SettingsPlugin.Instance;
        }

        /// <summary>
        /// These fallbacks match the defaults Storage uses for the same keys, so both classes read
        /// an unset key the same way.
        /// </summary>
        private readonly int _userStatusDefault = (int)UserStatus.UNKNOWN;

        private readonly long _nextReportDefault = 0;

        private readonly string _usernameDefault = string.Empty;

        private readonly string _companyIDDefault = string.Empty;

        private readonly string _userIDDefault = string.Empty;

        private readonly string _passwordDefault = string.Empty;


        public string Username
        {
            get => _storage.GetValueOrDefault(nameof(Username), _usernameDefault);
            set => _storage.AddOrUpdateValue(nameof(Username), value);
        }

        public UserStatus UserStatus
        {
            // The stored int is cast back with no range check, so an undefined number comes back
            // as that raw value.
            get => (UserStatus)_storage.GetValueOrDefault(nameof(UserStatus), _userStatusDefault);
            set => _storage.AddOrUpdateValue(nameof(UserStatus), (int)value);
        }

        public TimeSpan NextReport
        {
            // Kept as ticks, the same encoding Storage uses; a missing key reads as TimeSpan.Zero.
            get => new TimeSpan(_storage.GetValueOrDefault(nameof(NextReport), _nextReportDefault));
            set => _storage.AddOrUpdateValue(nameof(NextReport), value.Ticks);
        }

        public string CompanyID
        {
            get => _storage.GetValueOrDefault(nameof(CompanyID), _companyIDDefault);
            set => _storage.AddOrUpdateValue(nameof(CompanyID), value);
        }

        public string UserID
        {
            get => _storage.GetValueOrDefault(nameof(UserID), _userIDDefault);
            set => _storage.AddOrUpdateValue(nameof(UserID), value);
        }

        public string Password
        {
            // Kept in the platform's secure storage, where Storage keeps it too.
            get => SecureStorage.GetAsync(nameof(Password)).Result ?? _passwordDefault;
            set => SecureStorage.SetAsync(nameof(Password), value).Wait();
        }
    }
}
