using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Plugin.Abstractions.Model
{
    /// <summary>
    /// This class represents information about Bluetooth Device.
    /// </summary>
    public class BluetoothDeviceMetadata : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ConnectionStatus, so the setter can compare against the current value
        /// before notifying.
        /// </summary>
        private bool _connectionStatus;
        private double _batteryLevel = double.NaN;

        /// <summary>
        /// Device name.
        /// </summary>
        [JsonProperty]
        public string Name { get; }

        /// <summary>
        /// Battery level of the device in % between 0 meaning empty and 1 meaning full. If the device doesn't
        /// report battery information the value will be NaN.
        /// </summary>
        [JsonProperty]
        public double BatteryLevel
        {
            get => _batteryLevel;
            set
            {
                _batteryLevel = value;
                NotifyPropertyChanged(nameof(BatteryLevel));
            }
        }

        /// <summary>
        /// Device unique identifier.
        /// </summary>
        [JsonProperty]
        public Guid Id { get; }

        /// <summary>
        /// Device type.
        /// </summary>
        [JsonProperty]
        public Type DeviceType { get; }

        /// <summary>
        /// True if the device comes from storage and false if it came from regular discovery process.
        /// </summary>
        [JsonProperty]
        public bool IsSaved { get; set; }

        /// <summary>
        /// <see cref="Garviro.Essentials.Models.IBluetoothDevice"/>
        /// </summary>
        [JsonIgnore]
        public Garviro.Essentials.Models.IBluetoothDevice BluetoothDevice { get; set; } = default;

        /// <summary>
        /// Device instance, if the device is connected then the BluetoothDeviceMetadata.Device.State
        /// will be set to DeviceState.Connected.
        /// </summary>
        [JsonIgnore]
        public Plugin.BLE.Abstractions.Contracts.IDevice Device { get; set; } = default;
        /// <summary>
        /// Runtime-only, like Device and BluetoothDevice: it is left out of JSON, so a deserialized
        /// instance starts with it null.
        /// </summary>
        [JsonIgnore]
        public System.Threading.CancellationTokenSource ConnectionCancellationTokenSource { get; set; } = default;


        /// <summary>
        /// Connection status of the device. Raises <see cref="PropertyChanged"/> whenever the value changes.
        /// </summary>
        public bool ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                // Assigning the value it already holds raises nothing, so setting true twice
                // produces a single PropertyChanged.
                if (value != _connectionStatus)
                {
                    _connectionStatus = value;
                    NotifyPropertyChanged(nameof(ConnectionStatus));
                }
            }
        }

        /// <summary>
        /// Event fires when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initialize the device.
        /// </summary>
        /// <param name="id">Id of the device to create.</param>
        /// <param name="name">Name of the device to create.</param>
        /// <param name="deviceType">Type of device to create.</param>
        public BluetoothDeviceMetadata(Guid id, string name, Type deviceType)
        {
            // Id, Name and DeviceType are get-only, so this is the only place they are set and
            // they never change afterwards.
            Id = id;
            Name = name;
            DeviceType = deviceType;
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; the setter passes
        /// nameof explicitly, so the name stays right if the call moves.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers this does nothing; the sender is always this instance.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
