// Stands in for Mono.Android's Android.App: the application, activities, services and their
// manifest attributes, and notifications. SystemServer plays the part of the device's system
// server: it creates services and receivers from their classes and runs their lifecycle on the
// main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Lifecycle requests are posted to the main looper, so a service's OnCreate, OnStartCommand or
    /// OnBind runs only after StartService or BindService has returned. Each service class has one
    /// instance in a static table, and DestroyIfUnused ends it only when it is neither started nor
    /// bound. Manifest lookups scan the loaded assemblies by reflection on every call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2
    }

    public class Application : Context
    {
        private static readonly Application s_context = new Application();
        private readonly Resources _resources = new Resources();

        public static Context Context => s_context;

        public override string PackageName => DeviceFeed.PackageName;

        public override Context ApplicationContext => this;

        public override Resources Resources => _resources;
    }

    public partial class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; internal set; }

        /// <summary>
        /// Closes the activity: it leaves the activity stack and is destroyed on the main thread.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
            DeviceHost.Finish(this);
        }

        protected virtual void OnDestroy()
        {
        }
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent) => false;

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            DeviceFeed.Report("foreground", $"{GetType().Name} #{id}: {notification}");
        }

        /// <summary>
        /// The body is empty and removeNotification is ignored, whereas Android ends the foreground
        /// state and removes the notification when asked.
        /// </summary>
        public void StopForeground(bool removeNotification)
        {
        }

        public void StopSelf() => SystemServer.StopSelf(GetType());
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public partial class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string ChannelId { get; internal set; }

        public override string ToString() => $"{Title}: {Text}";

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// These three ignore their argument, unlike Android, which stores the flag or icon in
            /// the notification.
            /// </summary>
            public Builder SetOngoing(bool ongoing) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Notification Build() => _notification;
        }
    }

    public partial class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                // A channel whose id is already known is left unchanged, whereas Android updates
                // an existing channel's name and description.
                _channels.TryAdd(channel.Id, channel);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
            {
                return _channels.TryGetValue(channelId, out NotificationChannel channel) ? channel : null;
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (_shown)
            {
                _shown[id] = notification;
            }
            // The channel tells how it alerts (the alert channel sounds an alarm).
            DeviceFeed.Report("notification", $"#{id} {notification} [{GetNotificationChannel(notification.ChannelId ?? string.Empty)?.Name}]");
        }

        public void Cancel(int id)
        {
            lock (_shown)
            {
                _shown.Remove(id);
            }
        }
    }

    /// <summary>
    /// Keeps the running services, bindings, registered receivers and system services, and runs
    /// every lifecycle call on the main thread, after the call that asked for it has returned.
    /// </summary>
    internal static class SystemServer
    {
        private static readonly Dictionary<Type, Service> s_services = new Dictionary<Type, Service>();
        private static readonly HashSet<Type> s_started = new HashSet<Type>();
        private static readonly Dictionary<Type, IBinder> s_binders = new Dictionary<Type, IBinder>();
        private static readonly Dictionary<IServiceConnection, Type> s_bindings = new Dictionary<IServiceConnection, Type>();
        private static readonly Dictionary<BroadcastReceiver, IntentFilter> s_receivers = new Dictionary<BroadcastReceiver, IntentFilter>();
        private static readonly Dictionary<string, Java.Lang.Object> s_systemServices = new Dictionary<string, Java.Lang.Object>();
        private static int s_startId;

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (s_systemServices)
            {
                if (!s_systemServices.TryGetValue(name, out Java.Lang.Object service))
                {
                    service = name switch
                    {
                        Context.NotificationService => new NotificationManager(),
                        Context.AlarmService => new AlarmManager(),
                        Context.ActivityService => new ActivityManager(),
                        Context.LocationService => new Android.Locations.LocationManager(),
                        Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        _ => null
                    };
                    s_systemServices[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// A service is found by its [IntentFilter] action as well as by class, whereas current
        /// Android throws for an implicit service intent.
        /// </summary>
        internal static ComponentName StartService(Intent intent)
        {
            Type type = Resolve<Service>(intent).FirstOrDefault();
            if (type == null)
            {
                return null;
            }
            OnMain(() =>
            {
                Service service = GetOrCreate(type);
                s_started.Add(type);
                service.OnStartCommand(intent, StartCommandFlags.None, ++s_startId);
            });
            return new ComponentName(type);
        }

        internal static bool StopService(Intent intent)
        {
            Type type = Resolve<Service>(intent).FirstOrDefault();
            if (type != null)
            {
                StopSelf(type);
            }
            // True whenever a service class matches, even if none is running, whereas Android
            // returns true only when it stopped a running service.
            return type != null;
        }

        internal static void StopSelf(Type type)
        {
            OnMain(() =>
            {
                s_started.Remove(type);
                DestroyIfUnused(type);
            });
        }

        internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
        {
            Type type = Resolve<Service>(intent).FirstOrDefault();
            if (type == null)
            {
                return false;
            }
            OnMain(() =>
            {
                if (!s_services.ContainsKey(type) && !flags.HasFlag(Bind.AutoCreate))
                {
                    return;
                }
                Service service = GetOrCreate(type);
                if (!s_binders.TryGetValue(type, out IBinder binder))
                {
                    binder = service.OnBind(intent);
                    s_binders[type] = binder;
                }
                s_bindings[connection] = type;
                if (binder != null)
                {
                    connection.OnServiceConnected(new ComponentName(type), binder);
                }
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection connection)
        {
            OnMain(() =>
            {
                // A connection that was never bound is ignored here, whereas Android throws
                // IllegalArgumentException.
                if (s_bindings.Remove(connection, out Type type) && !s_bindings.ContainsValue(type))
                {
                    // OnUnbind gets null, not the intent that bound the service as Android passes.
                    s_services[type].OnUnbind(null);
                    s_binders.Remove(type);
                    DestroyIfUnused(type);
                }
            });
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receivers)
            {
                s_receivers[receiver] = filter;
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_receivers)
            {
                s_receivers.Remove(receiver);
            }
        }

        /// <summary>
        /// An explicit intent goes to its receiver class only; an action goes to every receiver
        /// registered for it and to every declared receiver whose [IntentFilter] names it.
        /// </summary>
        internal static void SendBroadcast(Context sender, Intent intent)
        {
            OnMain(() =>
            {
                List<BroadcastReceiver> targets;
                lock (s_receivers)
                {
                    targets = intent.Component != null
                        ? new List<BroadcastReceiver>()
                        : s_receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
                }
                // Declared receivers also get implicit actions, whereas current Android no longer
                // delivers most implicit broadcasts to manifest receivers; Enabled and Exported
                // are ignored too.
                targets.AddRange(Resolve<BroadcastReceiver>(intent).Select(t => (BroadcastReceiver)Activator.CreateInstance(t, true)));
                foreach (BroadcastReceiver receiver in targets)
                {
                    receiver.OnReceive(Application.Context, intent);
                }
            });
        }

        private static Service GetOrCreate(Type type)
        {
            if (!s_services.TryGetValue(type, out Service service))
            {
                service = (Service)Activator.CreateInstance(type, true);
                s_services[type] = service;
                service.OnCreate();
            }
            return service;
        }

        private static void DestroyIfUnused(Type type)
        {
            if (s_services.TryGetValue(type, out Service service) && !s_started.Contains(type) && !s_bindings.ContainsValue(type))
            {
                s_services.Remove(type);
                s_binders.Remove(type);
                service.OnDestroy();
            }
        }

        private static IEnumerable<Type> Resolve<T>(Intent intent)
        {
            if (intent.Component != null)
            {
                return typeof(T).IsAssignableFrom(intent.Component.Type) ? new[] { intent.Component.Type } : Array.Empty<Type>();
            }
            return Declared<T>().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
        }

        /// <summary>
        /// The app's manifest: every [Service] or [BroadcastReceiver] class in the loaded
        /// assemblies that build on this one.
        /// </summary>
        private static IEnumerable<Type> Declared<T>()
        {
            Type marker = typeof(T) == typeof(Service) ? typeof(ServiceAttribute) : typeof(BroadcastReceiverAttribute);
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(Context).Assembly.GetName().Name))
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        return ex.Types.Where(t => t != null).ToArray();
                    }
                })
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(marker, false));
        }

        private static void OnMain(Action action) => Looper.MainLooper.Post(action);
    }
}
