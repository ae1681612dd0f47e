/*
 * Sends a custom check-in through Storage.Worker, passing the time kept from the constructor with
 * every message kind, and stores the returned user info as Storage.CurrentUserInfo.
 */
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Client.Models;
using SafetyApp.Core.Models;

namespace SafetyApp.Core.Reports
{
    /// <summary>
    /// Sets the next check-in time, given in minutes as text.
    /// </summary>
    public class CustomCheckin : IReport
    {
        private readonly Storage _storage = Storage.Instance;
        /// <summary>
        /// Passed unchanged on each call, for example "30" for thirty minutes; it is not parsed or
        /// checked here.
        /// </summary>
        private readonly string _time;

        public CustomCheckin(string time, UserStatus userStatus)
        {
            _time = time;
        }

        public async Task NoMessage()
        {
            _storage.CurrentUserInfo = await _storage.Worker.CustomCheckin(_time);
        }

        public async Task TextMessage(string data)
        {
            _storage.CurrentUserInfo = await _storage.Worker.CustomCheckin(data, _time);
        }

        public async Task VoiceMessage(string audio)
        {
            _storage.CurrentUserInfo = await _storage.Worker.CustomCheckin(audio, RecordedAudio.Container, RecordedAudio.Encoding, _time);
        }
    }
}
