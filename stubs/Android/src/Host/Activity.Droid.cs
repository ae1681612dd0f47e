// Stands in for Mono.Android's activity side of Android.App: the [Activity] attribute, the activity
// lifecycle, pending intents, the alarm manager and the activity manager. DeviceHost plays the part
// of the device's activity manager and alarm clock; the host program drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// DeviceHost posts every lifecycle step to the main looper and keeps the activity stack, whose
    /// last entry is the top; only that top is resumed, and only while the app is in the
    /// foreground. AlarmManager keeps one process-wide list that a one-second timer checks, and a
    /// due PendingIntent either sends a broadcast or starts an activity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public partial class Activity
    {
        internal bool Resumed { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>
        /// Back always finishes here, whereas recent Android moves a root launcher activity to the
        /// back instead of finishing it.
        /// </summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// OnCreate always gets a null bundle, whereas Android passes the saved state when it
        /// recreates an activity.
        /// </summary>
        internal void Create() => OnCreate(null);

        internal void Start() => OnStart();

        internal void Resume() => OnResume();

        internal void Pause() => OnPause();

        internal void Destroy()
        {
            OnDestroy();
            IsDestroyed = true;
        }

        internal void NewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
        UpdateCurrent = 134217728
    }

    /// <summary>
    /// Two pending intents are the same when they are of one kind, have one request code and
    /// their intents have the same action and component; extras do not count.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        private readonly bool _activity;
        private readonly int _requestCode;

        private PendingIntent(bool activity, int requestCode, Intent intent)
        {
            _activity = activity;
            _requestCode = requestCode;
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, requestCode, intent);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, requestCode, intent);

        internal bool SameAs(PendingIntent other) =>
            other._activity == _activity && other._requestCode == _requestCode && other.Intent.Action == Intent.Action && other.Intent.Component?.Type == Intent.Component?.Type;

        public void Send()
        {
            if (_activity)
            {
                Application.Context.StartActivity(Intent);
            }
            else
            {
                Application.Context.SendBroadcast(Intent);
            }
        }

        public override string ToString() => $"{(_activity ? "activity" : "broadcast")} #{_requestCode} {Intent.Component?.Type.Name ?? Intent.Action}";
    }

    /// <summary>
    /// Alarms are kept per pending intent (a new one replaces the same old one) and fire when
    /// due; the device checks them every second.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        private static readonly List<Alarm> s_alarms = new List<Alarm>();
        private static readonly System.Threading.Timer s_clock = new System.Threading.Timer(_ => FireDue(false), null, 1000, 1000);

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, 0, operation));

        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Add(new Alarm(type, triggerAtMillis, intervalMillis, operation));

        public void Cancel(PendingIntent operation)
        {
            lock (s_alarms)
            {
                s_alarms.RemoveAll(a => a.Operation.SameAs(operation));
            }
        }

        internal static IReadOnlyList<string> Pending
        {
            get
            {
                lock (s_alarms)
                {
                    return s_alarms.Select(a => $"{a.Operation} in {TimeSpan.FromMilliseconds(Math.Max(0, a.Due - Now(a.Type))):hh\\:mm\\:ss}{(a.Interval > 0 ? " repeating" : "")}").ToList();
                }
            }
        }

        /// <summary>
        /// Fires the due alarms, or all of them at once; a repeating alarm is set again.
        /// </summary>
        internal static int FireDue(bool all)
        {
            List<Alarm> due;
            lock (s_alarms)
            {
                due = s_alarms.Where(a => all || a.Due <= Now(a.Type)).ToList();
                foreach (Alarm alarm in due)
                {
                    s_alarms.Remove(alarm);
                    if (alarm.Interval > 0)
                    {
                        s_alarms.Add(new Alarm(alarm.Type, Now(alarm.Type) + alarm.Interval, alarm.Interval, alarm.Operation));
                    }
                }
            }
            due.ForEach(a => a.Operation.Send());
            return due.Count;
        }

        private static void Add(Alarm alarm)
        {
            lock (s_alarms)
            {
                s_alarms.RemoveAll(a => a.Operation.SameAs(alarm.Operation));
                s_alarms.Add(alarm);
            }
        }

        private static long Now(AlarmType type) =>
            type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : SystemClock.ElapsedRealtime();

        private sealed record Alarm(AlarmType Type, long Due, long Interval, PendingIntent Operation);
    }

    public class ActivityManager : Java.Lang.Object
    {
        public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo> { new RunningAppProcessInfo() };

        /// <summary>
        /// The app's one process, in the foreground while the app is; like most current devices,
        /// it names no reason component.
        /// </summary>
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public ComponentName ImportanceReasonComponent => null;

            public string ProcessName => DeviceFeed.PackageName;

            /// <summary>
            /// Only Foreground or Cached, whereas Android also reports other levels such as visible
            /// or service.
            /// </summary>
            public Importance Importance => DeviceHost.Foreground ? Importance.Foreground : Importance.Cached;
        }
    }

    public enum Importance
    {
        Foreground = 100,
        Cached = 400
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    public partial class NotificationChannel
    {
        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// SetVibrationPattern and SetSound store nothing, unlike Android, which keeps both on the
        /// channel.
        /// </summary>
        public void SetVibrationPattern(long[] pattern)
        {
        }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
        }
    }
}

