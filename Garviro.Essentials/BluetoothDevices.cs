using Android.Content;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Garviro.Essentials.Events;
using Garviro.Essentials.Models;
using Garviro.Essentials.PlatformSpecificAndroid;
using Xamarin.Essentials;
using EventArgs = System.EventArgs;

namespace Garviro.Essentials
{
    // All Threading methods MUST be called on the same thread...
    // I.E. They can't call from the UI, then from a background thread, then back to the UI

    public static class BluetoothDevices
    {
        /// <summary>
        /// Mirrors the bound service's known devices. It is filled when the service connects and
        /// then kept in step through that collection's CollectionChanged. Items are the same
        /// instances the service holds.
        /// </summary>
        public static ObservableCollection<Plugin.Abstractions.Model.BluetoothDeviceMetadata> KnownDevices { get; } = new ObservableCollection<Plugin.Abstractions.Model.BluetoothDeviceMetadata>();
        public static ObservableCollection<Plugin.Abstractions.Model.BluetoothDeviceMetadata> DiscoveredDevices { get; } = new ObservableCollection<Plugin.Abstractions.Model.BluetoothDeviceMetadata>();
        /// <summary>
        /// Null until StartBackgroundThreadAsync binds the service, and again after
        /// StopBackgroundThreadAsync; every platform method below goes through it.
        /// </summary>
        private static BluetoothServiceConnection s_serviceConnection;
        #region Public Static Events
        /// <summary>
        /// This class provides static events to subscribe against whenever a new Bluetooth Device is discovered.
        /// 
        /// This event is raised by this object so whenever an event is received, the event handler should throw 
        /// the event up to the view so that it can appear to the user on the screen.
        /// </summary>
        public static event System.EventHandler<BluetoothEventArgs> DeviceDiscovered;

        /// <summary>
        /// This class provides static events to subscribe against whenever a Bluetooth device connects.
        /// </summary>
        public static event System.EventHandler<BluetoothEventArgs> DeviceConnected;

        /// <summary>
        /// This class provides static events to subscribe against whenever a Bluetooth device disconnects.
        /// </summary>
        public static event System.EventHandler<BluetoothEventArgs> DeviceConnectionLost;

        /// <summary>
        /// This class provides static events to subscribe against whenever a Bluetooth device is added 
        /// (i.e. whenever a device appears in the KnownDevices collection from persistance).
        /// </summary>
        public static event System.EventHandler<BluetoothEventArgs> DeviceAdded;

        /// <summary>
        /// This class provides static events to subscribe against whenever a Ble Device has pushed a new action
        /// (i.e. ECG Shock)
        /// </summary>
        public static event System.EventHandler<ActionEventArgs> ActionDiscovered;

        /// <summary>
        /// This class provides static events to subscribe against whenever an error has occured 
        /// (i.e. whenever an operation cannot complete).
        /// 
        /// This event is raised by this Operation object so whenever an event is received, the event 
        /// handler should throw the event up to the operationsView so that it can appear to the user 
        /// on the screen.
        /// </summary>
        [System.Obsolete("Please use ErrorOccurred instead")]
        public static event System.EventHandler<Garviro.Essentials.Events.ErrorEventArgs> ErrorOccured;

        /// <summary>
        /// This class provides static events to subscribe against whenever an error has occured 
        /// (i.e. whenever an operation cannot complete).
        /// 
        /// This event is raised by this Operation object so whenever an event is received, the event 
        /// handler should throw the event up to the operationsView so that it can appear to the user 
        /// on the screen.
        /// </summary>
        public static event System.EventHandler<Garviro.Essentials.Events.ErrorEventArgs> ErrorOccurred;

        #region Public Static Task Methods
        /// <summary>
        /// Each public task passes its result through ProcessResultAsync, so a failure is both
        /// returned and raised on ErrorOccured and ErrorOccurred.
        /// </summary>
        public static async Task<IBluetoothTaskResult> StartScanningAsync()
        {
            return await ProcessResultAsync(await StartScanningPlatformAsync());
        }

