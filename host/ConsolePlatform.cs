// Console stand-in for the Xamarin.Forms phone head: the platform services (Device.PlatformServices)
// an Android or iOS head would install, with one main ("UI") thread running a work queue.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Brarinex.Host
{
    /// <summary>
    /// Xamarin.Forms platform services for a console process. <see cref="Init"/> installs them once
    /// per process; all Xamarin.Forms work then runs on <see cref="MainThread"/>, which runs posted
    /// work in order with a <see cref="SynchronizationContext"/> installed, so awaits made there
    /// resume there, as on a phone's UI thread.
    /// </summary>
    public sealed class ConsolePlatform : IPlatformServices
    {
        static readonly object InitLock = new object();
        static ConsolePlatform current;

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int running;          // 1 while the main thread runs a work item
        int httpInFlight;     // HTTP requests of this process that have not answered yet

        /// <summary>Runs after each work item on the main thread (the driver checks what is visible).</summary>
        public event Action AfterWorkItem;

        /// <summary>Exceptions that escaped a work item (on a phone: an unhandled exception).</summary>
        public event Action<Exception> UnhandledException;

        public Thread MainThread { get; }

        /// <summary>The platform name the app sees in Device.RuntimePlatform (the app branches on Android / iOS).</summary>
        public string RuntimePlatform => Device.Android;

        public static ConsolePlatform Current => current;

        ConsolePlatform()
        {
            MainThread = new Thread(Loop) { IsBackground = true, Name = "Xamarin.Forms main" };
            MainThread.Start();
            HttpWatch.Start(this);
        }

        /// <summary>Installs the platform services (once per process) and returns them.</summary>
        public static ConsolePlatform Init()
        {
            lock (InitLock)
            {
                if (current != null) return current;
                var platform = new ConsolePlatform();
                Device.PlatformServices = platform;
                Device.Info = new ConsoleDeviceInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                current = platform;
                return platform;
            }
        }

        void Loop()
        {
            foreach (var work in queue.GetConsumingEnumerable())
            {
                // A context of its own per work item, so that the async void methods begun in it are
                // told apart from others when they end.
                SynchronizationContext.SetSynchronizationContext(new MainLoopContext(this));
                Interlocked.Exchange(ref running, 1);
                try { work(); }
                catch (Exception e) { Report(e); }
                try { AfterWorkItem?.Invoke(); }
                catch (Exception e) { Report(e); }
                Interlocked.Exchange(ref running, 0);
            }
        }

        void Report(Exception e)
        {
            if (e is TargetInvocationException { InnerException: not null } t) e = t.InnerException;
            var handler = UnhandledException;
            if (handler != null) handler(e);
            else Console.Error.WriteLine("unhandled exception: " + e);
        }

        /// <summary>Queues work for the main thread.</summary>
        public void Post(Action work) => queue.Add(work);

        /// <summary>Runs work on the main thread and waits for it (inline when already there).</summary>
        public void Invoke(Action work) => Invoke<object>(() => { work(); return null; });

        /// <summary>Runs a function on the main thread and returns its value; its exception is rethrown here.</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (Thread.CurrentThread == MainThread) return work();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the app has settled: nothing queued or running on the main thread and no HTTP
        /// request outstanding, for <paramref name="quiet"/> on end (work on other threads, such as
        /// SQLite calls, gets that long to post its continuation), or until <paramref name="cap"/> has
        /// passed. Returns false on the cap.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan cap) => WaitIdle(quiet, cap, () => false);

        /// <summary>As above; while <paramref name="awaitingUser"/> holds (a dialog is open) the app's
        /// pending async methods wait for the user, not for work, and do not count as busy.</summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan cap, Func<bool> awaitingUser)
        {
            if (Thread.CurrentThread == MainThread) throw new InvalidOperationException("WaitIdle from the main thread would never settle");
            var total = Stopwatch.StartNew();
            var calm = Stopwatch.StartNew();
            while (true)
            {
                bool busy = queue.Count > 0 || Volatile.Read(ref running) == 1 || Volatile.Read(ref httpInFlight) > 0
                    || (YoungAsyncVoid() && !awaitingUser());
                if (busy) calm.Restart();
                else if (calm.Elapsed >= quiet) return true;
                if (total.Elapsed >= cap) return false;
                Thread.Sleep(10);
            }
        }

        // ---- IPlatformServices ----

        public bool IsInvokeRequired => Thread.CurrentThread != MainThread;

        public void BeginInvokeOnMainThread(Action action) => Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public Ticker CreateTicker() => new ConsoleTicker();

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage in the console host");

        public void OpenUriAction(Uri uri) => Console.WriteLine("[open " + uri + "]");

        public void QuitApplication() => Console.WriteLine("[quit requested]");

        /// <summary>No native views: a rough size from the text, enough for layout code that asks.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = view switch
            {
                Label l => l.Text ?? l.FormattedText?.ToString(),
                Button b => b.Text,
                Entry e => e.Text ?? e.Placeholder,
                Editor e => e.Text ?? e.Placeholder,
                _ => null,
            };
            var width = Math.Max(40, (text?.Length ?? 0) * 9.0);
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0) width = Math.Min(width, widthConstraint);
            return new SizeRequest(new Size(width, 40));
        }

        /// <summary>The main thread's SynchronizationContext: what is posted to it runs on the main thread.</summary>
        // The async void methods begun on the main thread that have not ended yet (the app's event
        // handlers, OnAppearing and commands, awaiting SQLite or the server): per work item's context,
        // how many and when the first began.
        readonly Dictionary<MainLoopContext, (DateTime Start, int Count)> asyncVoid = new Dictionary<MainLoopContext, (DateTime, int)>();

        /// <summary>
        /// True while an async void method begun less than 5 s ago is still running; longer ones
        /// (OrderInfoPage's 30-minute timeout) do not hold the screen back.
        /// </summary>
        bool YoungAsyncVoid()
        {
            lock (asyncVoid) return asyncVoid.Values.Any(v => DateTime.UtcNow - v.Start < TimeSpan.FromSeconds(5));
        }

        sealed class MainLoopContext : SynchronizationContext
        {
            readonly ConsolePlatform platform;
            public MainLoopContext(ConsolePlatform platform) => this.platform = platform;
            public override void OperationStarted()
            {
                lock (platform.asyncVoid)
                    platform.asyncVoid[this] = platform.asyncVoid.TryGetValue(this, out var v) ? (v.Start, v.Count + 1) : (DateTime.UtcNow, 1);
            }
            public override void OperationCompleted()
            {
                lock (platform.asyncVoid)
                {
                    if (!platform.asyncVoid.TryGetValue(this, out var v)) return;
                    if (v.Count > 1) platform.asyncVoid[this] = (v.Start, v.Count - 1);
                    else platform.asyncVoid.Remove(this);
                }
            }
            public override void Post(SendOrPostCallback d, object state) => platform.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => platform.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Counts outstanding HttpClient requests through the runtime's diagnostic events.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly ConsolePlatform platform;
            HttpWatch(ConsolePlatform platform) => this.platform = platform;
            public static void Start(ConsolePlatform platform) => DiagnosticListener.AllListeners.Subscribe(new HttpWatch(platform));

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref platform.httpInFlight);
                else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref platform.httpInFlight);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>Animations have no screen to run on: the ticker reports itself off, so they jump to their end.</summary>
        sealed class ConsoleTicker : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        sealed class ConsoleDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        /// <summary>The system styles a head provides for Device.Styles; none are used here, so an empty dictionary.</summary>
        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
