// Stands in for Mono.Android's Android.Content parts the app's activities use: more system
// service names, starting activities, activity flags, parcelable extras, and Android.Content.PM's
// manifest enums.
using System;
using Android.App;

namespace Android.Content
{
    public partial class Context
    {
        public const string ActivityService = "activity";
        public const string InputMethodService = "input_method";

        public virtual void StartActivity(Intent intent) => DeviceHost.Start(intent);
    }

    public partial class ComponentName
    {
        public string PackageName => Application.Context.PackageName;
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456
    }

    public static class IntentExtensions
    {
        /// <summary>
        /// The device runs one task, so a flag changes nothing here.
        /// </summary>
        public static Intent SetFlags(this Intent intent, ActivityFlags flags) => intent;

        public static Intent PutExtra(this Intent intent, string name, Java.Lang.Object value)
        {
            intent.ExtraValues[name] = value;
            return intent;
        }

        public static Java.Lang.Object GetParcelableExtra(this Intent intent, string name) =>
            intent.ExtraValues.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
