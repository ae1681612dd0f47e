/*
 * Ends monitoring through Storage.Worker with no message, a text or a recorded voice message,
 * storing the returned user info as Storage.CurrentUserInfo; voice messages also pass
 * RecordedAudio's container and encoding.
 */
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Core.Models;

namespace SafetyApp.Core.Reports
{
    public class EndMonitoring : IReport
    {
        private readonly Storage _storage = Storage.Instance;

        public EndMonitoring(UserStatus userStatus)
        {
        }

        public async Task NoMessage()
        {
            _storage.CurrentUserInfo = await _storage.Worker.EndMonitoring();
        }

        public async Task TextMessage(string data)
        {
            _storage.CurrentUserInfo = await _storage.Worker.EndMonitoring(data);
        }

        public async Task VoiceMessage(string audio)
        {
            _storage.CurrentUserInfo = await _storage.Worker.EndMonitoring(audio, RecordedAudio.Container, RecordedAudio.Encoding);
        }
    }
}
