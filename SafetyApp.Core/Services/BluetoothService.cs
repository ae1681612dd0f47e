/*
 * Tracks panic-button Bluetooth devices reported by the static BluetoothDevices source and turns
 * their events into local notifications, server check-ins and emergencies. The constructor
 * subscribes four event handlers only when the panic-button toggle is on. DeviceAdded fills a list
 * of known devices, and the connect and connection-lost handlers look devices up in that list by
 * name, set their status and maintain a separate list of connected ones. After each connect,
 * connection loss or disconnect, a shared Storage flag is recomputed from whether any device is
 * connected. The public async methods forward to BluetoothDevices and log failures rather than
 * rethrow them.
 */
using Newtonsoft.Json;
using Plugin.Abstractions.Model;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using SafetyApp.Core.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Garviro.Essentials;
using Garviro.Essentials.Enums;
using Garviro.Essentials.Events;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.WebApi.Client;
using Garviro.LanriNo.WebApi.Library.Models;
using Xamarin.Forms;

namespace SafetyApp.Core.Services
{
    public class BluetoothService : IBluetoothService
    {
        /// <summary>
        /// Devices seen through DeviceAdded, at most one per name; connect and connection-lost
        /// events are resolved against this list by exact, case-sensitive name.
        /// </summary>
        private readonly ObservableCollection<BluetoothDeviceMetadata> _addedDevices;
        /// <summary>
        /// Subset of added devices currently connected; whether it is empty drives
        /// IsAnyBluetoothDeviceConnected.
        /// </summary>
        private readonly ObservableCollection<BluetoothDeviceMetadata> _connectedDevices;
        private readonly Storage _storage = Storage.Instance;

