/*
 * Runs the Worker client's calls (user info, check-ins, emergency, GPS and data reports) over HTTP
 * against LanriNoServer, hosted on a free loopback port and loaded from the ServerData file next
 * to the test assembly. xUnit creates the class and calls Dispose once per test, so every test
 * starts from the shipped users with no state left by another test. NewWorker builds a client for
 * a user, and results come back as UserInfo, whose status, next report and UserInfoDto are
 * asserted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Models;
using LanriNo.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace LanriNo.Tests
{
    /// <summary>
    /// The Worker jobs against the stand-in server, started afresh for each test with its shipped
    /// users (jdoe: 60 min interval, 8 h maximum).
    /// </summary>
    public sealed class LanriNoServerTests : IDisposable
    {
        private readonly int _port = LoopbackApi.FreePort();
        private readonly IHost _server;

        public LanriNoServerTests()
        {
            // The data file is read from the build output, so it must be copied there with the
            // tests.
            _server = LanriNoServer.Start(_port, Path.Combine(AppContext.BaseDirectory, ServerData.FileName));
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// The first credential is always "42"; user and password default to jdoe's valid login.
        /// </summary>
        private Worker NewWorker(string user = "jdoe", string password = "secret") =>
            new Worker($"http://127.0.0.1:{_port}/api/lanrino") { Credentials = new UserCredentials("42", user, password) };

        /// <summary>
        /// NextReport counts down from when the server answered, so 60 accepts 59.9 to 60 minutes,
        /// up to six seconds of delay.
        /// </summary>
        private static void AssertNextReport(double minutes, UserInfo info) =>
            Assert.InRange(info.NextReport.TotalMinutes, minutes - 0.1, minutes);

        [Fact]
        public async Task GetUserInfoAfterLoginGivesTheNewUserNotMonitored()
        {
            // This user's password holds & < >, which the client HTML-encodes, on every request.
            var worker = NewWorker("asmith", "s&fe<1>");
            await worker.GetUserInfo();
            // Only the second result is checked, after the first request has already gone through.
            var info = await worker.GetUserInfo();

            Assert.Equal(UserStatus.NOT_MONITORED, info.UserStatus);
            Assert.Equal("Smith, Alex [asmith]", info.UserName);
            Assert.Equal(TimeSpan.Zero, info.NextReport);
            Assert.Equal(30, info.UserInfoDto.ReportInterval);
            Assert.Equal(TimeSpan.FromHours(2), info.UserInfoDto.MaximumReportInterval);
            Assert.Equal("Acme Field & Safety", info.UserInfoDto.Company.Name);
        }

        [Fact]
        public async Task WrongPasswordGivesInvalidLogin()
        {
            var info = await NewWorker(password: "wrong").GetUserInfo();

            Assert.Equal(UserStatus.INVALID_LOGIN, info.UserStatus);
            Assert.Equal(TimeSpan.Zero, info.NextReport);
        }

        [Fact]
        public async Task CheckinCustomCheckinAndEndMonitoringSetTheNextReport()
        {
            var worker = NewWorker();

            var info = await worker.Checkin();
            Assert.Equal(UserStatus.OK, info.UserStatus);
            AssertNextReport(60, info);

            info = await worker.CustomCheckin("back at 5", "90");
            Assert.Equal(UserStatus.OK, info.UserStatus);
            AssertNextReport(90, info);

            // Above the user's 8 h maximum: refused, the next report stays.
            AssertNextReport(90, await worker.CustomCheckin("600"));

            info = await worker.EndMonitoring();
            Assert.Equal(UserStatus.NOT_MONITORED, info.UserStatus);
            Assert.Equal(TimeSpan.Zero, info.NextReport);
        }

        [Fact]
        public async Task EmergencyKeepsTheNextReport()
        {
            var worker = NewWorker();
            await worker.Checkin();

            var info = await worker.Emergency("help");

            Assert.Equal(UserStatus.PANIC_EMERGENCY, info.UserStatus);
            AssertNextReport(60, info);
            Assert.True(worker.IsInEmergency);
        }

        [Fact]
        public async Task SendGpsAndReportDataKeepTheStatus()
        {
            var worker = NewWorker();
            await worker.Checkin();

            // The accuracy of 12 passed here must come back as LastLocation.Accuracy.
            var info = await worker.SendGPS(new EventLocationData(59.91, 10.75, DateTime.UtcNow, default, horizontalAccuracy: 12));
            Assert.Equal(59.91, info.UserInfoDto.LastLocation.Latitude);
            Assert.Equal(10.75, info.UserInfoDto.LastLocation.Longitude);
            Assert.Equal(12, info.UserInfoDto.LastLocation.Accuracy);

            // A phone that writes numbers as Norwegian does: a decimal comma and the minus sign U+2212.
            var norwegian = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            norwegian.NumberFormat.NumberDecimalSeparator = ",";
            norwegian.NumberFormat.NegativeSign = "\u2212";
            // Left set for the rest of the test, so the next two requests go out under this
            // culture.
            CultureInfo.CurrentCulture = norwegian;
            // Returning -21.94 shows the longitude reached the server with its sign and decimal
            // part intact despite the comma and U+2212.
            Assert.Equal(-21.94, (await worker.SendGPS(64.15, -21.94)).UserInfoDto.LastLocation.Longitude);

            info = await worker.ReportData("all fine <here> & now in Łódź");
            Assert.Equal(UserStatus.OK, info.UserStatus);
            AssertNextReport(60, info);
            // The server's own record for jdoe: Received must hold exactly one ReportDataCommand
            // whose text kept <, >, & and the non-ASCII letters.
            var received = _server.Services.GetRequiredService<ServerData>().FindUser("42", "jdoe", "secret").Received;
            Assert.Equal("all fine <here> & now in Łódź", Assert.IsType<ReportDataCommand>(Assert.Single(received)).Data);
        }
    }
}
