using System;
using System.Collections.Generic;
using System.Linq;
using Garviro.Essentials.Config;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Represents a collection of GPS configuration settings.
    /// </summary>
    public abstract class GpsConfigCollection
    {
        /// <summary>
        /// Lower bound for the constructor check; an empty collection is rejected.
        /// </summary>
        private const int MinimumConfigurations = 1;

        /// <summary>Identifier for the high-speed GPS configuration.</summary>
        public const string HighSpeedConfigId = "HighSpeed";

        /// <summary>Identifier for the medium-speed GPS configuration.</summary>
        public const string MediumSpeedConfigId = "MediumSpeed";

        /// <summary>Identifier for the low-speed GPS configuration.</summary>
        public const string LowSpeedConfigId = "LowSpeed";

        /// <summary>Identifier for the home configuration.</summary>
        public const string HomeConfigId = "Home";

        /// <summary>Identifier for the away configuration.</summary>
        public const string AwayConfigId = "Away";

        /// <summary>Identifier for the default configuration.</summary>
        public const string DefaultConfigId = "Default";

        /// <summary>
        /// Stored as given and enumerated on every lookup, so a lazy sequence is re-evaluated each
        /// time.
        /// </summary>
        private readonly IEnumerable<GpsConfig> _configs;

        /// <summary>
        /// Gets the current instance of <see cref="GpsConfigCollection"/>.
        /// </summary>
        public static GpsConfigCollection Current { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsConfigCollection" /> class.
        /// </summary>
        /// <param name="configs">The configurations.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configs" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="configs" /> must contain at least <see cref="MinimumConfigurations" />
        /// <see cref="GpsConfig" />.
        /// </exception>
        protected GpsConfigCollection(IEnumerable<GpsConfig> configs)
        {
            _configs = configs ?? throw new ArgumentNullException(nameof(configs));
            // Count enumerates the whole sequence once just for validation.
            if (_configs.Count() < MinimumConfigurations)
            {
                throw new ArgumentException($"{nameof(configs)} must contain at least {MinimumConfigurations} {nameof(GpsConfig)}.");
            }
        }

        /// <summary>
        /// Gets the <see cref="GpsConfig"/> with the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public GpsConfig GetConfig(string id)
        {
            // Returns null for an unknown id; when ids repeat, the first match wins.
            return _configs.FirstOrDefault(c => c.Id == id);
        }
    }
}