        public static async Task<IBluetoothTaskResult> StopScanningAsync()
        {
            return await ProcessResultAsync(await StopScanningPlatformAsync());
        }

        public static async Task<IBluetoothTaskResult> ConnectBLDeviceAsync(Plugin.Abstractions.Model.BluetoothDeviceMetadata deviceMetadata)
        {
            return await ProcessResultAsync(await ConnectBLDevicePlatformAsync(deviceMetadata));
        }

        public static async Task<IBluetoothTaskResult> DisconnectBLDeviceAsync(Plugin.Abstractions.Model.BluetoothDeviceMetadata deviceMetadata)
        {
            return await ProcessResultAsync(await DisconnectBLDevicePlatformAsync(deviceMetadata));
        }

        public static async Task<IBluetoothTaskResult> StartBackgroundThreadAsync()
        {
            return await ProcessResultAsync(await StartBackgroundThreadPlatformAsync());
        }

        public static async Task<IBluetoothTaskResult> StopBackgroundThreadAsync()
        {
            return await ProcessResultAsync(await StopBackgroundThreadPlatformAsync());
        }

        #endregion

        #region Public Static Read-Only Properties from Plugin.BLE

        public static Plugin.BLE.Abstractions.Contracts.BluetoothState State => CrossBluetoothLE.Current.State;
        
        public static bool IsAvailable => CrossBluetoothLE.Current.IsAvailable;
        
        public static bool IsOn => CrossBluetoothLE.Current.IsOn;
        #endregion
        #endregion



        #region Private Static Methods
        /// <summary>
        /// A null result counts as no error: no event is raised and null is returned unchanged.
        /// Both error events get the same arguments, so subscribers to the obsolete one are still
        /// notified.
        /// </summary>
        private static async Task<IBluetoothTaskResult> ProcessResultAsync(IBluetoothTaskResult result)
        {
            // Awaits an already completed task, so this method never yields before checking the
            // result.
            await Task.FromResult(0);

            if (result?.HasError ?? false)
            {
                ErrorOccured?.Invoke(null, new Garviro.Essentials.Events.ErrorEventArgs("BLuetoothImplemantation", result?.Error));
                ErrorOccurred?.Invoke(null, new Garviro.Essentials.Events.ErrorEventArgs("BLuetoothImplemantation", result?.Error));
            }
            return result;
        }

        #region Plaform-Specific
        private static async Task<IBluetoothTaskResult> StartScanningPlatformAsync()
        {
            // Requires a bound service; until it is connected the result is an error.
            return s_serviceConnection?.Binder == null ? NotBoundResult() : await s_serviceConnection.ConnectionStartScanningAsync();
        }

        private static async Task<IBluetoothTaskResult> StopScanningPlatformAsync()
        {
            return s_serviceConnection?.Binder == null ? NotBoundResult() : await s_serviceConnection.Binder.BluetoothService.BoundServiceStopScanningAsync();
        }

        private static async Task<IBluetoothTaskResult> ConnectBLDevicePlatformAsync(Plugin.Abstractions.Model.BluetoothDeviceMetadata deviceMetadata)
        {
            return s_serviceConnection?.Binder == null ? NotBoundResult() : await s_serviceConnection.Binder.BluetoothService.BoundServiceConnectBLDeviceAsync(deviceMetadata);
        }

        private static async Task<IBluetoothTaskResult> DisconnectBLDevicePlatformAsync(Plugin.Abstractions.Model.BluetoothDeviceMetadata deviceMetadata)
        {
            return s_serviceConnection?.Binder == null ? NotBoundResult() : await s_serviceConnection.Binder.BluetoothService.BoundServiceDisconnectBLDeviceAsync(deviceMetadata);
        }

        private static IBluetoothTaskResult NotBoundResult()
        {
            return new BluetoothTaskResult(new System.InvalidOperationException("The Bluetooth service is not bound; call StartBackgroundThreadAsync first."));
        }

