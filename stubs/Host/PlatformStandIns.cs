// Stands in for the Android head's platform layer (Xamarin.Forms.Platform.Android's Forms.Init): the UI
// thread with its looper and SynchronizationContext, Device.PlatformServices, Device.Info, the animation
// ticker, isolated storage and the system resources provider that Forms asks for its Device.Styles.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorreLor.Host
{
    /// <summary>
    /// The UI thread: one thread draining a queue, with itself installed as that thread's
    /// SynchronizationContext so awaits started on it come back to it. It also counts the async void
    /// methods in flight (OperationStarted/Completed) and when it last ran anything, for settling.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int busy;
        int outstanding;
        long lastActivity = Stopwatch.GetTimestamp();

        public MainLoop(Action<Exception> onError)
        {
            OnError = onError;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public Action<Exception> OnError { get; set; }
        public bool IsMainThread => Thread.CurrentThread == thread;
        public bool IsIdle => queue.Count == 0 && Volatile.Read(ref busy) == 0;
        public int AsyncVoidInFlight => Volatile.Read(ref outstanding);
        public double IdleMilliseconds => (Stopwatch.GetTimestamp() - Interlocked.Read(ref lastActivity)) * 1000.0 / Stopwatch.Frequency;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref busy, 1);
                try { callback(state); }
                catch (Exception e) { OnError?.Invoke(e); }
                finally
                {
                    if (!(state is Quiet)) Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
                    Volatile.Write(ref busy, 0);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref outstanding);
        public override void OperationCompleted() => Interlocked.Decrement(ref outstanding);

        public void BeginInvoke(Action action) => Post(_ => action(), null);

        /// <summary>Runs f on the loop and waits for it; quiet work (looking, not doing) does not count as activity.</summary>
        public T Invoke<T>(Func<T> f, bool quiet = false)
        {
            if (IsMainThread) return f();
            using var done = new ManualResetEventSlim();
            T result = default;
            ExceptionDispatchInfo error = null;
            SendOrPostCallback work = _ =>
            {
                try { result = f(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            };
            if (quiet) queue.Add((work, Quiet.Instance)); else Post(work, null);
            done.Wait();
            error?.Throw();
            return result;
        }

        sealed class Quiet { public static readonly Quiet Instance = new Quiet(); }
    }

    /// <summary>Device.PlatformServices as the Android head's AndroidPlatformServices answers them.</summary>
    public sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop) { this.loop = loop; }

        public bool IsInvokeRequired => !loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.BeginInvoke(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        /// <summary>Android's default text sizes (sp) for the named sizes.</summary>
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

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(HostFolders.App("IsolatedStorage"));

        public void OpenUriAction(Uri uri) => StandIn.Say("browser " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.BeginInvoke(() =>
            {
                bool again;
                try { again = callback(); }
                catch { timer.Dispose(); throw; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => StandIn.Say("app quit");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>
    /// The animation ticker: a real timer every 16 ms posting a frame to the main loop. Each frame
    /// advances animations by 64 ms, so they run four times faster than on a phone and always finish.
    /// </summary>
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop) { this.loop = loop; }

        protected override void EnableTimer()
        {
            timer ??= new Timer(_ => loop.BeginInvoke(() => SendSignals(64)));
            timer.Change(0, 16);
        }

        protected override void DisableTimer() => timer?.Change(Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>Device.Info: a phone-sized screen at scale 1, portrait.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        public PhoneInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(360, 640);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 1;
    }

    /// <summary>The system resources provider: the Device.Styles keys, each an empty Label style.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    /// <summary>Isolated storage: a folder on this machine.</summary>
    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;
        public FolderStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Where the host's stand-ins keep data: $XDG_DATA_HOME (set by --data) or the user's data folder.</summary>
    public static class HostFolders
    {
        public static string Data => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public static string App(string sub)
        {
            var path = Path.Combine(Data, "TorreLor", sub);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>What a person would see happen outside the app (a browser, a share sheet, a dialer) is posted as one line.</summary>
    public static class StandIn
    {
        public const string Message = "StandIn";
        static readonly object sender = new object();
        public static void Say(string line) => MessagingCenter.Send<object, string>(sender, Message, line);
    }
}
