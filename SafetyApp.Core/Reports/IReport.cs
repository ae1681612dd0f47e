using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Library.Media;

namespace SafetyApp.Core.Reports
{
    /// <summary>
    /// A report waiting for its attachment: none, a text, or a voice recording. Each way sends it
    /// to the server once.
    /// </summary>
    public interface IReport
    {
        Task NoMessage();

        Task TextMessage(string data);

        /// <summary>
        /// audio is the Base64 recording the device made (AAC in an MP4 file).
        /// </summary>
        Task VoiceMessage(string audio);
    }

    internal static class RecordedAudio
    {
        public const AudioContainer Container = AudioContainer.M4A;
        public const AudioEncoding Encoding = AudioEncoding.AAC;
    }
}
