// Stand-in for Xamarin.Forms.Platform.Android's services (what Forms.Init sets), the phone's network,
// its web view (002's HybridWebViewRenderer and Android's WebViewClient) and its alert dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElneTo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    class Platform : IPlatformServices
    {
        public bool IsInvokeRequired => !Program.Ui.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Program.Ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new UiTicker();

        public Assembly[] GetAssemblies()
        {
            // DependencyService scans these once: the XAML assembly and the app must be loaded by then.
            var needed = new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly, typeof(App).Assembly };
            return AppDomain.CurrentDomain.GetAssemblies().Union(needed).ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>The sizes Xamarin.Forms' Android platform gives.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return size switch
            {
                NamedSize.Micro => useOldSizes ? 9 : 10, NamedSize.Small => useOldSizes ? 12 : 14, NamedSize.Medium => useOldSizes ? 14 : 17,
                NamedSize.Large => useOldSizes ? 18 : 22, NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96,
                NamedSize.Title => 24, NamedSize.Subtitle => 16, _ => typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14,
            };
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.Downloads.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the device stand-in");

        public void OpenUriAction(Uri uri) => Program.Note("opens " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Program.Ui.Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>A rough measure: 8 units a character, 20 a line, so layouts get sizes.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Text ?? "";
            double width = Math.Max(40, text.Length * 8), height = 40;
            if (widthConstraint > 0 && width > widthConstraint && !double.IsInfinity(widthConstraint))
            {
                height = 20 * Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>Animation frames, every 16 ms on the UI thread while an animation runs.</summary>
    class UiTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => Program.Ui.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    /// <summary>A 1080 x 1920 screen at density 2.</summary>
    class ScreenInfo : DeviceInfo
    {
        public const double Density = 2;
        public static readonly Size Pixels = new Size(1080, 1920);
        public override Size PixelScreenSize => Pixels;
        public override Size ScaledScreenSize => new Size(Pixels.Width / Density, Pixels.Height / Density);
        public override double ScalingFactor => Density;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The phone's network: what the app addresses to https://api.belbenix.example goes to
    /// ELNETO_SERVER (path and query kept); counts the requests in flight.
    /// </summary>
    class Http : DelegatingHandler
    {
        public static int InFlight;
        public static readonly HttpMessageHandler ForApp = new Http(new HttpClientHandler());
        public static readonly HttpClient Downloads = new HttpClient(new Http(new HttpClientHandler()));

        public Http(HttpMessageHandler inner) : base(inner) { }

        public static Uri Rewrite(Uri uri) => uri.IsAbsoluteUri && uri.Host == "api.belbenix.example" ? new Uri(Program.Server + uri.PathAndQuery) : uri;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref InFlight);
            try
            {
                request.RequestUri = Rewrite(request.RequestUri);
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                Interlocked.Decrement(ref InFlight);
                Program.Ui.Touch();
            }
        }
    }

    /// <summary>
    /// The web view: loads the URL of a HybridWebView (as its renderer: SourceURL, file:///android_asset/
    /// when IsLocal, the x-native-app header) or a WebView, following redirects one hop at a time and
    /// telling the view of each URL started and of the last one loaded.
    /// </summary>
    static class Web
    {
        class State { public string Wanted, Current; }

        static readonly ConditionalWeakTable<WebView, State> states = new ConditionalWeakTable<WebView, State>();
        static HttpClient client = NewClient();

        static HttpClient NewClient() => new HttpClient(new Http(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }));

        public static void ClearCookies() => client = NewClient();

        static string Wanted(WebView view)
        {
            if (view is HybridWebView hybrid)
                return string.IsNullOrEmpty(hybrid.SourceURL) ? null : (hybrid.IsLocal ? "file:///android_asset/" : "") + hybrid.SourceURL;
            return view.Source is UrlWebViewSource url ? url.Url : view.Source is HtmlWebViewSource ? "(html)" : null;
        }

        public static string Shown(WebView view) => states.TryGetValue(view, out var state) ? state.Current ?? state.Wanted : Wanted(view);

        /// <summary>Starts loading when the view's URL is not the one it loaded last; true if it did.</summary>
        public static bool Update(WebView view)
        {
            var wanted = Wanted(view);
            var state = states.GetOrCreateValue(view);
            if (wanted == null || wanted == state.Wanted)
                return false;
            state.Wanted = wanted;
            state.Current = null;
            if (wanted != "(html)")
                Load(view, state, wanted);
            return true;
        }

        static async void Load(WebView view, State state, string url)
        {
            var hybrid = view as HybridWebView;
            var wanted = state.Wanted;
            try
            {
                for (int hop = 0; hop < 20 && state.Wanted == wanted; hop++)
                {
                    var uri = new Uri(url);
                    if (hop > 0 && hybrid != null && (hybrid.ExternalUrls.Contains(uri.AbsolutePath) || hybrid.ExternalUrls.Contains(url)))
                    {
                        Program.Note("opens " + url);
                        return;
                    }
                    state.Current = url;
                    if (hybrid != null)
                        hybrid.PageStarted(url);
                    else
                        ((IWebViewController)view).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, url));
                    if (uri.Scheme == "file")
                    {
                        var asset = Path.Combine(Services.RepoPath("002_ElneToAndroid"), "Assets", uri.AbsolutePath.Replace("/android_asset/", ""));
                        if (!File.Exists(asset))
                            Console.Error.WriteLine("Web view: no asset " + asset);
                        break;
                    }
                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    if (hybrid?.NativeAppHeaderEnabled == true)
                        request.Headers.Add("x-native-app", "true");
                    var response = await client.SendAsync(request);
                    if ((int)response.StatusCode / 100 != 3 || response.Headers.Location == null)
                        break;
                    url = new Uri(uri, response.Headers.Location).ToString();
                }
                if (state.Wanted != wanted)
                    return;
                if (hybrid != null)
                    hybrid.PageLoaded(url);
                else
                    ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, WebNavigationResult.Success));
            }
            catch (HttpRequestException e)
            {
                Console.Error.WriteLine("Web view: " + url + ": " + e.Message);
            }
        }
    }

    /// <summary>The platform's alert dialogs and action sheets (DisplayAlert, DisplayActionSheet).</summary>
    class Dialogs
    {
        public string Title, Message;
        public List<string> Buttons;
        public Action<int> Choose;
        public Action Cancel;

        /// <summary>Open dialogs; the last one is on top.</summary>
        public static readonly List<Dialogs> Open = new List<Dialogs>();

        /// <summary>The subscriber: MessagingCenter holds it weakly, so it is kept here.</summary>
        static readonly object owner = new object();

        public static void Listen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, a) =>
            {
                var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
                Open.Add(new Dialogs
                {
                    Title = a.Title, Message = a.Message, Buttons = buttons,
                    Choose = i => a.SetResult(a.Accept != null && i == 0),
                    Cancel = () => a.SetResult(false),
                });
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToList();
                Open.Add(new Dialogs
                {
                    Title = a.Title, Buttons = buttons,
                    Choose = i => a.SetResult(buttons[i]),
                    Cancel = () => a.SetResult(a.Cancel),
                });
            });
        }
    }
}
