using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.API.Client.V1.Models;
using Garviro.LanriNo.WebApi.Client.Models;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Enums;
using Garviro.LanriNo.WebApi.Library.Models;
using LanriNo.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SafetyApp.Core.Resources;
using Xunit;

namespace LanriNo.Tests
{
    /// <summary>
    /// The app started as Android starts it, by the host program in its own process, against the
    /// stand-in server on a free port, with a fresh device data folder for each test.
    /// </summary>
    public sealed class AndroidHostTests : IDisposable
    {
        /// <summary>
        /// The login sequence most tests share: it fills company, user and password, answers a
        /// dialog with OK, accepts the terms, logs in and skips the slides. Tests append further
        /// commands to it.
        /// </summary>
        private static readonly string[] s_login =
        {
            "type CompanyIdEntry 42", "type UserIdEntry jdoe", "type PasswordEntry secret", "answer OK", "toggle switchTerms", "tap Log in", "tap Skip"
        };

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own port and its own
        /// empty device folder.
        /// </summary>
        private readonly int _port = LoopbackApi.FreePort();
        private readonly string _data = Directory.CreateTempSubdirectory("lanrino-device").FullName;
        /// <summary>
        /// The users file the server is started with. UseUsers points this at an edited copy, so it
        /// must run before the first RunHost or Jdoe call starts the server, or the edit is not
        /// seen.
        /// </summary>
        private string _users = Path.Combine(AppContext.BaseDirectory, ServerData.FileName);
        /// <summary>
        /// Started lazily and kept across host runs within one test, so the server's records
        /// outlive app restarts. It is null while a "server down" command is in effect.
        /// </summary>
        private IHost _server;

