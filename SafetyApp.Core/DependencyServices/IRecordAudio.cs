using System.Threading.Tasks;

namespace SafetyApp.Core.DependencyServices
{
    public interface IRecordAudio
    {
        /// <summary>
        /// True when the recorder started.
        /// </summary>
        Task<bool> Start();

        /// <summary>
        /// The recording as Base64 text.
        /// </summary>
        Task<string> Stop();
    }
}
