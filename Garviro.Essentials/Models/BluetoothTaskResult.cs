/*
 * Outcome of a Bluetooth operation: the parameterless constructor means success, the Exception one
 * means failure, and the generic form adds a result value.
 */
using System;

namespace Garviro.Essentials.Models
{
    public class BluetoothTaskResult : IBluetoothTaskResult
    {
        public BluetoothTaskResult()
        {
        }

        public BluetoothTaskResult(Exception error)
        {
            Error = error;
            // Message is null when no error is given, and HasError is then false.
            Message = error?.Message;
        }

        public string Message { get; }

        public bool HasError => Error != null;

        public Exception Error { get; }
    }

    public class BluetoothTaskResult<T> : BluetoothTaskResult, IBluetoothTaskResult<T>
    {
        public BluetoothTaskResult(T result)
        {
            Result = result;
        }

        public BluetoothTaskResult(Exception error) : base(error)
        {
        }

        public T Result { get; }
    }
}
