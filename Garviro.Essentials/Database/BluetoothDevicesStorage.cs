using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Abstractions.Model;
using Xamarin.Essentials;

namespace Garviro.Essentials.Database
{
    /// <summary>
    /// Keeps the known panic buttons in the app preferences as JSON, so they survive a restart.
    /// </summary>
    internal static class BluetoothDevicesStorage
    {
        const string BLUETOOTH_DEVICES_KEY = "BluetoothDevicesKey";

        /// <summary>
        /// Null when nothing has been stored yet.
        /// </summary>
        internal static IEnumerable<BluetoothDeviceMetadata> GetBluetoothDevices()
        {
            string json = Preferences.Get(BLUETOOTH_DEVICES_KEY, string.Empty);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<BluetoothDeviceMetadata>>(json);
        }

        internal static void SetBluetoothDevices(IEnumerable<BluetoothDeviceMetadata> devices)
        {
            Preferences.Set(BLUETOOTH_DEVICES_KEY, JsonConvert.SerializeObject(devices));
        }
    }
}
