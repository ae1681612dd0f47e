/*
 * Gathers the fixed values the VALRT model uses: devices are recognised by the name prefix,
 * notified button bytes are compared with Click and LongPress, the other bytes are written back as
 * commands, and the Guids locate the GATT services and characteristics.
 */
using System;

namespace Garviro.Essentials.Constants
{
    /// <summary>
    /// The V.ALRT panic button's name prefix, GATT ids and one-byte button values and commands.
    /// </summary>
    public static class VALRTConstants
    {
        public const string NamePrefix = "V.ALRT";
        public const byte Click = 0x01;
        public const byte LongPress = 0x02;
        public const byte Acknowledge = 0x03;
        public const byte AcknowledgeClearLED = 0x04;
        public const byte AlertOn = 0x05;
        public const byte AlertOff = 0x06;
        public static readonly Guid ButtonService = new Guid("6c0e0001-2b4f-4a3e-9d5b-6c616e72694e");
        public static readonly Guid ButtonCharacteristic = new Guid("6c0e0002-2b4f-4a3e-9d5b-6c616e72694e");
        /// <summary>
        /// Both battery ids are standard 16-bit ids written in the Bluetooth base form.
        /// </summary>
        public static readonly Guid BatteryService = new Guid("0000180f-0000-1000-8000-00805f9b34fb");
        public static readonly Guid BatteryLevelCharacteristic = new Guid("00002a19-0000-1000-8000-00805f9b34fb");
    }
}