        private static async Task<IBluetoothTaskResult> StartBackgroundThreadPlatformAsync()
        {
            await Task.FromResult(0);

            try
            {
                // Exceptions from binding are caught into the result, so they reach callers
                // through ErrorOccurred instead of being thrown.
                DoBindService();
                return new BluetoothTaskResult();
            }
            catch (System.Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        private static async Task<IBluetoothTaskResult> StopBackgroundThreadPlatformAsync()
        {
            await Task.FromResult(0);

            try
            {
                DoUnBindService();
                return new BluetoothTaskResult();
            }
            catch (System.Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        /// <summary>
        /// The connection is created, its handlers attached and the service bound only while there
        /// is none, so a later call binds nothing again until DoUnBindService.
        /// </summary>
        private static void DoBindService()
        {
            if (s_serviceConnection == null)
            {
                s_serviceConnection = new BluetoothServiceConnection();
                s_serviceConnection.ServiceConnected += ServiceConnection_ServiceConnected;
                s_serviceConnection.ServiceDisconnected += ServiceConnection_ServiceDisconnected;

                Intent serviceToStart = new Intent(Platform.AppContext, typeof(BluetoothBoundService));
                // AutoCreate creates the service if it is not running; it then lives as long as
                // something is bound to it.
                Platform.AppContext.BindService(serviceToStart, s_serviceConnection, Bind.AutoCreate);
            }
        }

        /// <summary>
        /// Requires a prior DoBindService: s_serviceConnection is used without a null check. The
        /// forwarding handlers are detached (Android reports no disconnection for an unbind) and
        /// the field is set to null, so the next DoBindService starts with a new connection.
        /// </summary>
        private static void DoUnBindService()
        {
            Platform.AppContext.UnbindService(s_serviceConnection);
            s_serviceConnection.ServiceConnected -= ServiceConnection_ServiceConnected;
            s_serviceConnection.ServiceDisconnected -= ServiceConnection_ServiceDisconnected;
            if (s_serviceConnection.IsConnected)
            {
                ServiceConnection_ServiceDisconnected(s_serviceConnection, EventArgs.Empty);
            }
            s_serviceConnection = null;
        }
        #endregion region
        #endregion

        #region Event Handlers from ServiceConnection
        /// <summary>
        /// Empties KnownDevices and DiscoveredDevices, subscribes to the service collections and
        /// then copies their current items, so the mirrors hold the service's items in its order.
        /// </summary>
        private static void ServiceConnection_ServiceConnected(object sender, EventArgs e)
        {
            BluetoothBoundService boundService = s_serviceConnection.Binder.BluetoothService;
            DiscoveredDevices.Clear();
            KnownDevices.Clear();

            // These handlers are anonymous lambdas and cannot be removed with -=.
            // ServiceDisconnected detaches only the named handlers below.
            boundService.BoundServiceDiscoveredDevices.CollectionChanged += (s, b)
                => BluetoothDeviceMetadata_CollectionChanged(b, DiscoveredDevices);

            boundService.BoundServiceKnownDevices.CollectionChanged += (s, c)
                => BluetoothDeviceMetadata_CollectionChanged(c, KnownDevices);

            if (boundService.BoundServiceDiscoveredDevices.Any())
            {
                // ToList takes a snapshot of the service collection, so ForEach does not run over
                // it while the destination is filled.
                boundService.BoundServiceDiscoveredDevices.ToList().ForEach(item => DiscoveredDevices.Add(item));
            }

            if (boundService.BoundServiceKnownDevices.Any())
            {
                boundService.BoundServiceKnownDevices.ToList().ForEach(item => KnownDevices.Add(item));
            }

            boundService.BoundServiceDeviceConnected += BoundServiceDeviceConnected;
            boundService.BoundServiceDeviceDiscovered += BoundServiceDeviceDiscovered;
            boundService.BoundServiceDeviceConnectionLost += BoundServiceDeviceConnectionLost;
            boundService.BoundServiceDeviceAdded += BoundServiceDeviceAdded;
            boundService.BoundServiceActionDiscovered += BoundServiceActionDiscovered;
        }

        /// <summary>
        /// This method is called whenever our backgrounding thread adds or removes
        /// a Bluetooth Device from its collections. Here we mirror the change into the destination collection.
        /// </summary>
        /// <param name="e">Our event to check.</param>
        /// <param name="destination">The collection we want to publish the changes.</param>
        private static void BluetoothDeviceMetadata_CollectionChanged(NotifyCollectionChangedEventArgs e, ObservableCollection<Plugin.Abstractions.Model.BluetoothDeviceMetadata> destination)
        {
            // Index-based mirroring. It assumes the destination holds the same items at the same
            // positions as the service collection.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items are inserted one by one from NewStartingIndex. For example, 2 items
                    // added at index 3 land at 3 and 4.
                    for (int i = 0; i < e.NewItems.Count; i++)
                        destination.Insert(e.NewStartingIndex + i, e.NewItems[i] as Plugin.Abstractions.Model.BluetoothDeviceMetadata);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removes at the same index each time because every removal shifts later items
                    // down. For example, 2 items removed from index 1 take original indices 1 and
                    // 2.
                    for (int i = 0; i < e.OldItems.Count; i++)
                        destination.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A replace is mirrored as removing the old block and then inserting the new
                    // block.
                    for (int i = 0; i < e.OldItems.Count; i++)
                        destination.RemoveAt(e.OldStartingIndex);

                    for (int i = 0; i < e.NewItems.Count; i++)
                        destination.Insert(e.NewStartingIndex + i, e.NewItems[i] as Plugin.Abstractions.Model.BluetoothDeviceMetadata);
                    break;
                case NotifyCollectionChangedAction.Move:

                    // A single item uses Move. A block is taken out and re-inserted at
                    // NewStartingIndex.
                    if (e.OldItems.Count == 1)
                    {
                        destination.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    else
                    {
                        // The moved items are read from the destination before removal because
                        // they are gone afterwards.
                        var items = destination.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToList();

                        for (int i = 0; i < e.OldItems.Count; ++i)
                            destination.RemoveAt(e.OldStartingIndex);

                        for (int i = 0; i < items.Count; ++i)
                            destination.Insert(e.NewStartingIndex + i, items[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The mirror is always cleared. NewItems is null-checked because a Reset need
                    // not carry items, and without them the mirror stays empty.
                    destination.Clear();

                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                            destination.Add(e.NewItems[i] as Plugin.Abstractions.Model.BluetoothDeviceMetadata);
                    }
                    break;
            }
        }

        /// <summary>
        /// Detaches only the forwarding handlers; the mirrored collections keep their current
        /// contents.
        /// </summary>
        private static void ServiceConnection_ServiceDisconnected(object sender, EventArgs e)
        {
            BluetoothBoundService boundService = s_serviceConnection.Binder.BluetoothService;

            boundService.BoundServiceDeviceConnected -= BoundServiceDeviceConnected;
            boundService.BoundServiceDeviceDiscovered -= BoundServiceDeviceDiscovered;
            boundService.BoundServiceDeviceConnectionLost -= BoundServiceDeviceConnectionLost;
            boundService.BoundServiceDeviceAdded -= BoundServiceDeviceAdded;
            boundService.BoundServiceActionDiscovered -= BoundServiceActionDiscovered;

        }

        /// <summary>
        /// This method is the event handler for the BoundServiceDeviceConnected event that we may 
        /// receive somtime during the lifetime of our app.
        /// </summary>
        private static void BoundServiceDeviceConnected(object sender, BluetoothEventArgs e)
        {
            // Forwards with the service's sender, unlike the error events, which are raised with a
            // null sender.
            DeviceConnected?.Invoke(sender, e);
        }

        private static void BoundServiceDeviceDiscovered(object sender, BluetoothEventArgs e)
        {
            DeviceDiscovered?.Invoke(sender, e);
        }

        private static void BoundServiceDeviceAdded(object sender, BluetoothEventArgs e)
        {
            DeviceAdded?.Invoke(sender, e);
        }

        private static void BoundServiceDeviceConnectionLost(object sender, BluetoothEventArgs e)
        {
            DeviceConnectionLost?.Invoke(sender, e);
        }

        private static void BoundServiceActionDiscovered(object sender, ActionEventArgs e)
        {
            ActionDiscovered?.Invoke(sender, e);
        }
        #endregion
    }
}
