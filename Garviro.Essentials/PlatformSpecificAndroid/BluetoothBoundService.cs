/*
 * Runs an Android bound service that keeps the app's Bluetooth LE devices discovered, saved and
 * connected. On bind it hooks the plugin adapter and Bluetooth state events, then starts
 * reconnecting every device held in BluetoothDevicesStorage. Clients call the public BoundService
 * methods through the binder and listen to the events. Two observable collections are the shared
 * state: devices found by scanning that are not yet saved, and the known (saved) devices.
 * UpdateCollections moves an entry between them and persists the known list after every change,
 * while ConnectToDeviceAsync replaces each device's cancellation token source, wires button
 * events, and is reused to retry lost connections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Garviro.Essentials.Database;
using Garviro.Essentials.Enums;
using Garviro.Essentials.Events;
using Garviro.Essentials.Models;
using Plugin.Abstractions.Model;
using System.Threading;

namespace Garviro.Essentials.PlatformSpecificAndroid
{
    [Service(Name = "com.Garviro.Essentials.BluetoothBoundService")]
    internal class BluetoothBoundService : Service
    {
        /// <summary>
        /// Token sources replaced by a newer connection are parked here instead of being disposed
        /// at once; they are disposed only in OnDestroy.
        /// </summary>
        private readonly List<CancellationTokenSource> _cancellationTokenSourcesToDispose = new List<CancellationTokenSource>();

        /// <summary>
        /// Assigned only in OnBind, so every handler and public method below assumes a client has
        /// already bound.
        /// </summary>
        private IBluetoothLE _ble;
        private IAdapter _adapter;

        /// <summary>
        /// Devices found by scanning that pass VALRT.IsVALRT and are not saved; an entry leaves
        /// this list when UpdateCollections files it as saved.
        /// </summary>
        public ObservableCollection<BluetoothDeviceMetadata> BoundServiceDiscoveredDevices { get; } = new ObservableCollection<BluetoothDeviceMetadata>();
        /// <summary>
        /// Saved devices, seeded from BluetoothDevicesStorage by ReconnectDevicesAsync and written
        /// back to it on every UpdateCollections call.
        /// </summary>
        public ObservableCollection<BluetoothDeviceMetadata> BoundServiceKnownDevices { get; } = new ObservableCollection<BluetoothDeviceMetadata>();

        public event EventHandler<BluetoothEventArgs> BoundServiceDeviceDiscovered;
        public event EventHandler<BluetoothEventArgs> BoundServiceDeviceConnected;
        public event EventHandler<BluetoothEventArgs> BoundServiceDeviceConnectionLost;
        public event EventHandler<BluetoothEventArgs> BoundServiceDeviceAdded;
        /// <summary>
        /// Carries both button actions from connected devices and Bluetooth on/off changes, the
        /// latter as ActionType.BluetoothState with the text of true or false.
        /// </summary>
        public event EventHandler<ActionEventArgs> BoundServiceActionDiscovered;

        public IBinder Binder { get; private set; }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Sticky asks Android to recreate the service after it is killed; the intent is not
            // read.
            return StartCommandResult.Sticky;
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override IBinder OnBind(Intent intent)
        {
            // The adapter and event hooks are set up here rather than in OnCreate, so they exist
            // only once a client binds.
            Binder = new BluetoothBinder(this);

            _ble = CrossBluetoothLE.Current;
            _adapter = CrossBluetoothLE.Current.Adapter;

            // Balanced mode applies until ScanForDevicesAsync switches the adapter to LowLatency
            // for an explicit scan.
            _adapter.ScanMode = ScanMode.Balanced;
            _adapter.DeviceDiscovered += Adapter_DeviceDiscoveredAsync;
            _adapter.DeviceConnectionLost += Adapter_DeviceConnectionLostAsync;
            _ble.StateChanged += Ble_StateChangedAsync;

            // Reconnecting runs on the thread pool and is not awaited, so OnBind returns the
            // binder without waiting for storage or connections.
            Task.Run(async () => await ReconnectDevicesAsync());

            return Binder;
        }

        /// <summary>
        /// An event handler, hence async void. Turning Bluetooth on reports true and reconnects all
        /// stored devices; Off, Unauthorized, Unavailable and Unknown report false; any other
        /// state, such as turning on or off, reports nothing.
        /// </summary>
        private async void Ble_StateChangedAsync(object sender, BluetoothStateChangedArgs e)
        {
            if (e.NewState == BluetoothState.On)
            {
                BoundServiceActionDiscovered?.Invoke(this, new ActionEventArgs(ActionType.BluetoothState, true.ToString()));
                await ReconnectDevicesAsync();
            } 
            else if (e.NewState == BluetoothState.Off || e.NewState == BluetoothState.Unauthorized || e.NewState == BluetoothState.Unavailable || e.NewState == BluetoothState.Unknown)
            {
                BoundServiceActionDiscovered?.Invoke(this, new ActionEventArgs(ActionType.BluetoothState, false.ToString()));
            }
        }

        public override bool OnUnbind(Intent intent)
        {
            return base.OnUnbind(intent);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Detaches the handlers attached in OnBind so the shared plugin instance stops calling
            // into this service.
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscoveredAsync;
            _adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLostAsync;
            _ble.StateChanged -= Ble_StateChangedAsync;
            // Disposes only the superseded sources gathered by ConnectToDeviceAsync; each device's
            // current source stays on its metadata.
            _cancellationTokenSourcesToDispose.ForEach(source => source.Dispose());
            _cancellationTokenSourcesToDispose.Clear();
        }

        public async Task<IBluetoothTaskResult> BoundServiceStartScanningAsync()
        {
            // ScanForDevicesAsync returns success without restarting when a scan is already
            // running.
            return await ScanForDevicesAsync();
        }

        public async Task<IBluetoothTaskResult> BoundServiceStopScanningAsync()
        {
            // Failures come back as a result carrying the exception instead of being thrown to the
            // binder client.
            try
            {
                await _adapter.StopScanningForDevicesAsync();
                return new BluetoothTaskResult();
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        public async Task<IBluetoothTaskResult> BoundServiceConnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            // DeviceAdded is raised before connecting, so listeners hear of the device even if the
            // connection then fails. ReconnectDevicesAsync also comes through here, so every
            // stored device raises it on each reconnect.
            BoundServiceDeviceAdded?.Invoke(this, new BluetoothEventArgs(deviceMetadata));
            return await ConnectAndUpdateDeviceAsync(deviceMetadata);
        }

        public async Task<IBluetoothTaskResult> BoundServiceDisconnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            try
            {
                return await ForgetDeviceAsync(deviceMetadata);
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        /// <summary>
        /// The device is marked saved and filed among known devices before connecting, and stays
        /// saved even if the connection fails. It is filed again afterwards, so a BluetoothDevice
        /// attached during the connection is merged into the stored entry and persisted.
        /// </summary>
        private async Task<IBluetoothTaskResult> ConnectAndUpdateDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            if (deviceMetadata == null)
            {
                return new BluetoothTaskResult(new ArgumentNullException(nameof(deviceMetadata)));
            }

            deviceMetadata.IsSaved = true;
            UpdateCollections(deviceMetadata);

            IBluetoothTaskResult result = await ConnectToDeviceAsync(deviceMetadata);

            UpdateCollections(deviceMetadata);
            return result;
        }

        private async Task<IBluetoothTaskResult> ForgetDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            if (deviceMetadata == null)
            {
                return new BluetoothTaskResult(
                    new ArgumentNullException(nameof(deviceMetadata)));
            }

            // The device is unsaved and dropped from the known list and storage before
            // disconnecting, so it is forgotten even if the disconnect fails or Bluetooth is off.
            deviceMetadata.IsSaved = false;
            UpdateCollections(deviceMetadata);

            return await DisconnectDeviceAsync(deviceMetadata);
        }

        /// <summary>
        /// Keeps a saved device out of the discovered list and persists the known list on every
        /// call, even when nothing changed. Example: metadata with Id X and IsSaved true is removed
        /// from discovered devices; if no known entry has Id X it is added, otherwise the existing
        /// entry is kept and only gains a BluetoothDevice it lacked.
        /// </summary>
        private void UpdateCollections(BluetoothDeviceMetadata deviceMetadata)
        {
            if (deviceMetadata == null)
            {
                return;
            }

            if (deviceMetadata.IsSaved)
            {
                
                // Removal uses the collection's equality, while the known-list lookup below
                // matches by Id.
                this.BoundServiceDiscoveredDevices.Remove(deviceMetadata);

                BluetoothDeviceMetadata savedDevice =
                    this.BoundServiceKnownDevices.FirstOrDefault(dmd => dmd.Id == deviceMetadata.Id);

                // An existing entry with the same Id wins. The passed instance is not added, and
                // only a missing BluetoothDevice, plus Device when that is also missing, is copied
                // across.
                if (savedDevice == null)
                {
                    this.BoundServiceKnownDevices.Add(deviceMetadata);
                }
                else if (savedDevice.BluetoothDevice == null && deviceMetadata.BluetoothDevice != null)
                {
                    savedDevice.BluetoothDevice = deviceMetadata.BluetoothDevice;
                    
                    if (savedDevice.Device == null)
                    {
                        savedDevice.Device = deviceMetadata.BluetoothDevice.Device;
                    }

                    if (this.BoundServiceKnownDevices.Count > 0)
                    {
                        // Moving the first item onto its own index leaves the order unchanged but
                        // raises a Move notification for observers of the collection.
                        this.BoundServiceKnownDevices.Move(0, 0);
                    }
                }
            }
            else    // if not deviceMetadata.IsSaved
            {
                // Matches by Id, so a different instance for the same device is removed; when none
                // matches, Remove receives null and removes nothing.
                this.BoundServiceKnownDevices
                    .Remove(this.BoundServiceKnownDevices.FirstOrDefault(x => x.Id == deviceMetadata.Id));
            }

            BluetoothDevicesStorage.SetBluetoothDevices(this.BoundServiceKnownDevices);
        }


        /// <summary>
        /// Only devices accepted by VALRT.IsVALRT are listed. An Id already known or already
        /// discovered is ignored, so each device is added and announced once.
        /// </summary>
        private async void Adapter_DeviceDiscoveredAsync(object sender, DeviceEventArgs e)
        {
            if (VALRT.IsVALRT(e.Device))
            {
               
                if (this.BoundServiceKnownDevices.FirstOrDefault(kd => kd.Id == e.Device.Id) != null ||
                    this.BoundServiceDiscoveredDevices.FirstOrDefault(kd => kd.Id == e.Device.Id) != null)
                {
                    return;
                }

                BluetoothDeviceMetadata newDevice = new BluetoothDeviceMetadata(e.Device.Id, e.Device.Name, typeof(VALRT));

                this.BoundServiceDiscoveredDevices.Add(newDevice);

                BoundServiceDeviceDiscovered?.Invoke(this, new BluetoothEventArgs(newDevice));
            }

            // Awaits an already completed task, so the handler adds no delay.
            await Task.FromResult(0);
        }

        private async void Adapter_DeviceConnectionLostAsync(object sender, DeviceEventArgs e)
        {
            // The lost event fires before the null check, so listeners receive null metadata for a
            // device that is not known.
            BluetoothDeviceMetadata deviceLost = this.BoundServiceKnownDevices.FirstOrDefault(kd => kd.Id == e.Device.Id);
                        
            BoundServiceDeviceConnectionLost?.Invoke(this, new BluetoothEventArgs(deviceLost));

            if (deviceLost == null) return;

            // Refreshes the stored handles with the adapter's instance from the event before
            // retrying the connection.
            deviceLost.Device = e.Device;

            if (deviceLost.BluetoothDevice != null)
            {
                deviceLost.BluetoothDevice.Device = e.Device;
            }

            // Retries at once and discards the result, so a failed reconnect is not reported to
            // clients.
            await ConnectToDeviceAsync(deviceLost);

            await Task.FromResult(0);
        }

        /// <summary>
        /// Returns success without connecting or raising Connected when Bluetooth is unavailable or
        /// off. Otherwise it cancels the previous connection and connects through the attached
        /// BluetoothDevice. Metadata without one is connected through
        /// VALRT.ConnectToKnownDeviceAsync when its type is VALRT. It then stores the new token
        /// source and wires the button handlers.
        /// </summary>
        private async Task<IBluetoothTaskResult> ConnectToDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            if (deviceMetadata == null)
            {
                return new BluetoothTaskResult(new ArgumentNullException(nameof(deviceMetadata)));
            }

            try
            {
                if (this._ble.IsAvailable && this._ble.IsOn == true)
                {
                    deviceMetadata.ConnectionCancellationTokenSource?.Cancel();

                    if (deviceMetadata.BluetoothDevice != null)
                    {
                        IBluetoothTaskResult<CancellationTokenSource> connectResult = await deviceMetadata.BluetoothDevice.ConnectAsync();

                        if (connectResult.HasError)
                        {
                            return connectResult;
                        }

                        // On success the old source is queued for disposal in OnDestroy and
                        // replaced by the one from the result; on an error the old, cancelled
                        // source stays on the metadata.
                        if (deviceMetadata.ConnectionCancellationTokenSource != null)
                        {
                            this._cancellationTokenSourcesToDispose.Add(deviceMetadata.ConnectionCancellationTokenSource);
                        }

                        deviceMetadata.ConnectionCancellationTokenSource = connectResult.Result;
                    }
                    else if (deviceMetadata.DeviceType == typeof(VALRT))
                    {
                        IBluetoothTaskResult<CancellationTokenSource> connectResult =
                            await VALRT.ConnectToKnownDeviceAsync(this._adapter, deviceMetadata);

                        if (connectResult.HasError)
                        {
                            return connectResult;
                        }

                        if (deviceMetadata.ConnectionCancellationTokenSource != null)
                        {
                            this._cancellationTokenSourcesToDispose.Add(deviceMetadata.ConnectionCancellationTokenSource);
                        }

                        deviceMetadata.ConnectionCancellationTokenSource = connectResult.Result;
                    }
                    else
                    {
                        // Metadata without a BluetoothDevice can be connected only when its
                        // DeviceType is VALRT.
                        return new BluetoothTaskResult(new InvalidOperationException("Unknown type of Bluetooth device"));
                    }

                    VALRT valrt = deviceMetadata.BluetoothDevice as VALRT;
                    if (valrt != null)
                    {
                        // Unsubscribing first keeps exactly one subscription per handler, so
                        // repeated reconnects of the same device never raise a button action
                        // twice.
                        valrt.ButtonClicked -= Device_ButtonClicked;
                        valrt.ButtonLongPressed -= Device_ButtonLongPressed;
                        valrt.ButtonClicked += Device_ButtonClicked;
                        valrt.ButtonLongPressed += Device_ButtonLongPressed;
                        // The battery level is read again on every successful connection.
                        deviceMetadata.BatteryLevel = (await valrt.GetBatteryLevelAsync()).Result;
                    }

                    BoundServiceDeviceConnected?.Invoke(this, new BluetoothEventArgs(deviceMetadata));
                }
                
                // Also reached when Bluetooth is off, so success here does not mean the device is
                // connected.
                return new BluetoothTaskResult();
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        /// <summary>
        /// Returns success without touching the device when Bluetooth is off or unavailable.
        /// Metadata without a BluetoothDevice yields an error result carrying
        /// ArgumentNullException.
        /// </summary>
        private async Task<IBluetoothTaskResult> DisconnectDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            if (deviceMetadata == null)
            {
                return new BluetoothTaskResult(new ArgumentNullException(nameof(deviceMetadata)));
            }

            if (_ble.IsAvailable == false || _ble.IsOn == false)
            {
                return new BluetoothTaskResult();
            }

            if (deviceMetadata.BluetoothDevice != null)
            {
                // The connection source is cancelled before disconnecting; button handlers are
                // detached only when the disconnect succeeds.
                deviceMetadata.ConnectionCancellationTokenSource?.Cancel();

                IBluetoothTaskResult disconnectResult = await deviceMetadata.BluetoothDevice.DisconnectAsync();

                if (disconnectResult.HasError == false)
                {
                    VALRT valrt = deviceMetadata.BluetoothDevice as VALRT;
                    if (valrt != null)
                    {
                        valrt.ButtonClicked -= Device_ButtonClicked;
                        valrt.ButtonLongPressed -= Device_ButtonLongPressed;
                    }
                }

                return disconnectResult;
            }

            return new BluetoothTaskResult(
                new ArgumentNullException(nameof(deviceMetadata)));
        }

        private void Device_ButtonLongPressed(object sender, BluetoothDeviceEventArgs e)
        {
            // Forwards the long press as an ActionType.LongPress action carrying the device from
            // the event.
            BoundServiceActionDiscovered?.Invoke(this, new ActionEventArgs(e.Device, ActionType.LongPress));
        }

        private void Device_ButtonClicked(object sender, BluetoothDeviceEventArgs e)
        {
            BoundServiceActionDiscovered?.Invoke(this, new ActionEventArgs( e.Device, ActionType.Click));
        }

        public async Task<IBluetoothTaskResult> ScanForDevicesAsync()
        {
            try
            {
                if (this._adapter.IsScanning == false)
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    this._adapter.ScanMode = ScanMode.LowLatency;
                    // allowDuplicatesKey false asks the plugin to report each device once per
                    // scan; Adapter_DeviceDiscoveredAsync also drops repeats by Id.
                    await this._adapter.StartScanningForDevicesAsync(deviceFilter: VALRT.IsVALRT, allowDuplicatesKey: false, cancellationToken: cancellationTokenSource.Token);
                }

                return new BluetoothTaskResult();
            }
            catch (Exception e)
            {
                return new BluetoothTaskResult(e);
            }
        }

        /// <summary>
        /// Loads the stored devices, adds any Id not yet known, then connects each one, awaiting it
        /// before starting the next. A device already known by Id still goes through
        /// BoundServiceConnectBLDeviceAsync with the stored instance, where UpdateCollections keeps
        /// the existing entry.
        /// </summary>
        private async Task ReconnectDevicesAsync()
        {
            IEnumerable<BluetoothDeviceMetadata> knownDevices = BluetoothDevicesStorage.GetBluetoothDevices();
            
            if (knownDevices != null)
            {
                foreach (BluetoothDeviceMetadata device in knownDevices)
                {
                    if (this.BoundServiceKnownDevices.FirstOrDefault(kd => kd.Id == device.Id) == null)
                    {
                        this.BoundServiceKnownDevices.Add(device);
                    }

                    await this.BoundServiceConnectBLDeviceAsync(device);
                }
            }
        }
    }
}