        /// <summary>
        /// Stops the server if one is still running (it is null after a trailing "server down") and
        /// removes the device folder with everything the app wrote.
        /// </summary>
        public void Dispose()
        {
            _server?.Dispose();
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// Runs the host with the commands; "server down" and "server up" are done here, once the
        /// host has run the commands before them.
        /// </summary>
        private string RunHost(params string[] commands)
        {
            // The server starts only once per test, so later runs and checks see what earlier runs
            // sent.
            _server ??= LanriNoServer.Start(_port, _users);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The phone's clock is not on UTC.
            start.Environment["TZ"] = "Europe/Oslo";
            // The host's own build output, beside this project's: bin/<configuration>/net10.0.
            string hostDll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "LanriNo.Tests"), Path.Combine("stubs", "AndroidHost")), "AndroidHost.dll");
            // The host is launched as dotnet with the dll, "--data" and the folder, then "--port"
            // and the port. The app therefore keeps its files in this test's folder and talks to
            // this test's server.
            foreach (string argument in new[] { hostDll, "--data", _data, "--port", _port.ToString() })
            {
                start.ArgumentList.Add(argument);
            }
            using var host = Process.Start(start);
            var output = new StringBuilder();
            // Released when the host echoes "> wait 0". The host echoes commands in order, so that
            // echo means every command written before it has been taken.
            using var caughtUp = new SemaphoreSlim(0);
            // Lines arrive one at a time from the process's reader.
            host.OutputDataReceived += (s, e) =>
            {
                // At the end of the stream e.Data is null, which only appends a newline.
                output.Append(e.Data).Append('\n');
                if (e.Data == "> wait 0")
                {
                    caughtUp.Release();
                }
            };
            host.BeginOutputReadLine();
            foreach (string command in commands)
            {
                // Server commands never reach the host. The test first makes the host catch up
                // with a "wait 0", then stops the server and, for "server up", starts a new one on
                // the same port and users file. The outage therefore falls exactly between the
                // surrounding commands.
                if (command.StartsWith("server ", StringComparison.Ordinal))
                {
                    host.StandardInput.WriteLine("wait 0");
                    // Waits two minutes at most, so a host that never echoes fails the test here
                    // instead of hanging it.
                    Assert.True(caughtUp.Wait(120_000));
                    _server?.Dispose();
                    _server = command == "server up" ? LanriNoServer.Start(_port, _users) : null;
                    continue;
                }
                host.StandardInput.WriteLine(command);
            }
            // Closing standard input ends the script, and the run then has five minutes in all to
            // exit.
            host.StandardInput.Close();
            Assert.True(host.WaitForExit(300_000));
            // Waits for the last output lines as well.
            host.WaitForExit();
            return output.ToString();
        }

        /// <summary>
        /// Returns everything from the first screen header up to the next command echo, i.e. the
        /// screen the app opened with. For "...\n== LoginPage\n...\n&gt; answer OK..." it gives "==
        /// LoginPage\n...".
        /// </summary>
        private static string FirstScreen(string output) => output.Substring(output.IndexOf("== ", StringComparison.Ordinal)).Split("\n> ")[0];

        /// <summary>
        /// What a command printed (its first run, or a later one): the device's lines and the screen it left.
        /// </summary>
        private static string After(string output, string command, int run = 0) => output.Split("\n> ").Where(s => s.StartsWith(command, StringComparison.Ordinal)).ElementAt(run);

        /// <summary>
        /// Copies the bundled users file with one piece of text replaced and makes the copy the
        /// server's file. The replacement is plain text, so from must match the file's spacing
        /// exactly; if it doesn't match, nothing changes and no error is raised.
        /// </summary>
        private void UseUsers(string from, string to)
        {
            _users = Path.Combine(_data, "users.json");
            File.WriteAllText(_users, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, ServerData.FileName)).Replace(from, to));
        }

        /// <summary>
        /// The text after the last command echo: what the final command printed and the screen it
        /// left.
        /// </summary>
        private static string LastScreen(string output) => output.Split("\n> ").Last();

        /// <summary>
        /// jdoe as the in-process server holds him: status, last position, reports received.
        /// </summary>
        private UserData Jdoe()
        {
            // Starting the server here as well lets a test look at the user before any host run.
            _server ??= LanriNoServer.Start(_port, _users);
            // Returns the record from the ServerData instance the running server uses. Changes
            // made through it, such as the company features, are therefore what the app sees.
            return _server.Services.GetRequiredService<ServerData>().FindUser("42", "jdoe", "secret");
        }

        [Fact]
        public void FirstStartShowsLoginAndTheStartAfterLoginShowsMainWithTheUsersStatus()
        {
            // The first run logs in; its opening screen is still the login page.
            Assert.StartsWith("== LoginPage", FirstScreen(RunHost(s_login)));
            // The password is kept in the device's secure storage, not among its preferences.
            Assert.DoesNotContain("\"secret\"", File.ReadAllText(Path.Combine(_data, "preferences.json")));

            // A second run on the same data folder stands for restarting the app, which now opens
            // on Main because the login was kept.
            string main = FirstScreen(RunHost());

            Assert.StartsWith("== MainPage", main);
            Assert.Contains("lblUserName \"Doe, Jane [jdoe]\"", main);
            Assert.Contains("lblStatus \"Not monitored\"", main);
        }

        [Fact]
        public void CheckinReminderFiresWithTheAppClosed()
        {
            // Without push notifications the app schedules the check-in reminders itself.
            UseUsers("\"PushNotifications\": true", "\"PushNotifications\": false");

            // "quit" closes the app before "fire", so a notification after the fire echo can only
            // come from a reminder scheduled while the app was open.
            string output = RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "quit", "fire" }).ToArray());

            Assert.Contains("[device] notification: ", output.Substring(output.IndexOf("> fire", StringComparison.Ordinal)));
        }

        [Fact]
        public async Task UpdateInfoAlarmShowsAStatusChangedElsewhere()
        {
            // Fetched first so the loop below can watch the status the server holds.
            var user = Jdoe();
            // The host runs on another task so the test can change the status on the server while
            // the app sits in "wait 15". The loop stops once the check-in has reached the server,
            // or when the run ends early.
            Task<string> run = Task.Run(() => RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "wait 15", "fire" }).ToArray()));
            while (user.Status.State != UserState.Ok && !run.IsCompleted)
            {
                await Task.Delay(100);
            }
            // Main reads the status once more when it shows again after the check-in.
            await Task.Delay(5000);
            // Monitoring is ended through the client library, as from another device, not through
            // the app.
            await new Worker($"http://127.0.0.1:{_port}/api/lanrino") { Credentials = new UserCredentials("42", "jdoe", "secret") }.EndMonitoring();

            string output = await run;

            // Index [^2] is the part after "wait 15", which must show the status before the alarm;
            // the last part, after "fire", must show the change.
            Assert.Contains("lblStatus \"Monitored\"", output.Split("\n> ")[^2]);
            Assert.Contains("lblStatus \"Not monitored\"", LastScreen(output));
        }

        [Fact]
        public void CheckinWithTextAndEndMonitoringWithVoiceReachTheServer()
        {
            string output = RunHost(s_login.Concat(new[]
            {
                "tap buttonCheckinReport", "tap Send text instead", "type textEditor All fine", "tap Send", "tap buttonEndReport", "wait 2", "tap Finish",
                "menu Settings", "answer OK", "call ringing"
            }).ToArray());

            var user = Jdoe();
            // Ending with a voice message leaves the user not monitored as soon as Finish is
            // tapped.
            Assert.Contains("lblStatus \"Not monitored\"", After(output, "tap Finish"));
            // A call sends the user to Main from the voice page alone.
            Assert.Contains("== SettingsPage", LastScreen(output));
            Assert.NotNull(user.Status.LastReportUTC);
            Assert.Equal(UserState.NotSystemMonitored, user.Status.State);
            // The server keeps commands in the order received: the text check-in first, then the
            // end command carrying its recording.
            Assert.Equal("All fine", Assert.IsType<ReportDataCommand>(user.Received[0]).Data);
            Assert.True(Assert.IsType<EndCommand>(user.Received[1]).AudioAvailable());
        }

        [Fact]
        public void CustomCheckinThenHeldEmergencyButtonSendsTheEmergencyWithThePosition()
        {
            string output = RunHost(s_login.Concat(new[]
            {
                "menu Custom check-in", "pick hourPicker 1h", "pick minutePicker 30m", "tap Set", "tap Send without message", "answer Yes", "wait 2",
                "gps 59.91 10.75", "press emergencyButton", "wait 6", "release emergencyButton", "call ringing"
            }).ToArray());

            var user = Jdoe();
            // The pickers set 1h 30m, and the remaining time is just under that once it is shown,
            // so the label begins with 1h 29m.
            Assert.Contains("lblNextCheckinTimeLeft \"1h 29m", output);
            // Index [^2] is the part after "release emergencyButton", which must be the voice
            // page; the incoming call then leaves it.
            Assert.Contains("== VoiceMessagePage", output.Split("\n> ")[^2]);
            Assert.Contains("lblStatus \"Emergency\"", LastScreen(output));
            Assert.Equal(UserState.PanicEmergency, user.Status.State);
            // The next report time on the server is the last report plus the 90 minutes picked.
            Assert.Equal(TimeSpan.FromMinutes(90), user.Status.NextReportUTC - user.Status.LastReportUTC);
            Assert.Equal(59.91, user.LastLocation.Latitude);
        }

        [Fact]
        public void LoginWithItsSlidesRegistersForPushThenAboutAndLogoutLeadBackToLogin()
        {
            // One long script covering a failed then a successful login, the welcome slides, a
            // held hardware key, a pushed status change, About, a trip to the background and back,
            // and logout.
            string output = RunHost("answer OK", "tap terms of use", "type CompanyIdEntry 42", "type UserIdEntry jdoe", "type PasswordEntry wrong", "toggle switchTerms", "tap Log in", "answer OK",
                "type PasswordEntry secret", "tap Log in", "swipe left", "swipe right", "swipe left", "swipe left", "swipe left", "tap Finish", "back",
                "key sos down", "wait 3", "key sos up", "push notificationtype=UserStatusChanged userstatus=4", "menu About", "tap Support", "home", "open", "menu Log out");

            Assert.Contains("[device] browser: https://vendor.example/terms-use/", After(output, "tap terms of use"));
            Assert.Contains(AppResources.ErrorCredentials, After(output, "tap Log in"));
            // Run index 1 is the second "tap Log in", the one with the right password.
            Assert.Contains("[device] push: registered with ", After(output, "tap Log in", 1));
            // From slide 1 the swipes go left to 2, right back to 1, then left to 2, 3 and 4, so
            // the fourth "swipe left", run index 3, is the one that shows 4/4.
            Assert.StartsWith("swipe left\n== WelcomePage 4/4", After(output, "swipe left", 3));
            Assert.Contains("== MainPage", After(output, "back"));
            // The notification is searched for in all output from the push command onwards, not
            // just in that command's own part.
            Assert.Contains($"[device] notification: #1 {AppResources.Alert}: {AppResources.AlertUnconfirmedEmergency}", output.Substring(output.IndexOf("> push ", StringComparison.Ordinal)));
            Assert.Contains("label \"Version ", After(output, "menu About"));
            Assert.Contains("[device] browser: https://helpdesk.example/", After(output, "tap Support"));
            // Going to the background pops the stack to the root.
            Assert.Contains("== MainPage", After(output, "open"));
            Assert.Contains("[device] push: unregistered", After(output, "menu Log out"));
            Assert.Contains("== LoginPage", After(output, "menu Log out"));
            // A fresh run on the same folder must open on Login, so the logout was stored.
            Assert.StartsWith("== LoginPage", FirstScreen(RunHost()));
        }

        [Fact]
        public void RestrictedCompanyGetsNoPushAndStaysOnLoginWithAnAlert()
        {
            string output = RunHost("answer OK", "type CompanyIdEntry 7", "type UserIdEntry bking", "type PasswordEntry lone-worker", "toggle switchTerms", "tap Log in");

            Assert.StartsWith("tap Log in\n== LoginPage", After(output, "tap Log in"));
            Assert.Contains(AppResources.RestrictMobileAppMessage, After(output, "tap Log in"));
            // The company is turned away before push registration, so no push line appears
            // anywhere in the run.
            Assert.DoesNotContain("[device] push:", output);
        }

        [Fact]
        public void FeaturesShapeMenuAndSettingsAndAMotionWithTheAppClosedOpensTheMotionScreen()
        {
            // Turns off fall detection and the panic button for this company while keeping
            // no-motion and shake detection. The menu then lacks Bluetooth devices and Settings
            // lacks the fall switch.
            UseUsers("\"FallDetection\": true, \"NoMotionDetection\": true, \"ShakeForEmergency\": true, \"PanicButton\": true", "\"FallDetection\": false, \"NoMotionDetection\": true, \"ShakeForEmergency\": true, \"PanicButton\": false");

            // A shake after "quit" must raise a notification, and opening the app afterwards must
            // land on the motion page.
            string output = RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "menu Settings", "answer OK", "toggle ShakeForEmergencySwitch", "back", "quit", "accel shake", "open" }).ToArray());

            Assert.DoesNotContain("[Bluetooth devices]", After(output, "answer Yes"));
            Assert.Contains("switch ShakeForEmergencySwitch", After(output, "menu Settings"));
            Assert.DoesNotContain("FallImpactDetectionSwitch", After(output, "menu Settings"));
            Assert.Contains("[device] notification: ", After(output, "accel shake"));
            Assert.Contains("== MotionDetectionPage", After(output, "open"));
        }

        [Fact]
        public void SettingsPersistAcrossARestart()
        {
            // The motion switches are enabled while the user is monitored.
            RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "menu Settings", "answer OK", "pick picker Only in an emergency", "toggle GPSBreadcrumbs", "toggle ShakeForEmergencySwitch", "toggle FallImpactDetectionSwitch", "toggle AlertSoundLocalNotificationsSwitch", "back" }).ToArray());

            // A second run opens Settings fresh, so what it shows was read back from the device
            // folder.
            string settings = After(RunHost("menu Settings"), "menu Settings");

            Assert.Contains("switch GPSBreadcrumbs off", settings);
            Assert.Contains("picker picker \"Only in an emergency\"", settings);
            Assert.Contains("switch NoMotionDetectionSwitch off", settings);
            Assert.Contains("switch ShakeForEmergencySwitch on", settings);
            Assert.Contains("switch FallImpactDetectionSwitch on", settings);
            Assert.Contains("switch AlertSoundLocalNotificationsSwitch on", settings);
        }

        [Fact]
        public void CheckinSendsThePositionAndStartsBreadcrumbs()
        {
            string output = RunHost(s_login.Concat(new[] { "gps 59.91 10.75", "tap buttonCheckinReport", "tap Send without message", "answer Yes" }).ToArray());

            Assert.Contains("[device] foreground: LocationUpdatesService", After(output, "answer Yes"));
            var position = Jdoe().LastLocation;
            Assert.Equal(59.91, position.Latitude, 5);
            Assert.Equal(10.75, position.Longitude, 5);
            // The timestamp must fall within the last five minutes, which ties the position to
            // this run.
            Assert.InRange(position.Timestamp, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
        }

        [Fact]
        public void ShakeInTheBackgroundNotifiesAndTheMotionCountdownSendsTheEmergency()
        {
            string output = RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes", "menu Settings", "answer OK", "toggle ShakeForEmergencySwitch", "toggle AlertSoundLocalNotificationsSwitch", "back", "home", "accel shake", "open", "wait 21" }).ToArray());

            // With the alert-sound switch toggled, the notification line must end with [Alerts].
            Assert.Matches(@"Alert: Shake for emergency detected\..* \[Alerts\]", After(output, "accel shake"));
            Assert.Contains("MotionDetectionPage", After(output, "open"));
            // Read just after opening: any count from 20 down to 10 passes, allowing for time
            // spent before the screen prints. "wait 21" then lets the countdown run out and send
            // the emergency.
            Assert.Matches("label lblCountdown \"(20|1[0-9])\"", After(output, "open"));
            Assert.Equal(UserState.PanicEmergency, Jdoe().Status.State);
        }

        [Fact]
        public void CompanyLosingTheAppSendsAMonitoredUserToLoginAndMainStartsNothing()
        {
            RunHost(s_login.Concat(new[] { "tap buttonCheckinReport", "tap Send without message", "answer Yes" }).ToArray());
            // Changed on the record the running server shares, so the next feature read sees it.
            Jdoe().Company.Features.MobileApps = false;
            // Four hours on, the app reads the features again.
            string preferences = Path.Combine(_data, "preferences.json");
            // Backdating the stored last-update time in preferences.json makes the next start read
            // the features without any real waiting.
            File.WriteAllText(preferences, Regex.Replace(File.ReadAllText(preferences), "\"FeatureLastTimeUpdated\":\"[^\"]*\"", "\"FeatureLastTimeUpdated\":\"2000-01-01T00:00:00Z\""));

            string output = RunHost("answer OK", "wait 3");

            Assert.Contains(AppResources.RestrictMobileAppMessage, FirstScreen(output));
            Assert.Contains("== LoginPage", LastScreen(output));
            // The restricted user never gets past Login, so no location service is started in this
            // run.
            Assert.DoesNotContain("LocationUpdatesService", output);
        }

        [Fact]
        public void WithTheServerOutOfReachTheTextStaysAndTheMotionEmergencyIsSentWhenItIsBack()
        {
            string output = RunHost(s_login.Concat(new[]
            {
                "tap buttonCheckinReport", "tap Send without message", "answer Yes", "menu Settings", "answer OK", "toggle ShakeForEmergencySwitch", "back",
                "server down", "tap buttonCheckinReport", "tap Send text instead", "type textEditor All fine", "tap Send", "answer OK",
                "accel shake", "wait 22", "answer OK", "home", "accel shake", "wait 32", "network off", "network on",
                "server up", "network off", "network on"
            }).ToArray());

            // The trailing newline keeps "tap Send text instead" and "tap Send without message"
            // from matching, leaving the plain Send.
            Assert.Contains(AppResources.ErrorConnection, After(output, "tap Send\n"));
            Assert.Contains("editor textEditor \"All fine\"", After(output, "tap Send\n"));
            // The countdown ran out: the emergency could not be sent, and the user is told.
            Assert.Contains(AppResources.ErrorConnection, After(output, "wait 22"));
            // The second "network on", run index 1, comes after the server is back, and the app
            // must then be on Main.
            Assert.Contains("== MainPage", After(output, "network on", 1));
            Assert.Equal(UserState.PanicEmergency, Jdoe().Status.State);
        }

        [Fact]
        public void PanicButtonConnectsWithItsBatteryAndItsClickChecksInAndLongPressRaisesEmergency()
        {
            string output = RunHost(s_login.Concat(new[] { "ble add V.ALRT-1", "ble add V.ALRT-2", "ble battery V.ALRT-1 3", "menu Bluetooth devices", "tap add.png", "select BLDevicesListView V.ALRT-1", "ble click V.ALRT-1",
                "quit", "open", "ble click V.ALRT-1", "ble longpress V.ALRT-1", "menu Bluetooth devices", "tap Delete" }).ToArray());

            // Both devices in range are listed when adding, in the order they were added.
            Assert.Contains("    - V.ALRT-1\n    - V.ALRT-2", After(output, "tap add.png"));
            string connected = After(output, "select BLDevicesListView");
            Assert.Contains("V.ALRT-1: Battery low", connected);
            Assert.Contains("- V.ALRT-1 | Single click | Check in | Long press | Emergency | Battery | 3% | Status | Connected | [Delete]", connected);
            Assert.Contains("V.ALRT-1: Check-in sent", After(output, "ble click"));
            // The app opened again in the same process sends one check-in a click.
            Assert.Single(Regex.Matches(After(output, "ble click", 1), "Check-in sent"));
            Assert.Contains("V.ALRT-1: Emergency sent", After(output, "ble longpress"));
            Assert.DoesNotContain("- V.ALRT-1", After(output, "tap Delete"));
            Assert.Equal(UserState.PanicEmergency, Jdoe().Status.State);
        }

        [Fact]
        public void HardwareKeysActOnlyWhenHeldOverTwoSeconds()
        {
            string output = RunHost(s_login.Concat(new[] { "key yellow down", "wait 3", "key yellow up", "key green down", "wait 1", "key green up", "key green down", "wait 3", "key green up", "key sos down", "wait 3", "key sos up" }).ToArray());

            // Cuts the output at each green-key release echo and keeps what that release printed,
            // up to the next command.
            string[] greenUps = output.Split("> key green up").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
            // After the one-second hold the status is still the Monitored one from the yellow
            // hold; after the three-second hold it has changed.
            Assert.Contains("lblStatus \"Monitored\"", greenUps[0]);
            Assert.Contains("lblStatus \"Not monitored\"", greenUps[1]);
            Assert.Equal(UserState.PanicEmergency, Jdoe().Status.State);
        }
    }
}