namespace Android
{
    /// <summary>
    /// The device's activity manager as the host drives it: it launches the app's MainLauncher
    /// activity, keeps the activity stack and runs each activity's lifecycle on the main thread,
    /// and sends the app to the background and back. Not part of any real API.
    /// </summary>
    public static class DeviceHost
    {
        private static readonly List<Android.App.Activity> s_stack = new List<Android.App.Activity>();
        private static bool s_foreground;

        public static Android.App.Activity Top
        {
            get
            {
                lock (s_stack)
                {
                    return s_stack.LastOrDefault();
                }
            }
        }

        public static bool Foreground => s_foreground;

        public static IReadOnlyList<string> Alarms => Android.App.AlarmManager.Pending;

        public static int FireAlarms() => Android.App.AlarmManager.FireDue(true);

        /// <summary>
        /// Loads the app's assemblies beside the host and starts the activity marked
        /// MainLauncher, as the launcher icon does.
        /// </summary>
        public static Type Launch()
        {
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name.Name))
                    {
                        Assembly.Load(name);
                    }
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileNotFoundException || ex is FileLoadException)
                {
                }
            }
            Type launcher = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(DeviceHost).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            s_foreground = true;
            Start(new Intent(Android.App.Application.Context, launcher));
            return launcher;
        }

        internal static void Start(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                Type type = intent.Component.Type;
                Android.App.Activity top = Top;
                if (top != null && top.GetType() == type && type.GetCustomAttribute<Android.App.ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
                {
                    // Android pauses the activity before OnNewIntent and resumes it afterwards;
                    // here OnNewIntent runs with no pause or resume.
                    top.NewIntent(intent);
                    return;
                }
                var activity = (Android.App.Activity)Activator.CreateInstance(type);
                Pause(Top);
                lock (s_stack)
                {
                    s_stack.Add(activity);
                }
                activity.Create();
                if (!activity.IsFinishing)
                {
                    activity.Start();
                    ResumeTop();
                }
                if (top != null && !top.IsFinishing && top.GetType().GetCustomAttribute<Android.App.ActivityAttribute>()?.NoHistory == true)
                {
                    top.Finish();
                }
            });
        }

        internal static void Finish(Android.App.Activity activity)
        {
            Looper.MainLooper.Post(() =>
            {
                bool wasTop = activity == Top;
                lock (s_stack)
                {
                    s_stack.Remove(activity);
                }
                if (activity.IsDestroyed)
                {
                    return;
                }
                Pause(activity);
                activity.Destroy();
                if (wasTop)
                {
                    ResumeTop();
                }
            });
        }

        /// <summary>
        /// The home key: the app goes to the background.
        /// </summary>
        public static void Home() => Looper.MainLooper.Post(() =>
        {
            s_foreground = false;
            Pause(Top);
        });

        /// <summary>
        /// The app's icon again: the activity on top comes back, or the app starts anew.
        /// </summary>
        public static void Open() => Looper.MainLooper.Post(() =>
        {
            s_foreground = true;
            if (Top == null)
            {
                Launch();
                return;
            }
            if (!Top.Resumed)
            {
                // Home only paused the activity, so OnStart runs again with no stop in between,
                // whereas Android stops an activity that leaves the screen and calls OnRestart and
                // OnStart when it returns.
                Top.Start();
                ResumeTop();
            }
        });

        public static void Back() => Looper.MainLooper.Post(() => Top?.OnBackPressed());

        /// <summary>
        /// The user swipes the app away: every activity is paused and destroyed.
        /// </summary>
        public static void Quit() => Looper.MainLooper.Post(() =>
        {
            s_foreground = false;
            while (Top != null)
            {
                Android.App.Activity top = Top;
                lock (s_stack)
                {
                    s_stack.Remove(top);
                }
                Pause(top);
                top.Destroy();
            }
        });

        private static void Pause(Android.App.Activity activity)
        {
            if (activity != null && activity.Resumed)
            {
                activity.Resumed = false;
                activity.Pause();
            }
        }

        private static void ResumeTop()
        {
            Android.App.Activity top = Top;
            if (top != null && s_foreground && !top.Resumed)
            {
                top.Resumed = true;
                top.Resume();
            }
        }
    }
}
