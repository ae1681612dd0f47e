/*
 * Connects Android Firebase Cloud Messaging to an Azure Notification Hub.
 * InitializeNotificationHub only stores the hub name and connection string in InternalStorage, and
 * the Hub property builds the hub from those stored values the first time it is read. The Firebase
 * service stores each new device token and forwards incoming messages to ProcessNotification,
 * which raises PushNotificationReceived. Registering needs both a stored token and earlier
 * initialization. Registration and unregistration return a PushNotificationsTaskResult that
 * carries any exception instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Garviro.Essentials.Events;
using Garviro.Essentials.Helpers;
using Garviro.Essentials.Models;
using Android.App;

namespace Garviro.Essentials
{
    public static class PushNotifications
    {

        //Push Notifications-------------------------------------
        public static event EventHandler<PushNotificationEventArgs> PushNotificationReceived;
        
        /// <summary>
        /// Built once by the Hub getter and then reused; later calls to InitializeNotificationHub
        /// change only the stored values, not a hub that already exists.
        /// </summary>
        private static WindowsAzure.Messaging.NotificationHub _hub;
        /// <summary>
        /// Passed to PayloadGenerator as the platform key when the template body is built.
        /// </summary>
        private const string ANDROID_PLATFORM_KEY = "data";


        public static void InitializeNotificationHub(string notificationHubName, string listenConnectionString)
        {
            InitializeNotificationHubPlatform(notificationHubName, listenConnectionString);
        }
       
        public static async Task<IPushNotificationsTaskResult> RegisterUserAsync(List<string> categories, List<string> payloadStructure)
        {
            return await RegisterUserPlatformAsync(categories,payloadStructure);
        }
   
        public static async Task<IPushNotificationsTaskResult> UnregisterUserAsync(List<string> categories)
        {
            return await UnregisterUserPlatformAsync(categories);
        }

        //-Package organization helpers 
        public static WindowsAzure.Messaging.NotificationHub Hub
        {
            get
            {
                if (_hub != null)
                {
                    return _hub;
                }

                string listenConnectionString = InternalStorage.ListenConnectionString;
                string notificationHubName = InternalStorage.NotificationHubName;

                // If either value is null or empty, the getter throws; inside the registration
                // methods that exception is caught and returned as a failed result.
                if (string.IsNullOrEmpty(listenConnectionString) || string.IsNullOrEmpty(notificationHubName))
                {
                    throw new InvalidOperationException("Notification Hub has not been initialized properly!");
                }

                _hub = new WindowsAzure.Messaging.NotificationHub(notificationHubName, listenConnectionString, Android.App.Application.Context);
                return _hub;
            }
        }


        //Android Code-------------------------------------
        static void InitializeNotificationHubPlatform(string notificationHubName, string listenConnectionString)
        {
            InternalStorage.NotificationHubName = notificationHubName;
            InternalStorage.ListenConnectionString = listenConnectionString;
        }

        static async Task<IPushNotificationsTaskResult> RegisterUserPlatformAsync(List<string> categories, List<string> payloadStructure)
        {
            try
            {
                //Get the push notification token from the internal storage
                var notificationToken = InternalStorage.PushNotificationsToken;

                // The token only arrives through OnNewToken or StorePushNotificationsToken, so
                // registering before one is stored returns a failed result holding a
                // NullReferenceException, without touching the hub.
                if (string.IsNullOrEmpty(notificationToken))
                {
                    return new PushNotificationsTaskResult(new NullReferenceException("Push Notifications Token handle is null!"));
                }

                return await Task.Run(() =>
                {
                    string token = InternalStorage.PushNotificationsToken;

                    string template = PayloadGenerator.CreatePayloadTemplate(payloadStructure, ANDROID_PLATFORM_KEY);

                    // Clearing every registration for this token first keeps repeated calls from
                    // piling up duplicates. Then one native and one template registration are
                    // added, both tagged with the same categories, e.g. ["news","sports"] tags
                    // both with those two.
                    Hub.UnregisterAll(token);
                    Hub.Register(token, categories.ToArray());
                    Hub.RegisterTemplate(token, PushNotificationsConstants.NOTIFICATION_TEMPLATE_NAME, template, categories.ToArray());
                    
                    Android.Util.Log.Debug("FCM Push Notification", "Android Token registered");

                    return new PushNotificationsTaskResult();
                });
            }
            catch (Exception ex)
            {
               
                // Exceptions thrown inside Task.Run, such as a null categories list at ToArray or
                // the hub not being initialized, come back through the await and are wrapped here.
                return new PushNotificationsTaskResult(ex);
            }
        }

        static async Task<IPushNotificationsTaskResult> UnregisterUserPlatformAsync(List<string> categories)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    string notificationToken = InternalStorage.PushNotificationsToken;

                    // With no stored token there is nothing to remove, and the call still reports
                    // success.
                    if (!string.IsNullOrEmpty(notificationToken))
                    {
                        Hub.UnregisterAll(notificationToken);
                    }

                    return new PushNotificationsTaskResult();
                });
            }
            catch (Exception ex)
            {
                // Hub errors, including an uninitialized hub, end up here as a failed result.
                return new PushNotificationsTaskResult(ex);
            }
        }


        //Push Notification Helpers------------------------------------
        public static void ProcessNotification(Firebase.Messaging.RemoteMessage message)
        {
            // Sender is null because the class is static; nothing happens when there are no
            // subscribers.
            PushNotificationReceived?.Invoke(null, new PushNotificationEventArgs(message.Data));
        }

        public static void StorePushNotificationsToken(string token)
        {
            InternalStorage.PushNotificationsToken = token;
        }
    }


    public class PushNotificationsConstants
    {
        /// <summary>
        /// The name given to the template registration in RegisterUserPlatformAsync.
        /// </summary>
        public const string NOTIFICATION_TEMPLATE_NAME = "DefaultNotificationTemplate";
    }

    /// <summary>
    /// These attributes register the service for Firebase messaging intents. A new token is only
    /// stored here, so it reaches the hub at the next RegisterUserAsync call.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
    {
        public override void OnMessageReceived(Firebase.Messaging.RemoteMessage message)
        {
            PushNotifications.ProcessNotification(message);
        }

        public override void OnNewToken(string token)
        {
            InternalStorage.PushNotificationsToken = token;
        }
    }
}
