/*
 * Wraps a command service with one method per user action: check-in, custom check-in, end of
 * monitoring, emergency, data report and GPS. Each method builds a short command array, sends it
 * with the stored Credentials and keeps the reply in CurrentUserInfo. Most actions come in three
 * forms: the bare command, the command followed by a ReportDataCommand, or the command carrying
 * audio on itself. IsMonitored and IsInEmergency read only the status of the most recent reply, so
 * they change only when one of these methods completes.
 */
using System.Globalization;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.API.Client.Services;
using Garviro.LanriNo.API.Client.V1.Services;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Helpers;
using Garviro.LanriNo.WebApi.Library.Media;
using Garviro.LanriNo.WebApi.Library.Models;

namespace Garviro.LanriNo.API.Client.V1.Models
{
    /// <summary>
    /// Each operation sends its commands in one request that always ends with GetUserInfoCommand,
    /// so the reply carries fresh status. The returned UserInfo replaces CurrentUserInfo.
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// Every request goes through this service. With the URL constructor it is a
        /// CommandService, which keeps one UserInfo and returns that same object from every call.
        /// After the first call, CurrentUserInfo therefore refers to the service's object, and
        /// later calls update it in place.
        /// </summary>
        private readonly ICommandService _commandService;

        public UserInfo CurrentUserInfo { get; private set; }
        
        /// <summary>
        /// Write-only from outside. The same object is passed to every request; the service does
        /// not alter it.
        /// </summary>
        public UserCredentials Credentials { private get; set; }

        /// <summary>
        /// Credentials start as a new UserCredentials, so they must be set before the first request
        /// or those default values are sent.
        /// </summary>
        public Worker(ICommandService commandService)
        {
            _commandService = commandService;
            Credentials = new UserCredentials();
            CurrentUserInfo = new UserInfo();
        }

        /// <summary>
        /// Differs from the other constructor only in creating its own CommandService for the given
        /// endpoint. The order of the two property assignments does not matter.
        /// </summary>
        public Worker(string apiUrl)
        {
            _commandService = new CommandService(apiUrl);
            CurrentUserInfo = new UserInfo();
            Credentials = new UserCredentials();
        }

        /// <summary>
        /// Both emergency states count as monitored. NOT_MONITORED, INVALID_LOGIN and UNKNOWN do
        /// not.
        /// </summary>
        public bool IsMonitored => CurrentUserInfo.UserStatus == UserStatus.OK || IsInEmergency;

        /// <summary>
        /// Only the two emergency states count, so IsMonitored is true for OK and for these two
        /// states.
        /// </summary>
        public bool IsInEmergency => CurrentUserInfo.UserStatus == UserStatus.PANIC_EMERGENCY || CurrentUserInfo.UserStatus == UserStatus.UNCONFIRMED_EMERGENCY;

        #region Get User Status

