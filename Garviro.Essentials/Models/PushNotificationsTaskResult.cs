/*
 * Outcome of a push notification operation: success when built without an exception, otherwise the
 * exception and its message are kept.
 */
using System;

namespace Garviro.Essentials.Models
{
    public class PushNotificationsTaskResult : IPushNotificationsTaskResult
    {
        public PushNotificationsTaskResult()
        {
        }

        public PushNotificationsTaskResult(Exception error)
        {
            Error = error;
            Message = error?.Message;
        }

        public string Message { get; }

        public bool HasError => Error != null;

        public Exception Error { get; }
    }
}
