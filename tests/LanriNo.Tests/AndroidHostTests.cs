using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    /// The app started as Android starts it, by the host program in its own process, against the
    /// stand-in server on a free port, with a fresh device data folder for each test.
    /// </summary>
    public sealed class AndroidHostTests : IDisposable
    {
        private static readonly string[] s_login =
        {
            "type CompanyIdEntry 42", "type UserIdEntry jdoe", "type PasswordEntry secret", "answer OK", "toggle switchTerms", "tap Log in", "tap Skip"
        };

        private readonly int _port = LoopbackApi.FreePort();
        private readonly string _data = Directory.CreateTempSubdirectory("lanrino-device").FullName;
        private string _users = Path.Combine(AppContext.BaseDirectory, ServerData.FileName);
        private IHost _server;

        public void Dispose()
        {
            _server?.Dispose();
            Directory.Delete(_data, true);
        }

        private string RunHost(params string[] commands)
        {
            _server ??= LanriNoServer.Start(_port, _users);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The host's own build output, beside this project's: bin/<configuration>/net10.0.
            string hostDll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "LanriNo.Tests"), Path.Combine("stubs", "AndroidHost")), "AndroidHost.dll");
            foreach (string argument in new[] { hostDll, "--data", _data, "--port", _port.ToString() })
            {
                start.ArgumentList.Add(argument);
            }
            using var host = Process.Start(start);
            Task<string> output = host.StandardOutput.ReadToEndAsync();
            foreach (string command in commands)
            {
                host.StandardInput.WriteLine(command);
            }
            host.StandardInput.Close();
            Assert.True(host.WaitForExit(300_000));
            return output.Result;
        }

        private static string FirstScreen(string output) => output.Substring(output.IndexOf("== ", StringComparison.Ordinal)).Split("\n> ")[0];

        private static string After(string output, string command) => output.Substring(output.IndexOf("> " + command, StringComparison.Ordinal)).Split("\n> ")[0];

        private Task<UserInfo> ServerUserInfoAsync() => new Worker($"http://127.0.0.1:{_port}/api/lanrino") { Credentials = new UserCredentials("42", "jdoe", "secret") }.GetUserInfo();

        [Fact]
        public void FirstStartShowsLoginAndTheStartAfterLoginShowsMainWithTheUsersStatus()
        {
            Assert.StartsWith("== LoginPage", FirstScreen(RunHost(s_login)));

            string main = FirstScreen(RunHost());

            Assert.StartsWith("== MainPage", main);
            Assert.Contains("lblUserName \"Doe, Jane [jdoe]\"", main);
            Assert.Contains("lblStatus \"Not monitored\"", main);
        }

        [Fact]
        public void CheckinReminderFiresWithTheAppClosed()
        {
            // Without push notifications the app schedules the check-in reminders itself.
            _users = Path.Combine(_data, "users.json");
            File.WriteAllText(_users, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, ServerData.FileName)).Replace("\"PushNotifications\": true", "\"PushNotifications\": false"));

            string output = RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "quit", "fire" }).ToArray());

            Assert.Contains("[device] notification: ", output.Substring(output.IndexOf("> fire", StringComparison.Ordinal)));
        }

        [Fact]
        public void SettingsPersistAcrossARestart()
        {
            // The motion switches are enabled while the user is monitored.
            RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "menu Settings", "answer OK", "toggle GPSBreadcrumbs", "pick picker Only in an emergency", "toggle ShakeForEmergencySwitch", "toggle FallImpactDetectionSwitch", "toggle AlertSoundLocalNotificationsSwitch", "back" }).ToArray());

            string settings = After(RunHost("menu Settings"), "menu Settings");

            Assert.Contains("switch GPSBreadcrumbs off", settings);
            Assert.Contains("picker picker \"Only in an emergency\"", settings);
            Assert.Contains("switch NoMotionDetectionSwitch off", settings);
            Assert.Contains("switch ShakeForEmergencySwitch on", settings);
            Assert.Contains("switch FallImpactDetectionSwitch on", settings);
            Assert.Contains("switch AlertSoundLocalNotificationsSwitch on", settings);
        }

        [Fact]
        public async Task CheckinSendsThePositionAndStartsBreadcrumbs()
        {
            string output = RunHost(s_login.Concat(new[] { "gps 59.91 10.75", "tap buttonCheckinReport", "tap Send without message", "answer Yes" }).ToArray());

            Assert.Contains("[device] foreground: LocationUpdatesService", After(output, "answer Yes"));
            var position = (await ServerUserInfoAsync()).UserInfoDto.LastLocation;
            Assert.Equal(59.91, position.Latitude, 5);
            Assert.Equal(10.75, position.Longitude, 5);
        }

        [Fact]
        public async Task ShakeInTheBackgroundNotifiesAndTheMotionCountdownSendsTheEmergency()
        {
            string output = RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "menu Settings", "answer OK", "toggle ShakeForEmergencySwitch", "toggle AlertSoundLocalNotificationsSwitch", "back", "home", "accel shake", "open", "wait 21" }).ToArray());

            Assert.Matches(@"Alert: Shake for emergency detected\..* \[Alerts\]", After(output, "accel shake"));
            Assert.Contains("MotionDetectionPage", After(output, "open"));
            Assert.Contains("label lblCountdown \"1", After(output, "open"));
            Assert.Equal(UserStatus.PANIC_EMERGENCY, (await ServerUserInfoAsync()).UserStatus);
        }

        [Fact]
        public async Task PanicButtonConnectsWithItsBatteryAndItsClickChecksInAndLongPressRaisesEmergency()
        {
            string output = RunHost(s_login.Concat(new[] { "ble add V.ALRT-1", "ble battery V.ALRT-1 3", "menu Bluetooth devices", "tap add.png", "select BLDevicesListView V.ALRT-1", "ble click V.ALRT-1", "ble longpress V.ALRT-1", "tap Delete" }).ToArray());

            string connected = After(output, "select BLDevicesListView");
            Assert.Contains("V.ALRT-1: Battery low", connected);
            Assert.Contains("- V.ALRT-1 | Single click | Check in | Long press | Emergency | Battery | 3% | Status | Connected | [Delete]", connected);
            Assert.Contains("V.ALRT-1: Check-in sent", After(output, "ble click"));
            Assert.Contains("V.ALRT-1: Emergency sent", After(output, "ble longpress"));
            Assert.DoesNotContain("- V.ALRT-1", After(output, "tap Delete"));
            Assert.Equal(UserStatus.PANIC_EMERGENCY, (await ServerUserInfoAsync()).UserStatus);
        }

        [Fact]
        public async Task HardwareKeysActOnlyWhenHeldOverTwoSeconds()
        {
            string output = RunHost(s_login.Concat(new[] { "key yellow down", "wait 3", "key yellow up", "key green down", "wait 1", "key green up", "key green down", "wait 3", "key green up", "key sos down", "wait 3", "key sos up" }).ToArray());

            string[] greenUps = output.Split("> key green up").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
            Assert.Contains("lblStatus \"Monitored\"", greenUps[0]);
            Assert.Contains("lblStatus \"Not monitored\"", greenUps[1]);
            Assert.Equal(UserStatus.PANIC_EMERGENCY, (await ServerUserInfoAsync()).UserStatus);
        }

        [Fact]
        public async Task YellowKeyHeldThreeSecondsChecksIn()
        {
            RunHost(s_login.Concat(new[] { "key yellow down", "wait 3", "key yellow up" }).ToArray());

            var worker = new Worker($"http://127.0.0.1:{_port}/api/lanrino") { Credentials = new UserCredentials("42", "jdoe", "secret") };
            Assert.Equal(UserStatus.OK, (await worker.GetUserInfo()).UserStatus);
        }
    }
}
