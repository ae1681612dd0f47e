/*
 * Drives one V.ALRT button over Bluetooth LE. ConnectAsync connects, stores the button
 * characteristic in _button and subscribes to its notifications; Button_ValueUpdated turns each
 * notified byte into ButtonClicked or ButtonLongPressed. The write commands need that stored
 * characteristic, so they work only after a successful ConnectAsync. Every async member catches
 * its exceptions and returns them in a result object instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garviro.Essentials.Events;
using static Garviro.Essentials.Constants.VALRTConstants;
using Plugin.Abstractions.Model;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Garviro.Essentials.Models
{
    /// <summary>
    /// The V.ALRT panic button. Its button characteristic notifies one byte per press (Click or
    /// LongPress); its battery level is the standard Bluetooth battery characteristic, in percent.
    /// </summary>
    public class VALRT : IBluetoothDevice
    {
        private readonly IAdapter _adapter;
        /// <summary>
        /// Null until ConnectAsync reaches the button characteristic; a write before then throws
        /// inside WriteButtonAsync and comes back as an error result.
        /// </summary>
        private ICharacteristic _button;

        public VALRT(IAdapter adapter, IDevice device)
        {
            _adapter = adapter;
            Device = device;
        }

        public IDevice Device { get; set; }

        public event EventHandler<BluetoothDeviceEventArgs> ButtonClicked;

        public event EventHandler<BluetoothDeviceEventArgs> ButtonLongPressed;

        /// <summary>
        /// False for a null device or name; the prefix match ignores case, so "v.alrt 42" counts.
        /// </summary>
        public static bool IsVALRT(IDevice device) =>
            device?.Name != null && device.Name.StartsWith(NamePrefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Connects by id and attaches a VALRT to the metadata.
        /// </summary>
        public static async Task<IBluetoothTaskResult<CancellationTokenSource>> ConnectToKnownDeviceAsync(IAdapter adapter, BluetoothDeviceMetadata deviceMetadata)
        {
            try
            {
                IDevice device = await adapter.ConnectToKnownDeviceAsync(deviceMetadata.Id);
                var valrt = new VALRT(adapter, device);
                // The metadata is filled before ConnectAsync runs, so it keeps the device and
                // VALRT even when that step returns an error; if the adapter call throws, the
                // metadata is left unchanged.
                deviceMetadata.Device = device;
                deviceMetadata.BluetoothDevice = valrt;
                return await valrt.ConnectAsync();
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult<CancellationTokenSource>(ex);
            }
        }

        public async Task<IBluetoothTaskResult<CancellationTokenSource>> ConnectAsync()
        {
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();
                // Skips connecting when the device already reports Connected, so a second call
                // only looks up the characteristic again.
                if (Device.State != DeviceState.Connected)
                {
                    await _adapter.ConnectToDeviceAsync(Device, cancellationTokenSource.Token);
                }
                // A null service makes the next line throw, which the catch turns into an error
                // result.
                IService service = await Device.GetServiceAsync(ButtonService);
                _button = await service.GetCharacteristicAsync(ButtonCharacteristic);
                // Removing before adding keeps one subscription when ConnectAsync runs again;
                // otherwise each press would raise its event twice.
                _button.ValueUpdated -= Button_ValueUpdated;
                _button.ValueUpdated += Button_ValueUpdated;
                await _button.StartUpdatesAsync();
                return new BluetoothTaskResult<CancellationTokenSource>(cancellationTokenSource);
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult<CancellationTokenSource>(ex);
            }
        }

        public async Task<IBluetoothTaskResult> DisconnectAsync()
        {
            try
            {
                if (_button != null)
                {
                    // Unsubscribes before stopping updates so no press is reported while the
                    // device is being disconnected.
                    _button.ValueUpdated -= Button_ValueUpdated;
                    await _button.StopUpdatesAsync();
                }
                await _adapter.DisconnectDeviceAsync(Device);
                return new BluetoothTaskResult();
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        /// <summary>
        /// NaN when the button has no battery characteristic.
        /// </summary>
        public async Task<IBluetoothTaskResult<double>> GetBatteryLevelAsync()
        {
            try
            {
                // A missing service, missing characteristic or empty read gives NaN; the first
                // byte is the percentage, so a read of { 85 } gives 85.0.
                IService service = await Device.GetServiceAsync(BatteryService);
                ICharacteristic level = service == null ? null : await service.GetCharacteristicAsync(BatteryLevelCharacteristic);
                byte[] value = level == null ? null : await level.ReadAsync();
                return new BluetoothTaskResult<double>(value == null || value.Length == 0 ? double.NaN : value[0]);
            }
            catch (Exception ex)
            {
                // On an exception Result keeps its default of 0, so callers must check HasError
                // first.
                return new BluetoothTaskResult<double>(ex);
            }
        }

        public Task<IBluetoothTaskResult> AcknowledgeLongPressAsync(bool clearLED) =>
            WriteButtonAsync(clearLED ? AcknowledgeClearLED : Acknowledge);

        /// <summary>
        /// Sends AlertOn by default and AlertOff when turnOff is true.
        /// </summary>
        public Task<IBluetoothTaskResult> SoundButtonAlertAsync(bool turnOff = false) =>
            WriteButtonAsync(turnOff ? AlertOff : AlertOn);

        private async Task<IBluetoothTaskResult> WriteButtonAsync(byte command)
        {
            try
            {
                await _button.WriteAsync(new[] { command });
                return new BluetoothTaskResult();
            }
            catch (Exception ex)
            {
                return new BluetoothTaskResult(ex);
            }
        }

        private void Button_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // Only the first byte counts; empty values and bytes other than Click or LongPress
            // raise nothing.
            byte[] value = e.Characteristic.Value;
            if (value == null || value.Length == 0)
            {
                return;
            }
            if (value[0] == Click)
            {
                ButtonClicked?.Invoke(this, new BluetoothDeviceEventArgs(this));
            }
            else if (value[0] == LongPress)
            {
                ButtonLongPressed?.Invoke(this, new BluetoothDeviceEventArgs(this));
            }
        }
    }
}
