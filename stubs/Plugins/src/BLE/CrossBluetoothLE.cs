// Stands in for Plugin.BLE's Android implementation: the adapter scans, connects to and reads the
// peripherals the host puts in range (DeviceFeed.AddBlePeripheral), and passes on their
// notifications and connection losses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal sealed class BluetoothLE : IBluetoothLE
    {
        public BluetoothLE()
        {
            DeviceFeed.BluetoothChanged += on => StateChanged?.Invoke(this, new BluetoothStateChangedArgs(State));
        }

        /// <summary>
        /// State here is only ever On or Off, and IsAvailable is always true, whereas Plugin.BLE
        /// can also report Unknown, Unavailable, Unauthorized, TurningOn and TurningOff, and gives
        /// IsAvailable false when the state is Unavailable.
        /// </summary>
        public BluetoothState State => DeviceFeed.BluetoothOn ? BluetoothState.On : BluetoothState.Off;

        public bool IsAvailable => true;

        public bool IsOn => DeviceFeed.BluetoothOn;

        public IAdapter Adapter { get; } = new Adapter();

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    internal sealed class Adapter : IAdapter
    {
        private const int ScanTimeout = 10000;
        private readonly Dictionary<Guid, Device> _devices = new Dictionary<Guid, Device>();
        private CancellationTokenSource _scan;
        private Func<IDevice, bool> _filter;

        public Adapter()
        {
            DeviceFeed.BlePeripheralAdded += peripheral =>
            {
                if (IsScanning)
                {
                    Discover(peripheral);
                }
            };
        }

        public bool IsScanning { get; private set; }

        public ScanMode ScanMode { get; set; }

        public IReadOnlyList<IDevice> ConnectedDevices => DevicesFor(DeviceFeed.BlePeripherals.Where(p => p.Connected)).ToList();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceConnectionLost;

        /// <summary>
        /// Reports the peripherals in range, then those that come into range, until the timeout
        /// or a stop.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (!DeviceFeed.BluetoothOn)
            {
                throw new InvalidOperationException("Bluetooth is off.");
            }
            // A call made while a scan runs replaces the token source and filter and starts a
            // second scan, whereas Plugin.BLE returns at once when it is already scanning;
            // allowDuplicatesKey is ignored here, so a peripheral is not reported again for
            // repeated advertisements.
            _scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _filter = deviceFilter;
            IsScanning = true;
            try
            {
                foreach (BlePeripheral peripheral in DeviceFeed.BlePeripherals)
                {
                    Discover(peripheral);
                }
                await Task.Delay(ScanTimeout, _scan.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                IsScanning = false;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            _scan?.Cancel();
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            BlePeripheral peripheral = ((Device)device).Peripheral;
            if (!DeviceFeed.BluetoothOn || !peripheral.InRange)
            {
                throw new DeviceConnectionException(device.Id, device.Name, $"{device.Name} is not in range.");
            }
            peripheral.Connected = true;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default)
        {
            BlePeripheral peripheral = DeviceFeed.BlePeripherals.FirstOrDefault(p => p.Id == deviceGuid)
                ?? throw new DeviceConnectionException(deviceGuid, null, $"{deviceGuid} is not in range.");
            IDevice device = DevicesFor(new[] { peripheral }).First();
            await ConnectToDeviceAsync(device, cancellationToken);
            return device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((Device)device).Peripheral.Connected = false;
            return Task.CompletedTask;
        }

        private void Discover(BlePeripheral peripheral)
        {
            IDevice device = DevicesFor(new[] { peripheral }).First();
            if (peripheral.InRange && (_filter == null || _filter(device)))
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
        }

        private IEnumerable<Device> DevicesFor(IEnumerable<BlePeripheral> peripherals)
        {
            lock (_devices)
            {
                return peripherals.Select(p =>
                {
                    if (!_devices.TryGetValue(p.Id, out Device device))
                    {
                        device = new Device(p);
                        p.ConnectionLost += _ => DeviceConnectionLost?.Invoke(this, new DeviceEventArgs { Device = device });
                        _devices[p.Id] = device;
                    }
                    return device;
                }).ToList();
            }
        }
    }

    internal sealed class Device : IDevice
    {
        public Device(BlePeripheral peripheral)
        {
            Peripheral = peripheral;
        }

        public BlePeripheral Peripheral { get; }

        public Guid Id => Peripheral.Id;

        public string Name => Peripheral.Name;

        public DeviceState State => Peripheral.Connected ? DeviceState.Connected : DeviceState.Disconnected;

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default) =>
            Task.FromResult<IService>(Peripheral.HasService(id) ? new Service(this, id) : null);
    }

    internal sealed class Service : IService
    {
        public Service(Device device, Guid id)
        {
            Device = device;
            Id = id;
        }

        public Guid Id { get; }

        public IDevice Device { get; }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic>(((Device)Device).Peripheral.HasCharacteristic(Id, id) ? new Characteristic(this, id) : null);
    }

    internal sealed class Characteristic : ICharacteristic
    {
        private readonly Action<Guid, Guid, byte[]> _notified;

        public Characteristic(Service service, Guid id)
        {
            Service = service;
            Id = id;
            _notified = (s, c, value) =>
            {
                if (s == Service.Id && c == Id)
                {
                    Value = value;
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                }
            };
        }

        public Guid Id { get; }

        public byte[] Value { get; private set; }

        public IService Service { get; }

        private BlePeripheral Peripheral => ((Device)Service.Device).Peripheral;

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            if (!Peripheral.Connected)
            {
                throw new CharacteristicReadException($"{Peripheral.Name} is not connected.");
            }
            Value = Peripheral.Read(Service.Id, Id);
            return Task.FromResult(Value);
        }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            Peripheral.Write(Service.Id, Id, data);
            return Task.FromResult(Peripheral.Connected);
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            Peripheral.ValueChanged -= _notified;
            Peripheral.ValueChanged += _notified;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            Peripheral.ValueChanged -= _notified;
            return Task.CompletedTask;
        }
    }
}
