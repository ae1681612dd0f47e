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
    /// A button press carries the name of the device it came from; a Bluetooth state change
    /// carries none.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(IBluetoothDevice device, ActionType actionName)
        {
            DeviceName = device?.Device?.Name;
            ActionName = actionName;
        }

        public ActionEventArgs(ActionType actionName, string value)
        {
            ActionName = actionName;
        }

        public string DeviceName { get; }
        public ActionType ActionName { get; }
    }

    /// <summary>
    /// Nothing subscribes to the error events, so the source and error are not kept.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string source, Exception error)
        {
        }
    }
}
