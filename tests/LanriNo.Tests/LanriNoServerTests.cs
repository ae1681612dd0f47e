using System;
using System.IO;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Models;
using LanriNo.Server;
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
            _server = LanriNoServer.Start(_port, Path.Combine(AppContext.BaseDirectory, ServerData.FileName));
        }

        public void Dispose() => _server.Dispose();

        private Worker NewWorker() =>
            new Worker($"http://127.0.0.1:{_port}/api/lanrino") { Credentials = new UserCredentials("42", "jdoe", "secret") };

        private static void AssertNextReport(double minutes, UserInfo info) =>
            Assert.InRange(info.NextReport.TotalMinutes, minutes - 0.1, minutes);

        [Fact]
        public async Task SendGpsAndReportDataKeepTheStatus()
        {
            var worker = NewWorker();
            await worker.Checkin();

            var info = await worker.SendGPS(new EventLocationData(59.91, 10.75, DateTime.UtcNow, default, horizontalAccuracy: 12));
            Assert.Equal(59.91, info.UserInfoDto.LastLocation.Latitude);
            Assert.Equal(10.75, info.UserInfoDto.LastLocation.Longitude);
            Assert.Equal(12, info.UserInfoDto.LastLocation.Accuracy);

            info = await worker.ReportData("all fine <here> & now");
            Assert.Equal(UserStatus.OK, info.UserStatus);
            AssertNextReport(60, info);
        }
    }
}
