// Stand-in for the phone and Xamarin.Forms' Android platform: what Android, 002_ElneToAndroid's
// MainActivity and Xamarin.Forms.Platform.Android do for the app (001), as a console program. It sets
// Xamarin.Forms' platform services, runs the app on one UI thread, creates `new App()`, prints the page
// shown as text and turns commands read from standard input into taps and typing (shared/DEVICE.md).
// Settings: ELNETO_SERVER (default http://127.0.0.1:5080), ELNETO_DATA (default the folder ElneTo in
// the user's local application data, else ./.elneto-data), ELNETO_NOTIFICATION (NewBmail,
// NewTransaction or Feedback: the app starts as if that notification had been tapped).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElneTo;
using Xamarin.Forms;
using Thread = System.Threading.Thread;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    static class Program
    {
        public static UiThread Ui;
        public static string Server, DataDir;
        static readonly List<string> notes = new List<string>();
        // "For a moment": a person takes longer than this between taps (CommonList drops taps
        // closer than 400 ms); the upper bound keeps a hung request from hanging the device.
        const int QuietMs = 500, MaxWaitMs = 20000;

        /// <summary>Something the phone would show outside the app (a browser, a toast).</summary>
        public static void Note(string text)
        {
            lock (notes) notes.Add(text);
        }

        public static List<string> TakeNotes()
        {
            lock (notes)
                try { return notes.ToList(); }
                finally { notes.Clear(); }
        }

        static int Main()
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Server = (Environment.GetEnvironmentVariable("ELNETO_SERVER") ?? "http://127.0.0.1:5080").TrimEnd('/');
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            DataDir = Path.GetFullPath(Environment.GetEnvironmentVariable("ELNETO_DATA")
                ?? (local != "" ? Path.Combine(local, "ElneTo") : ".elneto-data"));
            Directory.CreateDirectory(DataDir);
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                Console.Error.WriteLine("Exception in a task: " + e.Exception.InnerException);
                e.SetObserved();
            };

            Ui = new UiThread();
            if (!Ui.Invoke(Start))
                return 1;
            var screen = new Screen();
            string error = null;
            while (true)
            {
                Settle(screen);
                List<string> lines;
                try
                {
                    lines = Ui.Invoke(screen.Render);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception on the UI thread: " + e);
                    lines = new List<string> { "== (the page could not be drawn)" };
                }
                if (error != null)
                    Console.WriteLine("?? " + error);
                foreach (var line in lines)
                    Console.WriteLine(line);
                Console.WriteLine(">");
                Console.Out.Flush();
                var command = Console.ReadLine()?.Trim();
                if (command == null || command == "quit")
                    return 0;
                error = Ui.Invoke(() => screen.Run(command));
            }
        }

        /// <summary>MainActivity.OnCreate: Forms.Init, the screen figures, then LoadApplication(new App()).</summary>
        static bool Start()
        {
            try
            {
                Device.PlatformServices = new Platform();
                Device.Info = new ScreenInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                Dialogs.Listen();
                Services.Register();

                App.Scale = ScreenInfo.Density;
                App.ScreenWidth = (int)(ScreenInfo.Pixels.Width / App.Scale);
                App.ScreenHeight = (int)(ScreenInfo.Pixels.Height / App.Scale);
                App.DeviceDescriptor = "Device stand-in with Android Version 13";
                var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                App.Language = language == "iv" ? "en" : language;
                App.IsAndroid = true;
                App.AppVersion = typeof(App).Assembly.GetName().Version.ToString(3);
                Services.RegisterForNotifications();

                var notification = Environment.GetEnvironmentVariable("ELNETO_NOTIFICATION");
                if (!string.IsNullOrEmpty(notification))
                {
                    if (Enum.TryParse(notification, true, out CommonAcrossPlatforms.NotificationId id))
                        App.ForNotificationWhereToNavigateTo = id;
                    else
                        Console.Error.WriteLine("ELNETO_NOTIFICATION: no notification " + notification);
                }

                var app = new App();
                Application.SetCurrentApplication(app);
                app.SendStart();
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app could not start: " + e);
                return false;
            }
        }

        /// <summary>
        /// Waits until no UI work is queued and no request is in flight for a moment, and the pages
        /// shown are in step with the screen (appearing sent, web views loading); at most MaxWaitMs.
        /// </summary>
        static void Settle(Screen screen)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < MaxWaitMs)
            {
                try
                {
                    if (Ui.IdleFor(QuietMs) && Http.InFlight == 0 && !Ui.Invoke(screen.Sync))
                        return;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception on the UI thread: " + e);
                    return;
                }
                Thread.Sleep(25);
            }
        }
    }

    /// <summary>Android's main looper: one thread running posted work in order, with its own SynchronizationContext.</summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        volatile bool running;
        long lastActivity = Environment.TickCount64;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Marks activity now (work posted or done, a request answered).</summary>
        public void Touch() => Interlocked.Exchange(ref lastActivity, Environment.TickCount64);

        public bool IdleFor(int ms) => queue.Count == 0 && !running && Environment.TickCount64 - Interlocked.Read(ref lastActivity) >= ms;

        public override void Post(SendOrPostCallback d, object state)
        {
            Touch();
            queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return true; });

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs f on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent)
                return f();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(f()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                running = true;
                try { work(); }
                catch (Exception e) { Console.Error.WriteLine("Exception on the UI thread: " + e); }
                finally
                {
                    running = false;
                    Touch();
                }
            }
        }
    }
}
