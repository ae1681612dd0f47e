/*
 * Sends a check-in through Storage.Worker with no message, a text or a recorded voice message, and
 * stores the returned user info as Storage.CurrentUserInfo; the voice form also passes
 * RecordedAudio's container and encoding.
 */
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Core.Models;

namespace SafetyApp.Core.Reports
{
    public class Checkin : IReport
    {
        private readonly Storage _storage = Storage.Instance;

        public Checkin(UserStatus userStatus)
        {
        }

        public async Task NoMessage()
        {
            _storage.CurrentUserInfo = await _storage.Worker.Checkin();
        }

        public async Task TextMessage(string data)
        {
            _storage.CurrentUserInfo = await _storage.Worker.Checkin(data);
        }

        public async Task VoiceMessage(string audio)
        {
            _storage.CurrentUserInfo = await _storage.Worker.Checkin(audio, RecordedAudio.Container, RecordedAudio.Encoding);
        }
    }
}