        public BluetoothService()
        {
            try
            {
                // When the toggle is off this returns before the lists are created or any handler
                // is subscribed, so both fields stay null and no device events reach this
                // instance.
                if (!FeatureManagement.FeatureToggles.Feature.IsEnabled<FeatureManagement.FeatureToggles.TogglePanicButton>())
                {
                    return;
                }
                // Starts with no device counted as connected until DeviceConnected reports one.
                _storage.IsAnyBluetoothDeviceConnected = false;
                _addedDevices = new ObservableCollection<BluetoothDeviceMetadata>();
                _connectedDevices = new ObservableCollection<BluetoothDeviceMetadata>();
                // Handlers are attached once here and not detached anywhere in this class, so each
                // constructed instance keeps receiving events.
                BluetoothDevices.DeviceConnected += BluetoothDevices_DeviceConnected;
                BluetoothDevices.ActionDiscovered += BluetoothDevices_ActionDiscovered;
                BluetoothDevices.DeviceAdded += BluetoothDevices_DeviceAdded;
                BluetoothDevices.DeviceConnectionLost += BluetoothDevices_DeviceConnectionLost;
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }

        private void BluetoothDevices_DeviceConnectionLost(object sender, BluetoothEventArgs e)
        {
            try
            {
                // Events are ignored unless a user is logged in and has panic-button access, so a
                // device that disconnects in that state stays marked connected.
                if (!_storage.UserLoggedIn || !_storage.PanicButtonAccess)
                {
                    return;
                }
                // First throws if no added device has this name; the catch then logs it and skips
                // the status change, the notification and the list update.
                var savedDevice = _addedDevices.Where(x => x.Name.Equals(e.Device.Name)).First();
                UpdateBluetoothDeviceStatus(savedDevice, false);
                DependencyService.Get<ILocalNotifications>(DependencyFetchTarget.GlobalInstance).Push(e.Device.Name, AppResources.Disconnected);
                _connectedDevices.Remove(savedDevice);
                UpdateBluetoothIconOnMainPage();
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        private void BluetoothDevices_DeviceConnected(object sender, BluetoothEventArgs e)
        {
            try
            {
                if (!_storage.UserLoggedIn || !_storage.PanicButtonAccess)
                {
                    return;
                }
                // Same name lookup as on connection loss; an unknown device aborts the whole
                // handler through the catch.
                var savedDevice = _addedDevices.Where(x => x.Name.Equals(e.Device.Name)).First();
                UpdateBluetoothDeviceStatus(savedDevice, true);
                DependencyService.Get<ILocalNotifications>(DependencyFetchTarget.GlobalInstance).Push(e.Device.Name, AppResources.Connected);
                // Warns right after connecting when the stored battery level is low; the threshold
                // is checked inside.
                PushBatteryExhaustedNotification(savedDevice);
                // Keeps a device from being listed twice when it reconnects without a
                // connection-lost event in between.
                if (!_connectedDevices.Contains(savedDevice))
                {
                    _connectedDevices.Add(savedDevice);
                }
                UpdateBluetoothIconOnMainPage();
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        private void UpdateBluetoothDeviceStatus(BluetoothDeviceMetadata device, bool connected)
        {
            device.ConnectionStatus = connected;
        }

        /// <summary>
        /// Recomputes the flag from the connected list instead of toggling it, so repeated or
        /// out-of-order events still leave it matching the list.
        /// </summary>
        private void UpdateBluetoothIconOnMainPage()
        {
            if (_connectedDevices.Any())
            {
                _storage.IsAnyBluetoothDeviceConnected = true;
            }
            else
            {
                _storage.IsAnyBluetoothDeviceConnected = false;
            }
        }

        private void PushBatteryExhaustedNotification(BluetoothDeviceMetadata deviceMetadata)
        {
            try
            {
                var battery = deviceMetadata.BatteryLevel;
                // Notifies only for a known level of 5 or below: a level of 4.0 or 5.0 notifies,
                // while 5.1 or NaN returns silently.
                if (double.IsNaN(battery) || battery > 5)
                    return;
                DependencyService.Get<ILocalNotifications>(DependencyFetchTarget.GlobalInstance).Push(deviceMetadata.Device.Name, AppResources.BatteryExhausted);
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        private void BluetoothDevices_DeviceAdded(object sender, BluetoothEventArgs e)
        {
            try
            {
                // Deduplicates by name, so a second device announcing an existing name is ignored
                // and the first entry is kept.
                if (!_addedDevices.Where(x => x.Name.Equals(e.Device.Name)).Any())
                {
                    _addedDevices.Add(e.Device);
                }
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        /// <summary>
        /// Runs as async void, so the catch below is the only place its failures are handled. A
        /// click performs a check-in and a long press an emergency call; each stores the returned
        /// user info before notifying.
        /// </summary>
        private async void BluetoothDevices_ActionDiscovered(object sender, ActionEventArgs e)
        {
            try
            {
                if (!_storage.UserLoggedIn || !_storage.PanicButtonAccess)
                {
                    return;
                }
                // Action types other than Click and LongPress make no server call but still send
                // the update message below.
                switch (e.ActionName)
                {
                    case ActionType.Click:
                        _storage.CurrentUserInfo = await _storage.Worker.Checkin();
                        DependencyService.Get<ILocalNotifications>(DependencyFetchTarget.GlobalInstance).Push(e.DeviceName, AppResources.BluetoothCheckin);
                        break;
                    case ActionType.LongPress:
                        _storage.CurrentUserInfo = await _storage.Worker.Emergency();
                        DependencyService.Get<ILocalNotifications>(DependencyFetchTarget.GlobalInstance).Push(e.DeviceName, AppResources.BluetoothEmergency);
                        break;
                }
                // Sent after every action that passes the login check, including those with no
                // server call.
                MessagingCenter.Send<MessagingCenterClasses.UpdateInfoMessage>(AppConstants.UPDATE_INFO_MESSAGE_OBJECT, AppConstants.UPDATE_INFO_MESSAGE);
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        public async Task ConnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            try
            {
                await BluetoothDevices.ConnectBLDeviceAsync(deviceMetadata);
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }

        public async Task DisconnectBLDeviceAsync(BluetoothDeviceMetadata deviceMetadata)
        {
            try
            {
                await BluetoothDevices.DisconnectBLDeviceAsync(deviceMetadata);
                // Runs only if the disconnect call did not throw; the device is then dropped from
                // both lists, so a later reconnect needs a new DeviceAdded before it is
                // recognised.
                _addedDevices.Remove(deviceMetadata);
                _connectedDevices.Remove(deviceMetadata);
                UpdateBluetoothIconOnMainPage();
            }
            catch (Exception e)
            {
                Helpers.AnalyticsHelper.LogException(e);
            }
        }

        public async Task StartBackgroundThreadAsync()
        {
            try
            {
                await BluetoothDevices.StartBackgroundThreadAsync();
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }

        public async Task StartScanningAsync()
        {
            try
            {
                await BluetoothDevices.StartScanningAsync();
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }

        public async Task StopBackgroundThreadAsync()
        {
            try
            {
                await BluetoothDevices.StopBackgroundThreadAsync();
            }
            catch (Exception e)
            {
                AnalyticsHelper.LogException(e);
            }
        }

        public async Task StopScanningAsync()
        {
            try
            {
                await BluetoothDevices.StopScanningAsync();
            }
            catch (Exception e)
            {
                Helpers.AnalyticsHelper.LogException(e);
            }
        }

        /// <summary>
        /// Returns the added-devices list itself, not a copy and not filtered by connection status,
        /// so callers see later changes to it.
        /// </summary>
        public ObservableCollection<BluetoothDeviceMetadata> GetConnectedDevices()
        {
            return _addedDevices;
        }
    }
}
