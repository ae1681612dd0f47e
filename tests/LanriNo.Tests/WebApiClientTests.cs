/*
 * Round-trips Worker requests through a LoopbackApi: the server-side parser reads each request
 * back, and XmlGenerator builds each reply, so both directions of the wire format are checked
 * against each other. The tests cover the commands and credentials sent, the mapping of a
 * user-info reply onto UserInfo, and how a 401 or an unreadable reply is reported.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Enums;
using Garviro.LanriNo.WebApi.Library.Models;
using Garviro.LanriNo.WebApi.Library.V1.Xml;
using Newtonsoft.Json;
using Xunit;

namespace LanriNo.Tests
{
    public class WebApiClientTests
    {
        /// <summary>
        /// Builds a success reply with two results: an OkCommand success, then GetUserInfo holding
        /// the user as JSON with its next report due in the given number of seconds.
        /// </summary>
        private static string UserInfoReply(UserState state, double nextReportInSeconds)
        {
            var dto = new UserInfoDto
            {
                FirstName = "Jane",
                LastName = "Doe",
                Login = "jdoe",
                Status = new UserStatusDto { State = state },
                NextReportInSeconds = nextReportInSeconds
            };
            return XmlGenerator.GenerateApiResponseXml(new[]
            {
                XmlGenerator.GenerateCommandWithResultXml(CommandBase.RESULT_SUCCESS, OkCommand.NAME, null, null),
                XmlGenerator.GenerateCommandWithResultXml(JsonConvert.SerializeObject(dto), GetUserInfoCommand.NAME, null, null)
            });
        }

        [Fact]
        public async Task CheckinRequestIsReadBackByTheServerParser()
        {
            LanriNoUserData received = null;
            using var api = new LoopbackApi(data => { received = data; return (200, UserInfoReply(UserState.Ok, 60)); });
            // The password holds <, > and & so the test can see how credentials are escaped in the
            // XML.
            var worker = new Worker(api.Url) { Credentials = new UserCredentials("42", "jdoe", "p<w>&") };

            await worker.CustomCheckin("hello", "90");

            // The parser hands the password back as XML-escaped text, and that escaped form is
            // what the test requires.
            Assert.Equal(new[] { "42", "jdoe", "p&lt;w&gt;&amp;" }, new[] { received.Credentials.CompanyId, received.Credentials.UserId, received.Credentials.Password });
            var commands = received.Commands.ToArray();
            // A custom check-in with a message must send SetNext, then ReportData, then
            // GetUserInfo, in that order.
            Assert.Equal(new[] { SetNextCommand.NAME, ReportDataCommand.NAME, GetUserInfoCommand.NAME }, commands.Select(c => c.Name));
            Assert.Equal("90", ((SetNextCommand)commands[0]).Time);
            Assert.Equal("hello", ((ReportDataCommand)commands[1]).Data);
        }

        [Fact]
        public async Task ReplyBecomesUserInfo()
        {
            using var api = new LoopbackApi(_ => (200, UserInfoReply(UserState.Ok, 3600)));
            var worker = new Worker(api.Url) { Credentials = new UserCredentials("42", "jdoe", "pw") };

            var info = await worker.Checkin();

            // 3600 seconds becomes a one-hour NextReport, the name is laid out as "Last, First
            // [login]", and an OK state leaves the worker monitored.
            Assert.Equal(UserStatus.OK, info.UserStatus);
            Assert.Equal("Doe, Jane [jdoe]", info.UserName);
            Assert.Equal(TimeSpan.FromHours(1), info.NextReport);
            Assert.True(worker.IsMonitored);
        }

        [Theory]
        [InlineData(UserState.NotSystemMonitored, UserStatus.NOT_MONITORED)]
        [InlineData(UserState.PanicEmergency, UserStatus.PANIC_EMERGENCY)]
        [InlineData(UserState.UnconfirmedEmergency, UserStatus.UNCONFIRMED_EMERGENCY)]
        public async Task ServerStatesMapToAppStatus(UserState state, UserStatus expected)
        {
            using var api = new LoopbackApi(_ => (200, UserInfoReply(state, 0)));
            // No credentials are set; only the mapping from server state to app status is under
            // test.
            var worker = new Worker(api.Url);

            Assert.Equal(expected, (await worker.GetUserInfo()).UserStatus);
        }

        [Fact]
        public async Task UnauthorizedGivesInvalidLogin()
        {
            using var api = new LoopbackApi(_ => (401, string.Empty));
            var worker = new Worker(api.Url) { Credentials = new UserCredentials("42", "jdoe", "wrong") };

            // A 401 with an empty body is turned into INVALID_LOGIN with an empty user name, not
            // an exception.
            var info = await worker.GetUserInfo();

            Assert.Equal(UserStatus.INVALID_LOGIN, info.UserStatus);
            Assert.Equal(string.Empty, info.UserName);
        }

        [Fact]
        public async Task UnreadableReplyGivesUnknown()
        {
            // The body holds no command the parser knows. The Worker must report UNKNOWN, and the
            // parser must record an error message for the same text.
            const string reply = "<lanrino_response><bogus/></lanrino_response>";
            using var api = new LoopbackApi(_ => (200, reply));
            var worker = new Worker(api.Url);

            Assert.Equal(UserStatus.UNKNOWN, (await worker.GetUserInfo()).UserStatus);
            Assert.NotEmpty(new XmlParser().ParseXmlResponse(reply).ErrorMsg);
        }
    }
}
