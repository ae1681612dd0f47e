using System;
using Garviro.Essentials.Enums;
using Garviro.Essentials.Models;
using Plugin.Abstractions.Model;

namespace Garviro.Essentials.Events
{
    public class BluetoothEventArgs : EventArgs
    {
        public BluetoothEventArgs(BluetoothDeviceMetadata device)
        {
            Device = device;
        }

        public BluetoothDeviceMetadata Device { get; }
    }

    public class BluetoothDeviceEventArgs : EventArgs
    {
        public BluetoothDeviceEventArgs(IBluetoothDevice device)
        {
            Device = device;
        }

        public IBluetoothDevice Device { get; }
    }

    /// <summary>
    /// A button press carries the device it came from; a Bluetooth state change carries its new
    /// state as Value.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(IBluetoothDevice device, ActionType actionName)
        {
            Device = device;
            DeviceName = device?.Device?.Name;
            ActionName = actionName;
        }

        public ActionEventArgs(ActionType actionName, string value)
        {
            ActionName = actionName;
            Value = value;
        }

        public IBluetoothDevice Device { get; }
        public string DeviceName { get; }
        public ActionType ActionName { get; }
        public string Value { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string source, Exception error)
        {
            Source = source;
            Error = error;
        }

        public string Source { get; }
        public Exception Error { get; }
    }
}