        /// <summary>
        /// Sends only the status request, so it reads the state without acting on it.
        /// </summary>
        public async Task<UserInfo> GetUserInfo()
        {
            CommandBase[] commands = { new GetUserInfoCommand() };
            // If SendCommands throws, as CommandService does on network errors and timeouts, this
            // assignment is skipped and CurrentUserInfo keeps the previous reply.
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion

        #region Checkin

        public async Task<UserInfo> Checkin()
        {
            // GetUserInfoCommand comes last so the status read back reflects the check-in.
            CommandBase[] commands = { new OkCommand(), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> Checkin(string data)
        {
            // The data goes as its own command, placed between the check-in and the status
            // request.
            CommandBase[] commands = { new OkCommand(), new ReportDataCommand(data), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        /// <summary>
        /// Unlike Checkin(string), this batch has no ReportDataCommand, so audio and data cannot be
        /// sent together through these overloads.
        /// </summary>
        public async Task<UserInfo> Checkin(string audio, AudioContainer container, AudioEncoding encoding)
        {
            // The audio travels on the OkCommand itself. AudioType is "container/encoding", built
            // from the enum names.
            OkCommand okCommand = new OkCommand() { AudioType = container + @"/" + encoding, AudioData = audio };
            CommandBase[] commands = { okCommand, new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion

        #region Custom Checkin

        /// <summary>
        /// The time string is passed to SetNextCommand without parsing.
        /// </summary>
        public async Task<UserInfo> CustomCheckin(string time)
        {
            // A custom check-in sends SetNextCommand in place of OkCommand; no OkCommand is
            // included in this batch. Whether the time string is valid is left to the server's
            // reply.
            CommandBase[] commands = { new SetNextCommand(time), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> CustomCheckin(string data, string time)
        {
            // Uses the same order as Checkin(string): the action first, then the data, then the
            // status request.
            CommandBase[] commands = { new SetNextCommand(time), new ReportDataCommand(data), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> CustomCheckin(string audio, AudioContainer container, AudioEncoding encoding, string time)
        {
            // The audio is attached to SetNextCommand in the same way the audio check-in attaches
            // it to OkCommand.
            SetNextCommand setNextCommand = new SetNextCommand(time) { AudioType = container + @"/" + encoding, AudioData = audio };
            CommandBase[] commands = { setNextCommand, new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion

        #region EndMonitoring

        public async Task<UserInfo> EndMonitoring()
        {
            // End is sent before the status request, so the returned state already reflects it.
            CommandBase[] commands = { new EndCommand(), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> EndMonitoring(string data)
        {
            // The data follows EndCommand in the same request, so it is sent alongside ending
            // monitoring rather than after a separate round trip.
            CommandBase[] commands = { new EndCommand(), new ReportDataCommand(data), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> EndMonitoring(string audio, AudioContainer container, AudioEncoding encoding)
        {
            EndCommand endCommand = new EndCommand() { AudioType = container + @"/" + encoding, AudioData = audio };
            CommandBase[] commands = { endCommand, new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion

        #region Emergency

        /// <summary>
        /// IsInEmergency becomes true only if the server's reply maps to PANIC_EMERGENCY or
        /// UNCONFIRMED_EMERGENCY; sending the command alone does not change the local status.
        /// </summary>
        public async Task<UserInfo> Emergency()
        {
            CommandBase[] commands = { new EmergencyCommand(), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> Emergency(string data)
        {
            CommandBase[] commands = { new EmergencyCommand(), new ReportDataCommand(data), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        public async Task<UserInfo> Emergency(string audio, AudioContainer container, AudioEncoding encoding)
        {
            EmergencyCommand emergencyCommand = new EmergencyCommand() { AudioType = container + @"/" + encoding, AudioData = audio };
            CommandBase[] commands = { emergencyCommand, new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion

        #region SendData

        /// <summary>
        /// Sends the data without an OkCommand, so unlike Checkin(string) it does not count as a
        /// check-in.
        /// </summary>
        public async Task<UserInfo> ReportData(string data)
        {
            CommandBase[] commands = { new ReportDataCommand(data), new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion

        #region Send GPS

        /// <summary>
        /// Example: a latitude of 51.5 is sent as "51.5"; under a culture that uses a comma as the
        /// decimal separator, plain ToString would give "51,5".
        /// </summary>
        public async Task<UserInfo> SendGPS(double latitude, double longitude)
        {
            // Invariant, so the decimal separator is a point whatever the device's culture.
            var command = new GPSCommand() { Latitude = latitude.ToString(CultureInfo.InvariantCulture), Longitude = longitude.ToString(CultureInfo.InvariantCulture) };
            CommandBase[] commands = { command, new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        /// <summary>
        /// The coordinates are formatted as in the other overload, and the full location is also
        /// sent as JSON in GPSDetails.
        /// </summary>
        public async Task<UserInfo> SendGPS(EventLocationData locationData)
        {
            var command = new GPSCommand()
            {
                Latitude = locationData.Latitude.ToString(CultureInfo.InvariantCulture),
                Longitude = locationData.Longitude.ToString(CultureInfo.InvariantCulture),
                GPSDetails = LocationHelper.SerializeEventLocationToJson(locationData)
            };
            CommandBase[] commands = { command, new GetUserInfoCommand() };
            CurrentUserInfo = await _commandService.SendCommands(Credentials, commands);
            return CurrentUserInfo;
        }

        #endregion
    }
}
