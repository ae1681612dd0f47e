/*
 * Reports a push-notification call's outcome as a message, an error flag and an exception, with no
 * result value.
 */
using System;

namespace Garviro.Essentials.Models
{
    public interface IPushNotificationsTaskResult
    {
        string Message { get; }

        bool HasError { get; }

        Exception Error { get; }
    }
}
