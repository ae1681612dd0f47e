/*
 * Hosts the Xamarin.Forms app in a single portrait Android activity. OnCreate deletes some cached
 * map files once, registers platform services, initializes Forms, Essentials and Maps, records
 * whether Google Play Services is available and loads App. The lifecycle overrides keep the shared
 * Storage flag AppOpened matched to whether the activity is in the foreground. The home-button and
 * back-button handlers send navigation on a page named VoiceMessagePage to that page's
 * BackButtonAction.
 */
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Provider;
using Java.IO;
using SafetyApp.Android.DependencyServices;
using SafetyApp.Core;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using SafetyApp.Core.Renderers;
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Platform = Xamarin.Essentials.Platform;

namespace LanriNo.Droid
{
    /// <summary>
    /// SingleTop sends a relaunch while this activity is on top to OnNewIntent instead of creating
    /// another instance, and screen size or orientation changes do not recreate the activity.
    /// </summary>
    [Activity(Label = "LanriNo", Icon = "@drawable/icon", Theme = "@style/MyTheme", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The shared singleton store; the AppOpened, GoogleServicesInstalled and
        /// GoogleBug154855417Fixed values written here are seen by the rest of the app.
        /// </summary>
        private readonly Storage _storage = Storage.Instance;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This runs before Forms and Maps initialization, so the deleted files are gone before
            // the map stack starts.
            FixGoogleMapBug();

            DependencyService.Register<Localize_Android>();

            Forms.Init(this, bundle);
            Platform.Init(this, bundle);
            var locator = App.Locator.Main;

            // Copies each view's StyleId into the native view's ContentDescription; views with a
            // missing or blank StyleId are left unchanged.
            Forms.ViewInitialized += (sender, e) =>
            {
                if (e == null || e.NativeView == null || e.View == null || string.IsNullOrWhiteSpace(e.View.StyleId))
                    return;

                e.NativeView.ContentDescription = e.View.StyleId;
            };
            _storage.GoogleServicesInstalled = TestIfGooglePlayServicesIsInstalled();

            // The handler accepts a server certificate only when the TLS check reported no policy
            // errors, and it applies to requests that go through ServicePointManager.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

            Xamarin.FormsMaps.Init(this, bundle);
            // The toolbar and tab layouts are set before LoadApplication so that the Forms pages
            // use them.
            ToolbarResource = Resource.Layout.toolbar;
            TabLayoutResource = Resource.Layout.tabs;

            GpsConfigCollection_Android.Init();

            LoadApplication(new App());
            // OnStart and OnResume also set this flag, while OnPause and OnDestroy clear it.
            _storage.AppOpened = true;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        protected override void OnPause()
        {
            base.OnPause();
            _storage.AppOpened = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _storage.AppOpened = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _storage.AppOpened = true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            _storage.AppOpened = true;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private bool TestIfGooglePlayServicesIsInstalled()
        {
            // Any result other than ConnectionResult.Success, such as a missing or outdated
            // service, counts as not installed.
            int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (queryResult == ConnectionResult.Success)
                return true;

            return false;
        }

        private void FixGoogleMapBug()
        {
            try
            {
                // The flag makes the deletion run only once; if an exception is thrown, the flag
                // stays false and the next launch tries again.
                if (!_storage.GoogleBug154855417Fixed)
                {
                    var path = new Java.IO.File(FileSystem.AppDataDirectory, "ZoomTables.data");
                    // Java's File.delete returns false when the file is absent instead of
                    // throwing, so a missing file does not stop the sequence.
                    path.Delete();
                    Java.IO.File path1 = new Java.IO.File(FileSystem.AppDataDirectory, "SavedClientParameters.data.cs");
                    path1.Delete();

                    Java.IO.File path2 = new Java.IO.File(FileSystem.AppDataDirectory, "DATA_ServerControlledParametersManager.data.v1.com.lanrino");
                    path2.Delete();

                    _storage.GoogleBug154855417Fixed = true;

                    AnalyticsHelper.LogEvent("GoogleBug154855417  - Successfully applied hotfix!");
                }
            }
            catch (Exception ex)
            {
                AnalyticsHelper.LogEvent("GoogleBug154855417 - Failed to apply hotfix!");
                AnalyticsHelper.LogException(ex);
            }
        }

        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Only the top page is checked, by its runtime type name; if it has a
                // BackButtonAction, that action runs and false is returned without the base
                // handling.
                if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault().GetType().Name.Equals("VoiceMessagePage"))
                {
                    var p = (CustomContentPage)Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                    if (p != null && p.BackButtonAction != null)
                    {
                        p?.BackButtonAction();
                        return false;
                    }
                }
                return base.OnOptionsItemSelected(item);
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            CustomContentPage p = null;

            // For VoiceMessagePage, base.OnBackPressed is never called, so the page's
            // BackButtonAction decides what happens, and if the page has none, the press does
            // nothing.
            if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault().GetType().Name.Equals("VoiceMessagePage"))
            {
                p = (CustomContentPage)Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            }
            else
            {
                base.OnBackPressed();
            }

            if (p != null && p.BackButtonAction != null)
            {
                p?.BackButtonAction();
            }
        }
    }
}
