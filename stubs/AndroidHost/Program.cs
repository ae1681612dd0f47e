// Stands in for an Android phone with LanriNo installed: launches the app's MainLauncher activity,
// then reads typed commands, one a line, from standard input, runs each on the device's main thread
// (or feeds its sensors, radios and keys) and prints the screen after it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android;
using Android.Content;
using Android.OS;
using Android.Telephony;
using GalaSoft.MvvmLight.Ioc;
using Garviro.Essentials.Constants;
using SafetyApp.Core.Renderers;
using SafetyApp.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Switch = Xamarin.Forms.Switch;

namespace LanriNo.AndroidHost
{
    public static class Program
    {
        private static readonly List<AlertArguments> s_alerts = new List<AlertArguments>();
        private static readonly object s_subscriber = new object();
        private static int s_requests;

        /// <summary>
        /// Arguments: --data DIR (the device's data folder; else LANRINO_DATA, else ./data) and
        /// --port N (the stand-in server's port in place of the app's settings' 5080).
        /// </summary>
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                {
                    DeviceFeed.DataDirectory = args[i + 1];
                }
                else if (args[i] == "--port")
                {
                    string port = args[i + 1];
                    SimpleIoc.Default.Register<IAppSettingsFactory>(() => new EmbeddedAppSettingsFactory(new PortReader(port)));
                }
            }
            WatchHttpRequests();
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, alert) =>
            {
                lock (s_alerts)
                {
                    s_alerts.Add(alert);
                }
            });
            Console.WriteLine($"device data: {DeviceFeed.DataDirectory}; launching {DeviceHost.Launch().FullName}");
            Settle();
            PrintScreen();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }
                Console.WriteLine($"> {line}");
                try
                {
                    if (!Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"! {ex.GetBaseException().Message}");
                }
                Settle();
                PrintScreen();
            }
            DeviceHost.Quit();
            Settle();
            Console.WriteLine("(app closed)");
            return 0;
        }

        /// <summary>
        /// Runs one command; false ends the session.
        /// </summary>
        private static bool Run(string[] word)
        {
            string rest = string.Join(' ', word.Skip(1));
            switch (word[0])
            {
                case "screen":
                    break;
                case "tap":
                    OnMain(() => Screen.Tap(rest));
                    break;
                case "type":
                    // The text is set in one step, which raises TextChanged once; on a real phone
                    // the keyboard first focuses the view and raises Completed only on its return
                    // key, so handlers on Focused, Unfocused or Completed do not run here.
                    OnMain(() => Screen.FindEnabled<InputView>(word[1]).Text = string.Join(' ', word.Skip(2)));
                    break;
                case "pick":
                    OnMain(() =>
                    {
                        var picker = Screen.FindEnabled<Picker>(word[1]);
                        // Text that is not among the items gives IndexOf -1, which Xamarin.Forms
                        // accepts as no selection, so the picker is cleared instead of the command
                        // failing, although a user could not pick an item that is not listed.
                        picker.SelectedIndex = picker.Items.IndexOf(string.Join(' ', word.Skip(2)));
                    });
                    break;
                case "toggle":
                    OnMain(() => Screen.FindEnabled<Switch>(rest).IsToggled ^= true);
                    break;
                case "press":
                case "release":
                    OnMain(() => Screen.Press(rest, word[0] == "press"));
                    break;
                case "swipe":
                    OnMain(() => Screen.Swipe(rest == "left"));
                    break;
                case "select":
                    OnMain(() => Screen.Select(Screen.Find<ListView>(word[1]), string.Join(' ', word.Skip(2))));
                    break;
                case "menu":
                    OnMain(() => Screen.Menu(rest));
                    break;
                case "back":
                    DeviceHost.Back();
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "gps":
                    DeviceFeed.FeedLocation(double.Parse(word[1]), double.Parse(word[2]));
                    break;
                case "accel":
                    Motion.Feed(word.Skip(1).ToArray());
                    break;
                case "key":
                    string key = word[1].ToUpperInvariant();
                    Android.App.Application.Context.SendBroadcast(new Intent($"com.sonim.intent.action.{key}_KEY_{word[2].ToUpperInvariant()}"));
                    break;
                case "call":
                    var phoneState = new Intent(TelephonyManager.ActionPhoneStateChanged);
                    phoneState.PutExtra(TelephonyManager.ExtraState, word[1] == "ringing" ? TelephonyManager.ExtraStateRinging : word[1] == "offhook" ? TelephonyManager.ExtraStateOffhook : TelephonyManager.ExtraStateIdle);
                    Android.App.Application.Context.SendBroadcast(phoneState);
                    break;
                case "network":
                    DeviceFeed.Online = word[1] == "on";
                    break;
                case "push":
                    DeviceFeed.FeedPush(word.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty));
                    break;
                case "ble":
                    Bluetooth(word[1], word[2], word.Length > 3 ? byte.Parse(word[3]) : (byte)0);
                    break;
                case "alarms":
                    Console.WriteLine(string.Join(Environment.NewLine, DeviceHost.Alarms.DefaultIfEmpty("no alarms").Select(a => $"  alarm: {a}")));
                    break;
                case "fire":
                    Console.WriteLine($"  fired {DeviceHost.FireAlarms()} alarm(s)");
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(word[1])));
                    break;
                case "home":
                    DeviceHost.Home();
                    break;
                case "open":
                    DeviceHost.Open();
                    break;
                case "quit":
                    DeviceHost.Quit();
                    break;
                case "exit":
                    return false;
                default:
                    Console.WriteLine("! unknown command");
                    break;
            }
            return true;
        }

        /// <summary>
        /// The oldest open alert takes the answer: ACCEPT, CANCEL or a button's text.
        /// </summary>
        private static void Answer(string answer)
        {
            AlertArguments alert;
            lock (s_alerts)
            {
                alert = s_alerts.FirstOrDefault() ?? throw new InvalidOperationException("No alert is open.");
                s_alerts.Remove(alert);
            }
            // On a one-button alert (Accept null), any answer but cancel gives true here, even the
            // button's own text; Xamarin.Forms on Android gives false from that single Cancel
            // button.
            bool accept = answer.Equals("accept", StringComparison.OrdinalIgnoreCase) || answer.Equals(alert.Accept, StringComparison.OrdinalIgnoreCase)
                || (alert.Accept == null && !answer.Equals("cancel", StringComparison.OrdinalIgnoreCase));
            DeviceFeed.RunOnMainThread(() => alert.SetResult(accept));
        }

        /// <summary>
        /// A V.ALRT panic button: add NAME, click NAME, longpress NAME, battery NAME LEVEL, off NAME.
        /// </summary>
        private static void Bluetooth(string action, string name, byte level)
        {
            BlePeripheral button = action == "add" ? DeviceFeed.AddBlePeripheral(name) : DeviceFeed.FindBlePeripheral(name) ?? throw new InvalidOperationException($"No button {name}.");
            switch (action)
            {
                case "add":
                    button.Write(VALRTConstants.ButtonService, VALRTConstants.ButtonCharacteristic, new byte[] { 0 });
                    button.Write(VALRTConstants.BatteryService, VALRTConstants.BatteryLevelCharacteristic, new byte[] { 100 });
                    break;
                case "click":
                    button.SetValue(VALRTConstants.ButtonService, VALRTConstants.ButtonCharacteristic, VALRTConstants.Click);
                    break;
                case "longpress":
                    button.SetValue(VALRTConstants.ButtonService, VALRTConstants.ButtonCharacteristic, VALRTConstants.LongPress);
                    break;
                case "battery":
                    button.SetValue(VALRTConstants.BatteryService, VALRTConstants.BatteryLevelCharacteristic, level);
                    break;
                case "off":
                    button.Leave();
                    break;
            }
        }

        private static void PrintScreen()
        {
            string screen = null;
            OnMain(() => screen = Screen.Describe());
            Console.Write(screen + Screen.Alerts(s_alerts));
        }

        private static void OnMain(Action action)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            DeviceFeed.RunOnMainThread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Waits until the main thread is idle, no web request or queued work is open and the
        /// screen shows no busy indicator, for 300 ms.
        /// </summary>
        private static void Settle()
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(20) && quiet.ElapsedMilliseconds < 300)
            {
                try
                {
                    DeviceFeed.WaitForIdle(20000);
                }
                catch (TimeoutException)
                {
                    Console.WriteLine("! the main thread is busy");
                    return;
                }
                bool busy = false;
                // A busy page with an open alert waits for the user, not for the app.
                OnMain(() =>
                {
                    lock (s_alerts)
                    {
                        busy = Screen.Busy() && s_alerts.Count == 0;
                    }
                });
                if (busy || Volatile.Read(ref s_requests) > 0 || ThreadPool.PendingWorkItemCount > 0)
                {
                    quiet.Restart();
                }
                Thread.Sleep(25);
            }
        }

        private static void WatchHttpRequests()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith("HttpRequestOut.Start"))
                        {
                            Interlocked.Increment(ref s_requests);
                        }
                        else if (e.Key.EndsWith("HttpRequestOut.Stop"))
                        {
                            Interlocked.Decrement(ref s_requests);
                        }
                    }), (name, a, b) => true);
                }
            }));
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _next;

            public Observer(Action<T> next)
            {
                _next = next;
            }

            public void OnNext(T value) => _next(value);

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        /// <summary>
        /// The app's own settings with the stand-in server's port put in place of the default.
        /// </summary>
        private sealed class PortReader : IEmbeddedResourceTextReader
        {
            private readonly string _port;

            public PortReader(string port)
            {
                _port = port;
            }

            public string ReadText(string fileName) => new EmbeddedResourceTextReader().ReadText(fileName).Replace("127.0.0.1:5080", "127.0.0.1:" + _port);
        }
    }
}
