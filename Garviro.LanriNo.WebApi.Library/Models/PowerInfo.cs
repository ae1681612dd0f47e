using System;
using Garviro.LanriNo.WebApi.Library.Enums;

namespace Garviro.LanriNo.WebApi.Library.Models
{
    /// <summary>
    /// Stores power related information.
    /// </summary>
    [Serializable]
    public struct PowerInfo
    {
        #region Fields

        /// <summary>
        /// Gets an instance that indicates the device is powered exclusively from an AC source.
        /// </summary>
        public static readonly PowerInfo AC =
            new PowerInfo(BatteryPowerSource.AC, 1d);

        /// <summary>
        /// Gets an instance holding the Unknown power source.
        /// </summary>
        public static readonly PowerInfo Unknown =
            new PowerInfo(BatteryPowerSource.Unknown, 1d);

        /// <summary>
        /// Limits of the battery level, checked by the constructor.
        /// </summary>
        private const double Max_Battery_Level = 1d;
        private const double Min_Battery_Level = 0d;

        #endregion Fields

        #region Constructors

        internal PowerInfo(BatteryPowerSource powerSource, double batteryLevel)
        {
            PowerSource = powerSource;
            // The negated comparisons send NaN to the exception, because every comparison with NaN
            // is false. Example: 0.5 is accepted, 1.2 throws.
            BatteryLevel = !(batteryLevel < Min_Battery_Level) && !(batteryLevel > Max_Battery_Level) ? batteryLevel :
                throw new ArgumentOutOfRangeException(nameof(batteryLevel),
                    "The value must be between 0 and 1.");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerInfo" /> structure
        /// for a device operating off the battery.
        /// </summary>
        /// <param name="batteryLevel">The battery level.</param>
        public PowerInfo(double batteryLevel)
            : this(BatteryPowerSource.Battery, batteryLevel) { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the power source.
        /// </summary>
        public BatteryPowerSource PowerSource { get; set; }

        /// <summary>
        /// Gets the battery level - between 0 and 1 inclusive.
        /// </summary>
        public double BatteryLevel { get; set; }

        #endregion Properties
    }
}
