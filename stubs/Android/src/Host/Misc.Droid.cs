// Stands in for the rest of Mono.Android the app's Android projects call: date and time formats
// (Android.Text.Format, Java.Text, Java.Util), telephony states, views and widgets as far as the
// renderers touch them, the input method manager, graphics, the location manager, Android.Runtime
// helpers, Google Play availability, URIs, audio attributes, the elapsed-time clock, the
// framework's resource ids, and AndroidX NotificationCompat's builder.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long milliseconds)
        {
            Time = milliseconds;
        }

        public long Time { get; }

        internal DateTime Local => DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;
    }

    /// <summary>
    /// The device's language and region follow the host's culture (en_US when it has none).
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        private readonly string _name;

        private Locale(string name)
        {
            _name = name;
        }

        public static Locale Default => new Locale(string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? "en_US" : CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        public override string ToString() => _name;
    }
}

namespace Java.Text
{
    public class DateFormat : Java.Lang.Object
    {
        private readonly string _pattern;

        internal DateFormat(string pattern)
        {
            _pattern = pattern;
        }

        public string Format(Java.Util.Date date) => date.Local.ToString(_pattern, CultureInfo.CurrentCulture);
    }
}

namespace Android.Text.Format
{
    /// <summary>
    /// The device's short date format and its 12/24-hour time format, from its culture.
    /// </summary>
    public static class DateFormat
    {
        public static Java.Text.DateFormat GetDateFormat(Context context) => new Java.Text.DateFormat(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);

        public static Java.Text.DateFormat GetTimeFormat(Context context) => new Java.Text.DateFormat(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public const string ActionPhoneStateChanged = "android.intent.action.PHONE_STATE";
        public const string ExtraState = "state";
        public const string ExtraStateIdle = "IDLE";
        public const string ExtraStateOffhook = "OFFHOOK";
        public const string ExtraStateRinging = "RINGING";
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string ContentDescription { get; set; }

        /// <summary>
        /// Each view gets its own token from the moment it is built, whereas Android gives a null
        /// token until the view is attached and shares it across the window.
        /// </summary>
        public IBinder WindowToken { get; } = new Binder();

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<ViewDetachedFromWindowEventArgs> ViewDetachedFromWindow;

        /// <summary>
        /// This always allows the touch, whereas Android returns false when touch filtering is on
        /// and the window is obscured.
        /// </summary>
        public virtual bool OnFilterTouchEventForSecurity(MotionEvent e) => true;

        /// <summary>
        /// The color is dropped; nothing is drawn.
        /// </summary>
        public void SetBackgroundColor(Android.Graphics.Color color)
        {
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class ViewDetachedFromWindowEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// No keyboard is shown or hidden here; the call always reports true.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public void SetTextColor(Android.Graphics.Color color)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B, byte A)
    {
        public static Color White => new Color(255, 255, 255, 255);

        public static Color Black => new Color(0, 0, 0, 255);
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        /// <summary>
        /// The location providers switched on in the device's settings.
        /// </summary>
        public static ISet<string> EnabledProviders { get; } = new HashSet<string> { GpsProvider, "network", "fused" };

        public bool IsProviderEnabled(string provider) => EnabledProviders.Contains(provider);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        /// <summary>
        /// This is a plain C# cast that throws InvalidCastException on a mismatch, whereas
        /// Mono.Android's JavaCast can wrap the same Java object in a new peer of type T.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : Java.Lang.Object => (T)instance;
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Library resource ids need no fixing up here: every id is the app's own.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>
    /// Google Play services are the Android.Gms stand-ins of this device, so they are there.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Android.Provider
{
    /// <summary>
    /// The app imports this namespace and uses none of it.
    /// </summary>
    public static class Settings
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Media
{
    public enum AudioContentType
    {
        Unknown = 0,
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Alarm = 4
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The content type and usage are ignored, so every built AudioAttributes is the same
            /// empty object, unlike Android, which keeps both.
            /// </summary>
            public Builder SetContentType(AudioContentType contentType) => this;

            public Builder SetUsage(AudioUsageKind usage) => this;

            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}

namespace Android.OS
{
    public static class SystemClock
    {
        /// <summary>
        /// Milliseconds since the device (the host's machine) booted.
        /// </summary>
        public static long ElapsedRealtime() => Environment.TickCount64;
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace AndroidX.Core.App
{
    public static partial class NotificationCompat
    {
        public const int PriorityHigh = 1;
        public const int VisibilityPublic = 1;

        public partial class Builder
        {
            public new Builder SetContentTitle(string title) => Set(() => base.SetContentTitle(title));

            public new Builder SetContentText(string text) => Set(() => base.SetContentText(text));

            /// <summary>
            /// The icon, auto-cancel, ongoing flag and every setter below are ignored; only the
            /// title and text reach the built notification. Android needs a small icon for a
            /// notification to be shown.
            /// </summary>
            public new Builder SetSmallIcon(int icon) => this;

            public new Builder SetAutoCancel(bool autoCancel) => this;

            public new Builder SetOngoing(bool ongoing) => this;

            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;

            public Builder SetPriority(int priority) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Builder SetDeleteIntent(PendingIntent intent) => this;

            public Builder SetVisibility(int visibility) => this;

            public Builder SetVibrate(long[] pattern) => this;

            public Builder SetSound(Android.Net.Uri sound) => this;

            public Builder SetDefaults(int defaults) => this;

            private Builder Set(Action change)
            {
                change();
                return this;
            }
        }
    }
}
