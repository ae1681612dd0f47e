/*
 * Keeps the app's user, login, location, sensor and subscription state as one shared object, which
 * callers reach through Instance because the constructor is private. Most properties hold no copy
 * in memory: each read and each write goes straight to the settings store, so two reads can differ
 * if something else writes between them. CurrentUserInfo is the exception: it lives in a static
 * field, and assigning it copies some of its fields out to the stored properties. Worker hands out
 * one Worker object whose credentials are rebuilt from the stored CompanyID, UserID and Password
 * on every read. ResetSubscribedFeaturesToDefault and the PanicButtonSubscribedFeatures setter
 * keep the subscription flags tied to each other.
 */
using System;

using SafetyApp.Core.Abstractions;
using SafetyApp.Core.FeatureManagement.FeatureToggles;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.ViewModels;

using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Models;

using Xamarin.Essentials;

namespace SafetyApp.Core.Models
{
    /// <summary>
    /// Every value lives in the platform settings store under the property's own name, so renaming
    /// a property orphans what is already saved on devices; the password alone lives in the
    /// platform's secure storage. Each setter raises a change notice only when the store reports
    /// that it changed the value.
    /// </summary>
    public class Storage : ViewModelNavBase, IStorage
    {
        /// <summary>
        /// Static, so one cached UserInfo serves the whole process; it is only ever set by the
        /// CurrentUserInfo getter and setter and is never loaded from the settings store, so after
        /// a restart it starts empty even though the fields it wrote are still stored.
        /// </summary>
        private static UserInfo _userInfo;

        /// <summary>
        /// Every settings-backed property reads and writes through this one object, obtained once
        /// in the constructor.
        /// </summary>
        private readonly Plugin.Settings.Abstractions.ISettings _storage;

        /// <summary>
        /// Private, so Instance is the only Storage ever made; the Worker created here is reused
        /// unless something assigns the Worker property.
        /// </summary>
        private Storage()
        {
            _storage = SettingsPlugin.Instance;
            // The base address is fixed at construction; a different address needs a different
            // value here or a replacement Worker assigned through the setter.
            _worker = new Worker("https://api.safetyservice.example/api/v1");
        }

        /// <summary>
        /// Initialized during static initialization, so it exists before any caller can read it;
        /// the Credentials property reads back through this same object.
        /// </summary>
        public static Storage Instance { get; } = new Storage();

        private Worker _worker;

        public Worker Worker
        {
            get
            {
                // Refreshed on every read, so a login saved after startup is used the next time
                // Worker is read; this also overwrites the credentials of any Worker assigned
                // through the setter.
                _worker.Credentials = Credentials;
                return _worker;
            }
            set => _worker = value;
        }

        public UserInfo CurrentUserInfo
        {
            // Creates and caches an empty UserInfo on the first read instead of returning null;
            // that empty object is not written to the settings store.
            get => _userInfo ?? (_userInfo = new UserInfo());
            set
            {
                // Assigned before the stored fields are copied, so a null value is cached first
                // and then throws at value.UserName, after which the getter hands out a fresh
                // empty UserInfo.
                _userInfo = value;
                Username = value.UserName;
                UserStatus = value.UserStatus;
                NextReport = value.NextReport;
                // Stored as text, so reading UniqueUserID returns this string form, not the
                // original value.
                UniqueUserID = value.UniqueUserId.ToString();
                // Reads back the value just stored, so a status the enum does not define is
                // persisted as received and is logged only when it equals UNKNOWN.
                if ( UserStatus == UserStatus.UNKNOWN )
                {
                    AnalyticsHelper.LogEvent("unknown_userstatus_from_server");
                }
            }
        }

        private UserCredentials Credentials
        {
            // Builds a new object on every read and waits on the secure-storage read of Password,
            // so each read of Worker pays for that lookup.
            get => new UserCredentials
            {
                CompanyId = Instance.CompanyID,
                UserId = Instance.UserID,
                Password = Instance.Password
            };
        }

        /// <summary>
        /// These public readonly fields are the fallbacks for keys not yet stored, and the values
        /// ResetSubscribedFeaturesToDefault writes back.
        /// </summary>
        public readonly string UsernameDefault = string.Empty;

