using System;
using Garviro.LanriNo.WebApi.Library.Enums;

namespace Garviro.LanriNo.WebApi.Library.Models
{
    /// <summary>
    /// Stores device hardware information.
    /// </summary>
    [Serializable]
    public struct DeviceInfo
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo" /> structure.
        /// </summary>
        /// <param name="platform">The platform identification. Cannot be <c>null</c>.</param>
        /// <param name="model">The device model. Cannot be <c>null</c>.</param>
        /// <param name="battery">The battery information.</param>
        /// <exception cref="ArgumentNullException">
        /// If either <paramref name="platform" /> or <paramref name="model" /> is <c>null</c>.
        /// </exception>
        public DeviceInfo(string platform, string model, PowerInfo battery)
        {
            // The property setters run no checks, so the non-null rule holds only for values set
            // through this constructor.
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));

            if (model == null)
                throw new ArgumentNullException(nameof(model));

            Platform = platform;
            Model = model;
            // PowerInfo is a struct, so the battery value is copied into this instance.
            Battery = battery;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the platform description, not <c>null</c>.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Gets the device model description, not <c>null</c>.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Gets the battery information.
        /// </summary>
        public PowerInfo Battery { get; set; }

        #endregion Properties
    }
}
