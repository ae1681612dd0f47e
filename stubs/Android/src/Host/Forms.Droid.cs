// Stands in for Xamarin.Forms.Platform.Android: Forms.Init with the platform services Xamarin.Forms
// runs on (the main-thread loop, timers, the animation ticker, the app's assemblies for
// DependencyService and the renderer registrar), FormsAppCompatActivity (LoadApplication and the
// app's lifecycle), the renderer bases, and Xamarin.FormsMaps.Init. Renderers are registered but
// not run: there is no screen.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.ResourcesProvider))]

namespace Xamarin.Forms
{
    public class ViewInitializedEventArgs : EventArgs
    {
        public VisualElement View { get; set; }

        public global::Android.Views.View NativeView { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // The idiom is always Phone here, while Xamarin.Forms on Android picks Tablet or Phone
            // from the screen's smallest width.
            Device.SetIdiom(TargetIdiom.Phone);
            // XAML's resource loader registers itself for DependencyService from its assembly,
            // which the scan finds only once it is loaded.
            AppDomain.CurrentDomain.Load(typeof(Xaml.Extensions).Assembly.GetName());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// There is no map renderer to set up: the map is a plain view.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;
        private bool _started;
        private bool _paused;

        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            new PageTracker(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        /// <summary>
        /// The back key goes to the app's page first; the activity handles it only when the
        /// page does not.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// What the platform does for the pages it shows: a page on screen is platform-enabled (so its
    /// alerts go out) and gets Appearing; the one it replaces gets Disappearing.
    /// </summary>
    internal sealed class PageTracker
    {
        private readonly Application _application;
        private Page _shown;

        public PageTracker(Application application)
        {
            _application = application;
            application.DescendantAdded += (sender, e) => Changed();
            application.DescendantRemoved += (sender, e) => Changed();
            application.ModalPushed += (sender, e) => Changed();
            application.ModalPopped += (sender, e) => Changed();
            application.PropertyChanged += (sender, e) => Changed();
            Changed();
        }

        private void Changed() => Looper.MainLooper.Post(Update);

        private void Update()
        {
            Page page = _application.MainPage;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page != null)
            {
                page.IsPlatformEnabled = true;
                if (!(page is IPageContainer<Page> container) || container.CurrentPage == null)
                {
                    break;
                }
                page = container.CurrentPage;
            }
            if (page != _shown)
            {
                _shown?.SendDisappearing();
                _shown = page;
                page?.SendAppearing();
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; protected set; }

        public TNativeView Control { get; protected set; }

        /// <summary>
        /// Nothing in this stub ever sets Element or Control or calls OnElementChanged, whereas
        /// Xamarin.Forms calls OnElementChanged each time a renderer is given an element, so code
        /// placed in an override here never runs.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// The device's own styles; this device has none beyond Xamarin.Forms' defaults.
    /// </summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// This gives an empty dictionary, whereas Xamarin.Forms' Android provider fills it with
        /// the device's text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Screen sizes are fixed numbers, not the real display: 1080 / 2.75 ≈ 392.7 and 2340 /
        /// 2.75 ≈ 850.9 scaled units, where Xamarin.Forms reads the display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    /// <summary>
    /// Xamarin.Forms runs on the device's main looper; timers and the animation ticker post to it.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient s_http = new HttpClient();

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        /// <summary>
        /// This is always Light, whereas Xamarin.Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 14,
            _ => 14
        };

        /// <summary>
        /// Every name gives Color.Default, whereas Xamarin.Forms on Android looks the name up among
        /// the system's colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await s_http.GetStreamAsync(uri, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// This throws, whereas Xamarin.Forms on Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No image cache on this device.");

        /// <summary>
        /// The URI is only reported to the host; no view intent is started, as it would be on
        /// Android.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceFeed.Report("browser", uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => DeviceHost.Quit();

        /// <summary>
        /// This always measures 0 by 0, whereas Xamarin.Forms on Android measures the view's native
        /// renderer.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        private sealed class LooperTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }
}
