using System.IO;
using System.Reflection;

namespace SafetyApp.Core.Services
{
    /// <summary>
    /// Provides a method of reading a text file embedded as a resource in the main assembly.
    /// </summary>
    public class EmbeddedResourceTextReader : IEmbeddedResourceTextReader
    {
        private readonly Assembly _assembly;

        /// <summary>
        /// Instantiates EmbeddedResourceTextReader against the current assembly containing the reader.
        /// </summary>
        public EmbeddedResourceTextReader() : this(typeof(EmbeddedResourceTextReader).GetTypeInfo().Assembly)
        {
        }

        /// <summary>
        /// Instantiates EmbeddedResourceTextReader against the specified assembly.
        /// Normally you should use an EmbeddedResourceTextReader instance contstructed from
        /// the main application, not some class library.
        /// </summary>
        /// <param name="assembly">The assembly containing the text file resource.</param>
        public EmbeddedResourceTextReader(Assembly assembly)
        {
            _assembly = assembly ?? throw new System.ArgumentNullException(nameof(assembly));
        }

        /// <inheritdoc/>
        public string ReadText(string fileName)
        {

            // Resource names are prefixed with the assembly name, e.g. assembly "SafetyApp.Core"
            // and file "appsettings.json" give "SafetyApp.Core.appsettings.json". A missing
            // resource returns a null stream and StreamReader throws ArgumentNullException.
            using (var reader = new StreamReader(_assembly.GetManifestResourceStream($"{_assembly.GetName().Name}.{fileName}")))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
