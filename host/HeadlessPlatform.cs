// Stand-in for the Android host's platform (Xamarin.Forms.Platform.Android), which can't run here:
// it reports RuntimePlatform "Android", runs main-thread work inline (under MainThread, the
// synchronization context that the thread starting the app gets; what is posted while Start builds
// an app waits until it is built) and timers on the thread pool, finishes a navigation push or pop
// on a later turn as a renderer's animation does, makes pages appear as the renderer shows them, keeps the
// isolated store (image cache) in a folder under the temp folder, measures nothing, and answers the
// page dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync) from Answers, printing each.
// With Answers empty, an alert is accepted and a sheet or prompt is cancelled. The host example and
// the tests share it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class HeadlessPlatform : IPlatformServices, ISystemResourcesProvider
    {
        /// <summary>The answers to the next dialogs: an alert's button, a sheet's choice, a prompt's text.</summary>
        public static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();

        /// <summary>The main thread's synchronization context, as Android's UI thread has one.</summary>
        public static readonly MainThreadContext MainThread = new MainThreadContext();

        static readonly object subscriber = new object();
        static bool initialized;

        /// <summary>Sets up Xamarin.Forms for headless use; call it before any page or Application exists.</summary>
        public static void Init()
        {
            if (initialized)
                return;
            initialized = true;
            SynchronizationContext.SetSynchronizationContext(MainThread);
            var platform = new HeadlessPlatform();
            Device.PlatformServices = platform;
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert", (page, a) =>
            {
                bool ok = !Answers.TryDequeue(out var answer) || answer == a.Accept;
                Console.WriteLine($"[alert] {a.Title}: {a.Message} -> {(ok ? a.Accept : a.Cancel)}");
                a.SetResult(ok);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, "Xamarin.ShowActionSheet", (page, a) =>
            {
                string choice = Answers.TryDequeue(out var answer) ? answer : a.Cancel;
                Console.WriteLine($"[sheet] {a.Title}: {string.Join(" | ", a.Buttons.Where(b => b != null))} -> {choice}");
                a.SetResult(choice);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, "Xamarin.SendPrompt", (page, a) =>
            {
                Answers.TryDequeue(out var answer);
                Console.WriteLine($"[prompt] {a.Title}: {a.Message} -> {answer ?? a.Cancel}");
                a.SetResult(answer);
            });
        }

        /// <summary>
        /// Starts an app as the Android host does: built on the main thread, whose posted work waits
        /// until the app is built and its pages are on the platform, then it starts and its main page appears.
        /// </summary>
        public static T Start<T>(Func<T> create) where T : Application
        {
            var before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainThread);
            try
            {
                T app;
                MainThread.Hold();
                try
                {
                    app = create();
                    Attach(app);
                }
                finally { MainThread.Release(); }
                app.SendStart();
                app.MainPage.SendAppearing();
                return app;
            }
            finally { SynchronizationContext.SetSynchronizationContext(before); }
        }

        /// <summary>
        /// Marks the app's pages, now and later, as shown on the platform, so that their dialogs
        /// are sent, and makes them appear and disappear as the renderer does.
        /// </summary>
        public static void Attach(Application app)
        {
            void Enable(Element e)
            {
                if (e is Page page)
                    page.IsPlatformEnabled = true;
                if (e is INavigationPageController nav)
                {
                    nav.PushRequested -= Animate;
                    nav.PushRequested += Animate;
                    nav.PopRequested -= Animate;
                    nav.PopRequested += Animate;
                }
                if (e is NavigationPage shown)
                {
                    shown.Pushed -= Turned;
                    shown.Pushed += Turned;
                    shown.Popped -= Turned;
                    shown.Popped += Turned;
                    shown.PoppedToRoot -= Turned;
                    shown.PoppedToRoot += Turned;
                }
                if (e is MasterDetailPage main)
                {
                    main.PropertyChanging -= DetailChanging;
                    main.PropertyChanging += DetailChanging;
                    main.PropertyChanged -= DetailChanged;
                    main.PropertyChanged += DetailChanged;
                    main.Appearing -= DetailAppearing;
                    main.Appearing += DetailAppearing;
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Enable(child);
            }
            app.DescendantAdded += (s, e) => Enable(e.Element);
            if (app.MainPage != null)
                Enable(app.MainPage);
        }

        /// <summary>A push or pop ends on a later turn, as when the renderer's animation is over.</summary>
        static void Animate(object sender, NavigationRequestedEventArgs args) =>
            args.Task = Task.Delay(50).ContinueWith(_ => true);

        /// <summary>A push or pop is over: the pages hidden disappear, the page shown appears.</summary>
        static void Turned(object sender, NavigationEventArgs e)
        {
            var nav = (NavigationPage)sender;
            foreach (var page in (e as PoppedToRootEventArgs)?.PoppedPages ?? nav.Pages.Append(e.Page))
                if (page != nav.CurrentPage)
                    page.SendDisappearing();
            nav.CurrentPage.SendAppearing();
        }

        static void DetailChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(MasterDetailPage.Detail))
                ((MasterDetailPage)sender).Detail?.SendDisappearing();
        }

        /// <summary>The main page appears: so does its detail, which Xamarin.Forms doesn't pass it on to.</summary>
        static void DetailAppearing(object sender, EventArgs e) => ((MasterDetailPage)sender).Detail?.SendAppearing();

        static void DetailChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MasterDetailPage.Detail))
                ((MasterDetailPage)sender).Detail?.SendAppearing();
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: case NamedSize.Header: return 24;
                case NamedSize.Subtitle: return 18;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();

        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public void QuitApplication() => Console.WriteLine("[quit]");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>A phone screen of 360 by 640 at scale 3.</summary>
        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        /// <summary>
        /// Runs what is posted at once, on the poster's thread, as the main thread; while an app is
        /// being built, it waits in a queue and runs, in order, once the app is built. An exception that
        /// an async void handler throws is printed and kept in Errors, where Android would stop the app.
        /// </summary>
        public class MainThreadContext : SynchronizationContext
        {
            public readonly List<Exception> Errors = new List<Exception>();
            readonly object gate = new object();
            Queue<(SendOrPostCallback, object)> held;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (gate)
                    if (held != null)
                    {
                        held.Enqueue((d, state));
                        return;
                    }
                Run(d, state);
            }

            void Run(SendOrPostCallback d, object state)
            {
                try { Send(d, state); }
                catch (Exception e)
                {
                    Console.WriteLine("[main thread] " + e);
                    lock (Errors) Errors.Add(e);
                }
            }

            internal void Hold()
            {
                lock (gate) held = new Queue<(SendOrPostCallback, object)>();
            }

            /// <summary>Runs what waited, and what is posted meanwhile, in order; then posts run at once again.</summary>
            internal void Release()
            {
                while (true)
                {
                    (SendOrPostCallback d, object state) next;
                    lock (gate)
                    {
                        if (held.Count == 0)
                        {
                            held = null;
                            return;
                        }
                        next = held.Dequeue();
                    }
                    Run(next.d, next.state);
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                var before = Current;
                SetSynchronizationContext(this);
                try { d(state); }
                finally { SetSynchronizationContext(before); }
            }
        }

        /// <summary>The app's isolated store: a folder under the temp folder.</summary>
        class FolderStore : IIsolatedStorageFile
        {
            static readonly string root = Path.Combine(Path.GetTempPath(), "csapp-host", "IsolatedStorage");

            static string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class HeadlessTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}
