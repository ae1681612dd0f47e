/*
 * Describes a Bluetooth call's outcome as a message, an error flag and an exception; the generic
 * form adds a typed Result.
 */
using System;

namespace Garviro.Essentials.Models
{
    public interface IBluetoothTaskResult
    {
        string Message { get; }

        bool HasError { get; }

        Exception Error { get; }
    }

    public interface IBluetoothTaskResult<T> : IBluetoothTaskResult
    {
        T Result { get; }
    }
}
