/*
 * Wraps a Plugin.BLE IDevice behind async operations, each returning an IBluetoothTaskResult that
 * carries a message, an error flag and an exception. ConnectAsync also yields a
 * CancellationTokenSource, and GetBatteryLevelAsync yields a double.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace Garviro.Essentials.Models
{
    public interface IBluetoothDevice
    {
        IDevice Device { get; set; }

        Task<IBluetoothTaskResult<CancellationTokenSource>> ConnectAsync();

        Task<IBluetoothTaskResult> DisconnectAsync();

        Task<IBluetoothTaskResult<double>> GetBatteryLevelAsync();

        Task<IBluetoothTaskResult> AcknowledgeLongPressAsync(bool clearLED);

        Task<IBluetoothTaskResult> SoundButtonAlertAsync(bool turnOff = false);
    }
}
