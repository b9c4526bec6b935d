// Stand-in for the Android host's platform (Xamarin.Forms.Platform.Android), which can't run here:
// it reports RuntimePlatform "Android", runs main-thread work inline and timers on the thread pool,
// measures nothing, and answers the page dialogs (DisplayAlert, DisplayActionSheet,
// DisplayPromptAsync) from Answers, printing each. With Answers empty, an alert is accepted and a
// sheet or prompt is cancelled. The host example and the tests share it.
using System;
using System.Collections.Concurrent;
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

        static readonly object subscriber = new object();
        static bool initialized;

        /// <summary>Sets up Xamarin.Forms for headless use; call it before any page or Application exists.</summary>
        public static void Init()
        {
            if (initialized)
                return;
            initialized = true;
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
        /// Marks the app's pages, now and later, as shown on the platform, so that their dialogs
        /// are sent.
        /// </summary>
        public static void Attach(Application app)
        {
            void Enable(Element e)
            {
                if (e is Page page)
                    page.IsPlatformEnabled = true;
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Enable(child);
            }
            app.DescendantAdded += (s, e) => Enable(e.Element);
            if (app.MainPage != null)
                Enable(app.MainPage);
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => action();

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

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("no isolated storage on this host");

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

        class HeadlessTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}
