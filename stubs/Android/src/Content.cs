// Stands in for Mono.Android's Android.Content: contexts, intents with extras, intent filters,
// broadcast receivers and service connections. A context hands its requests to the device
// (Android.App.SystemServer), which runs them on the main thread as Android does.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>
    /// Every service, broadcast and receiver call on any context goes straight to SystemServer, so
    /// all contexts share one device state.
    /// </summary>
    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1
    }

    public partial class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string LocationService = "location";

        public virtual string PackageName => Application.Context.PackageName;

        public virtual Context ApplicationContext => Application.Context;

        public virtual Resources Resources => Application.Context.Resources;

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServer.GetSystemService(name);

        public virtual ComponentName StartService(Intent service) => SystemServer.StartService(service);

        public virtual bool StopService(Intent name) => SystemServer.StopService(name);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => SystemServer.BindService(service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => SystemServer.UnbindService(conn);

        public virtual void SendBroadcast(Intent intent) => SystemServer.SendBroadcast(this, intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            SystemServer.RegisterReceiver(receiver, filter);
            // Always null, whereas Android returns the matching sticky broadcast, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => SystemServer.UnregisterReceiver(receiver);
    }

    public partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(type);
        }

        public string Action { get; set; }

        public ComponentName Component { get; set; }

        internal IDictionary<string, object> ExtraValues => _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, double value) => Put(name, value);

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out object v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out object v) && v is int i ? i : defaultValue;

        public long GetLongExtra(string name, long defaultValue) => _extras.TryGetValue(name, out object v) && v is long l ? l : defaultValue;

        public double GetDoubleExtra(string name, double defaultValue) => _extras.TryGetValue(name, out object v) && v is double d ? d : defaultValue;

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Resource ids are handed out on first lookup and stay the same for the life of the process.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            lock (_ids)
            {
                string key = $"{defPackage}:{defType}/{name}";
                // Any name gets a fresh id, never 0, whereas Android returns 0 for a resource that
                // does not exist.
                if (!_ids.TryGetValue(key, out int id))
                {
                    id = 0x7f000001 + _ids.Count;
                    _ids[key] = id;
                }
                return id;
            }
        }
    }
}
