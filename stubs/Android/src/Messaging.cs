// Stands in for Xamarin.Firebase.Messaging (FirebaseMessagingService, RemoteMessage) and for
// Xamarin.Azure.NotificationHubs.Android (WindowsAzure.Messaging.NotificationHub). A push the host
// feeds (DeviceFeed.FeedPush) reaches the app's messaging service the way Firebase delivers it;
// hub registrations are kept in memory so they can be listed, since no hub is reachable here, and
// each one made or removed is reported as the device's.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        internal const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        internal const string TokenExtra = "com.google.firebase.messaging.token";

        /// <summary>
        /// Each intent leads to exactly one callback and then StopSelf.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;

        /// <summary>
        /// An intent carrying a token reports a new token; any other carries a message whose data
        /// are the intent's string extras.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            string token = intent.GetStringExtra(TokenExtra);
            if (token != null)
            {
                OnNewToken(token);
            }
            else
            {
                // Only string extras become message data; extras of any other type are dropped.
                OnMessageReceived(new RemoteMessage(intent.ExtraValues
                    .Where(e => e.Value is string)
                    .ToDictionary(e => e.Key, e => (string)e.Value)));
            }
            StopSelf();
            return StartCommandResult.NotSticky;
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        internal Registration(string hubName, string pnsHandle, string[] tags)
        {
            HubName = hubName;
            PNSHandle = pnsHandle;
            Tags = tags;
        }

        public string HubName { get; }
        public string PNSHandle { get; }
        public string[] Tags { get; }
    }

    public class TemplateRegistration : Registration
    {
        internal TemplateRegistration(string hubName, string pnsHandle, string templateName, string bodyTemplate, string[] tags)
            : base(hubName, pnsHandle, tags)
        {
            TemplateName = templateName;
            BodyTemplate = bodyTemplate;
        }

        public string TemplateName { get; }
        public string BodyTemplate { get; }
    }

    public class NotificationHub : Java.Lang.Object
    {
        private static readonly List<Registration> s_registrations = new List<Registration>();
        private readonly string _hubName;

        /// <summary>
        /// The connection string and context are ignored. Registrations live in a static in-memory
        /// list shared by every hub object and never reach a real hub.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            _hubName = notificationHubPath;
        }

        /// <summary>
        /// Every registration made on this device, across hubs.
        /// </summary>
        public static IReadOnlyList<Registration> Registrations
        {
            get
            {
                lock (s_registrations)
                {
                    return s_registrations.ToList();
                }
            }
        }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            var registration = new Registration(_hubName, pnsHandle, tags);
            lock (s_registrations)
            {
                s_registrations.Add(registration);
            }
            Android.DeviceFeed.Report("push", $"registered with {_hubName} for {string.Join(", ", tags)}");
            return registration;
        }

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
        {
            var registration = new TemplateRegistration(_hubName, pnsHandle, templateName, template, tags);
            lock (s_registrations)
            {
                s_registrations.Add(registration);
            }
            Android.DeviceFeed.Report("push", $"registered template {templateName} with {_hubName} for {string.Join(", ", tags)}");
            return registration;
        }

        public void UnregisterAll(string pnsHandle)
        {
            int removed;
            lock (s_registrations)
            {
                removed = s_registrations.RemoveAll(r => r.HubName == _hubName && r.PNSHandle == pnsHandle);
            }
            if (removed > 0)
            {
                Android.DeviceFeed.Report("push", $"unregistered from {_hubName}");
            }
        }
    }
}