        public string Username
        {
            get => _storage.GetValueOrDefault(nameof(Username), UsernameDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(Username), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly int UserStatusDefault = (int)UserStatus.UNKNOWN;

        public UserStatus UserStatus
        {
            // The stored int is cast back with no range check, so any number read from the store
            // comes back as that raw enum value.
            get => (UserStatus)_storage.GetValueOrDefault(nameof(UserStatus), UserStatusDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(UserStatus), (int)value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly long NextReportDefault = 0;

        public TimeSpan NextReport
        {
            // Kept as a tick count: 90 minutes is stored as 54,000,000,000 and reads back as the
            // same TimeSpan; a missing key gives 0 ticks, which is TimeSpan.Zero.
            get => new TimeSpan(_storage.GetValueOrDefault(nameof(NextReport), NextReportDefault));

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(NextReport), value.Ticks) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly string CompanyIDDefault = string.Empty;

        public string CompanyID
        {
            get => _storage.GetValueOrDefault(nameof(CompanyID), CompanyIDDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(CompanyID), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly string UserIDDefault = string.Empty;

        public string UserID
        {
            get => _storage.GetValueOrDefault(nameof(UserID), UserIDDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(UserID), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly string PasswordDefault = string.Empty;

        public string Password
        {
            // A missing entry comes back as null and becomes the empty default; the getter waits
            // on the async read, so it holds the calling thread until secure storage answers.
            get => SecureStorage.GetAsync(nameof(Password)).Result ?? PasswordDefault;

            set
            {
                SecureStorage.SetAsync(nameof(Password), value).Wait();
                // Secure storage returns no changed flag, so unlike the other setters this one
                // raises a change notice on every assignment, even when the same password is
                // written again.
                OnPropertyChanged();
            }
        }

        public readonly string HoursCustomDefault = string.Empty;

        /// <summary>
        /// Kept as strings, so whatever text is written comes back unchanged; nothing here checks
        /// that it is a number.
        /// </summary>
        public string HoursCustom
        {
            get => _storage.GetValueOrDefault(nameof(HoursCustom), HoursCustomDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(HoursCustom), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly string MinutesCustomDefault = string.Empty;

        public string MinutesCustom
        {
            get => _storage.GetValueOrDefault(nameof(MinutesCustom), MinutesCustomDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(MinutesCustom), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool UserCallingDefault = false;

        public bool UserCalling
        {
            get => _storage.GetValueOrDefault(nameof(UserCalling), UserCallingDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(UserCalling), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool GPSBreadcrumbsDefault = true;

        public bool GPSBreadcrumbs
        {
            get => _storage.GetValueOrDefault(nameof(GPSBreadcrumbs), GPSBreadcrumbsDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(GPSBreadcrumbs), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool GPSRunningDefault = false;

        public bool GPSRunning
        {
            get => _storage.GetValueOrDefault(nameof(GPSRunning), GPSRunningDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(GPSRunning), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool GPSOnEmergencyDefault = false;

        public bool GPSOnEmergency
        {
            get => _storage.GetValueOrDefault(nameof(GPSOnEmergency), GPSOnEmergencyDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(GPSOnEmergency), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool LocationServiceDefault = false;

        public bool LocationService
        {
            get => _storage.GetValueOrDefault(nameof(LocationService), LocationServiceDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(LocationService), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool UserLoggedInDefault = false;

        public bool UserLoggedIn
        {
            get => _storage.GetValueOrDefault(nameof(UserLoggedIn), UserLoggedInDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(UserLoggedIn), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Defaults to true, so a device that has never stored this key reads it as true until
        /// something writes false.
        /// </summary>
        public readonly bool FirstVisitDefault = true;

        public bool FirstVisit
        {
            get => _storage.GetValueOrDefault(nameof(FirstVisit), FirstVisitDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(FirstVisit), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool GoogleServicesInstalledDefault = true;

        public bool GoogleServicesInstalled
        {
            get => _storage.GetValueOrDefault(nameof(GoogleServicesInstalled), GoogleServicesInstalledDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(GoogleServicesInstalled), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool AppOpenedDefault = true;

        public bool AppOpened
        {
            get => _storage.GetValueOrDefault(nameof(AppOpened), AppOpenedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(AppOpened), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly long MotionEventTimestampDefault = 0;

        /// <summary>
        /// These timestamps are raw longs with 0 as the unset value; no conversion happens here, so
        /// every reader and writer must use the same unit.
        /// </summary>
        public long MotionEventTimestamp
        {
            get => _storage.GetValueOrDefault(nameof(MotionEventTimestamp), MotionEventTimestampDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(MotionEventTimestamp), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly long MotionDetectionOpenedDefault = 0;

        public long MotionDetectionOpenedTimestamp
        {
            get => _storage.GetValueOrDefault(nameof(MotionDetectionOpenedTimestamp), MotionDetectionOpenedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(MotionDetectionOpenedTimestamp), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly long LocationTimestampDefault = 0;

        public long LocationTimestamp
        {
            get => _storage.GetValueOrDefault(nameof(LocationTimestamp), LocationTimestampDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(LocationTimestamp), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool MotionEventCachedDefault = false;

        public bool MotionEventCached
        {
            get => _storage.GetValueOrDefault(nameof(MotionEventCached), MotionEventCachedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(MotionEventCached), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly long LastAccelerometerDataDefault = 0;

        public long LastAccelerometerData
        {
            get => _storage.GetValueOrDefault(nameof(LastAccelerometerData), LastAccelerometerDataDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(LastAccelerometerData), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool NoMotionDetectionDefault = false;

        public bool NoMotionDetection
        {
            get => _storage.GetValueOrDefault(nameof(NoMotionDetection), NoMotionDetectionDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(NoMotionDetection), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool NoMotionDetectionAccessDefault = false;

        public bool NoMotionDetectionAccess
        {
            get => _storage.GetValueOrDefault(nameof(NoMotionDetectionAccess), NoMotionDetectionAccessDefault);

            set
            {
                if(_storage.AddOrUpdateValue(nameof(NoMotionDetectionAccess), value))
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool PanicButtonAccessDefault = false;

        public bool PanicButtonAccess
        {
            get => _storage.GetValueOrDefault(nameof(PanicButtonAccess), PanicButtonAccessDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(PanicButtonAccess), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public bool PanicButtonSubscribedFeatures
        {
            // Its fallback is PanicButtonAccessDefault, so an unset subscription reads as false.
            get => _storage.GetValueOrDefault(nameof(PanicButtonSubscribedFeatures), PanicButtonAccessDefault);
            set
            {
                if (_storage.AddOrUpdateValue(nameof(PanicButtonSubscribedFeatures), value))
                {
                    OnPropertyChanged();
                }
                // Runs on every assignment, even when the store reports no change, and reads the
                // value back from the store. Writing true while TogglePanicButton is off leaves
                // PanicButtonAccess false; writing true again once the toggle is on makes it true.
                PanicButtonAccess = PanicButtonSubscribedFeatures && Feature.IsEnabled<TogglePanicButton>();
            }
        }


        public readonly bool ShakeForEmergencyDefault = false;

        public bool ShakeForEmergency
        {
            get => _storage.GetValueOrDefault(nameof(ShakeForEmergency), ShakeForEmergencyDefault);

            set
            {
                if(_storage.AddOrUpdateValue(nameof(ShakeForEmergency), value))
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool ShakeForEmergencyAccessDefault = false;

        public bool ShakeForEmergencyAccess
        {
            get => _storage.GetValueOrDefault(nameof(ShakeForEmergencyAccess), ShakeForEmergencyAccessDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(ShakeForEmergencyAccess), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool FallImpactDetectionDefault = false;

        public bool FallImpactDetection
        {
            get => _storage.GetValueOrDefault(nameof(FallImpactDetection), FallImpactDetectionDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(FallImpactDetection), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool FallImpactDetectionAccessDefault = false;

        public bool FallImpactDetectionAccess
        {
            get => _storage.GetValueOrDefault(nameof(FallImpactDetectionAccess), FallImpactDetectionAccessDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(FallImpactDetectionAccess), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool MotionDisclaimerDisplayedDefault = false;

        public bool MotionDisclaimerDisplayed
        {
            get => _storage.GetValueOrDefault(nameof(MotionDisclaimerDisplayed), MotionDisclaimerDisplayedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(MotionDisclaimerDisplayed), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool IncomingCallDefault = false;

        public bool IncomingCall
        {
            get => _storage.GetValueOrDefault(nameof(IncomingCall), IncomingCallDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(IncomingCall), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly double LatitudeDefault = 0;

        /// <summary>
        /// An unset coordinate reads as 0, which this code cannot tell apart from a stored 0.
        /// </summary>
        public double Latitude
        {
            get => _storage.GetValueOrDefault(nameof(Latitude), LatitudeDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(Latitude), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly double LongitudeDefault = 0;

        public double Longitude
        {
            get => _storage.GetValueOrDefault(nameof(Longitude), LongitudeDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(Longitude), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool ConnectionDialogOpennedDefault = false;

        public bool ConnectionDialogOpenned
        {
            get => _storage.GetValueOrDefault(nameof(ConnectionDialogOpenned), ConnectionDialogOpennedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(ConnectionDialogOpenned), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool ConnectedDefault = false;

        public bool Connected
        {
            get => _storage.GetValueOrDefault(nameof(Connected), ConnectedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(Connected), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool MotionDetectionVisibilityDefault = true;

        public bool MotionDetectionVisibility
        {
            get => _storage.GetValueOrDefault(nameof(MotionDetectionVisibility), MotionDetectionVisibilityDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(MotionDetectionVisibility), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool IsAnyBluetoothDeviceConnectedDefault = false;

        public bool IsAnyBluetoothDeviceConnected
        {
            get => _storage.GetValueOrDefault(nameof(IsAnyBluetoothDeviceConnected), IsAnyBluetoothDeviceConnectedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(IsAnyBluetoothDeviceConnected), value) )
                {
                    OnPropertyChanged();
                }
            }
        }
   
        public bool AlertLocalNotifications
        {
            // While no value is stored, the fallback is the feature toggle, checked on each read,
            // so the result follows the toggle; once a value is written, the toggle no longer
            // matters.
            get => _storage.GetValueOrDefault(nameof(AlertLocalNotifications), (Feature.IsEnabled<ToggleAlertLocalNotificationsByDefault>()));
            set
            {
                if ( _storage.AddOrUpdateValue(nameof(AlertLocalNotifications), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool GoogleBug154855417FixedDefault = false;

        public bool GoogleBug154855417Fixed
        {
            get => _storage.GetValueOrDefault(nameof(GoogleBug154855417Fixed), GoogleBug154855417FixedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(GoogleBug154855417Fixed), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly bool LocationProminentDisclosureDisplayedDefault = false;

        public bool LocationProminentDisclosureDisplayed
        {
            get => _storage.GetValueOrDefault(nameof(LocationProminentDisclosureDisplayed), LocationProminentDisclosureDisplayedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(LocationProminentDisclosureDisplayed), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly DateTime FeatureLastTimeUpdatedDefault = DateTime.MinValue;

        public DateTime FeatureLastTimeUpdated
        {
            // Unset reads as DateTime.MinValue, the same value ResetSubscribedFeaturesToDefault
            // writes back.
            get => _storage.GetValueOrDefault(nameof(FeatureLastTimeUpdated), FeatureLastTimeUpdatedDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(FeatureLastTimeUpdated), value) )
                {
                    OnPropertyChanged();
                }
            }
        }


        public readonly bool PushNotificationsRegisteredDefault = false;

        public bool PushNotificationsRegistered
        {
            get => _storage.GetValueOrDefault(nameof(PushNotificationsRegistered), PushNotificationsRegisteredDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(PushNotificationsRegistered), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        public readonly string UniqueUserIDDefault = string.Empty;

        public string UniqueUserID
        {
            // Written as a string by the CurrentUserInfo setter; empty until that setter has run.
            get => _storage.GetValueOrDefault(nameof(UniqueUserID), UniqueUserIDDefault);

            set
            {
                if ( _storage.AddOrUpdateValue(nameof(UniqueUserID), value) )
                {
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Unlike the other access flags it defaults to true, so it reads as true until false is
        /// stored, and ResetSubscribedFeaturesToDefault sets it back to true.
        /// </summary>
        public readonly bool MobileAppAccessDefault = true;

        public bool MobileAppAccess
        {
            get => _storage.GetValueOrDefault(nameof(MobileAppAccess), MobileAppAccessDefault);

            set
            {
                if (_storage.AddOrUpdateValue(nameof(MobileAppAccess), value))
                {
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The next start opens the login page; the stored login fields are kept for it.
        /// </summary>
        public void Logout()
        {
            // Only this flag changes; CurrentUserInfo and the subscription flags also stay as they
            // are.
            UserLoggedIn = false;
        }

        /// <summary>
        /// Each default goes through its property setter, so change notices fire only for values
        /// that differed. MobileAppAccess returns to true and the other flags to false, while
        /// ShakeForEmergency, FallImpactDetection and NoMotionDetection themselves stay as set.
        /// </summary>
        public void ResetSubscribedFeaturesToDefault()
        {
            FeatureLastTimeUpdated = FeatureLastTimeUpdatedDefault;
            MobileAppAccess = MobileAppAccessDefault;
            // Going through this setter also recomputes PanicButtonAccess, which becomes false
            // whatever the toggle says, because false combined with anything by AND is false.
            PanicButtonSubscribedFeatures = PanicButtonAccessDefault;
            FallImpactDetectionAccess = FallImpactDetectionAccessDefault;
            NoMotionDetectionAccess = NoMotionDetectionAccessDefault;
            ShakeForEmergencyAccess = ShakeForEmergencyAccessDefault;
        }
    }
}
