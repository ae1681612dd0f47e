/*
 * Event argument holding a received push notification's content as string keys and values; the
 * dictionary is kept as given, not copied.
 */
using System;
using System.Collections.Generic;

namespace Garviro.Essentials.Events
{
    public class PushNotificationEventArgs : EventArgs
    {
        public PushNotificationEventArgs(IDictionary<string, string> pushNotificationContent)
        {
            PushNotificationContent = pushNotificationContent;
        }

        public IDictionary<string, string> PushNotificationContent { get; }
    }
}
