// Stand-in for the Xamarin.Essentials package: its netstandard build throws NotImplementedInReferenceAssemblyException
// for every platform member, so this replaces it with only the members the app calls, doing the work on this machine.
// Preferences, SecureStorage and the version history persist as JSON files under <LocalApplicationData>/TorreLor;
// browser, dialer, maps and camera requests are reported as one line through MessagingCenter ("StandIn").
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    // ---- shared helpers (not part of the package's API) ----

    internal static class StandIn
    {
        static readonly object sender = new object();

        public static void Report(string line) =>
            Xamarin.Forms.MessagingCenter.Send<object, string>(sender, "StandIn", line);

        public static string Folder
        {
            get
            {
                // Create: without it the call answers "" when ~/.local/share does not exist yet, and files would land in the working folder.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TorreLor");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    /// <summary>A JSON object in a file, reread and rewritten on every call.</summary>
    internal sealed class JsonFileStore
    {
        readonly string fileName;
        readonly object gate = new object();

        public JsonFileStore(string fileName) => this.fileName = fileName;

        string FilePath => Path.Combine(StandIn.Folder, fileName);

        JObject Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new JObject();
            var text = File.ReadAllText(path);
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        void Save(JObject data)
        {
            var path = FilePath;
            var temp = path + ".tmp";
            File.WriteAllText(temp, data.ToString());
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }

        public JToken Get(string key)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, JToken value)
        {
            lock (gate)
            {
                var data = Load();
                if (value == null)
                    data.Remove(key);
                else
                    data[key] = value;
                Save(data);
            }
        }

        public void Update(Action<JObject> change)
        {
            lock (gate)
            {
                var data = Load();
                change(data);
                Save(data);
            }
        }
    }

    // ---- Preferences / SecureStorage / VersionTracking ----

    public static class Preferences
    {
        static readonly JsonFileStore store = new JsonFileStore("preferences.json");

        static T Read<T>(string key, T defaultValue, JTokenType type)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            var value = store.Get(key);
            return value != null && value.Type == type ? value.ToObject<T>() : defaultValue;
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, JTokenType.String);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, JTokenType.Integer);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, JTokenType.Boolean);

        // As on the phone, setting a null string removes the key.
        public static void Set(string key, string value) => store.Set(key ?? throw new ArgumentNullException(nameof(key)), value == null ? null : new JValue(value));
        public static void Set(string key, int value) => store.Set(key ?? throw new ArgumentNullException(nameof(key)), new JValue(value));
        public static void Set(string key, bool value) => store.Set(key ?? throw new ArgumentNullException(nameof(key)), new JValue(value));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain text in a JSON file under the app's data folder, unlike the
        /// package, which encrypts them with the platform's keystore or keychain.
        /// </summary>
        static readonly JsonFileStore store = new JsonFileStore("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            var value = store.Get(key);
            return Task.FromResult(value?.Type == JTokenType.String ? (string)value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            store.Set(key, new JValue(value));
            return Task.CompletedTask;
        }
    }

    public static class VersionTracking
    {
        static readonly JsonFileStore store = new JsonFileStore("versiontracking.json");

        /// <summary>
        /// A fixed value, unlike the package, which reads the version of the installed app.
        /// </summary>
        public static string CurrentVersion => "2.0";

        // The back end decides about forced updates from this number; TORRELOR_BUILD lets a run pretend to be another build.
        public static string CurrentBuild
        {
            get
            {
                var build = Environment.GetEnvironmentVariable("TORRELOR_BUILD");
                return string.IsNullOrWhiteSpace(build) ? "100" : build.Trim();
            }
        }

        /// <summary>Records the running version and build in the history, once per new value, as the phone does.</summary>
        public static void Track()
        {
            var version = CurrentVersion;
            var build = CurrentBuild;
            store.Update(data =>
            {
                AddIfNew(data, "versions", version);
                AddIfNew(data, "builds", build);
            });
        }

        static void AddIfNew(JObject data, string name, string value)
        {
            if (!(data[name] is JArray list))
                data[name] = list = new JArray();
            foreach (var item in list)
                if ((string)item == value)
                    return;
            list.Add(value);
        }
    }

    // ---- Connectivity ----

    public enum NetworkAccess
    {
        Internet = 4,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        // The text host always has its loopback back end, so access never changes and the event never fires.
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

#pragma warning disable CS0067
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
#pragma warning restore CS0067
    }

    // ---- DeviceInfo ----

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();
        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        internal static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();
        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed answers: every run claims to be an Android phone named TextHost, whatever machine
        /// it runs on, and Version is the host operating system's version, unlike the package,
        /// which reads all four from the device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static string Model => "TextHost";
        public static Version Version => Environment.OSVersion.Version;
    }

    // ---- FileSystem / MediaPicker ----

    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var folder = Path.Combine(StandIn.Folder, "cache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    public class FileResult
    {
        readonly string fullPath;

        internal FileResult(string fullPath) => this.fullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));

        public string FileName => Path.GetFileName(fullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(fullPath));
    }

    public class MediaPickerOptions
    {
    }

    public static class MediaPicker
    {
        // The text host has no camera: a capture is reported and answered as cancelled.
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            StandIn.Report("camera");
            return Task.FromResult<FileResult>(null);
        }

        /// <summary>The phone's gallery is the folder Pictures in the app's data folder: the person picks its newest picture (none there: cancelled).</summary>
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var gallery = Path.Combine(StandIn.Folder, "Pictures");
            Directory.CreateDirectory(gallery);
            var newest = new DirectoryInfo(gallery).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            StandIn.Report(newest == null ? $"pickphoto: no picture in {gallery}" : $"pickphoto {newest.FullName}");
            return Task.FromResult(newest == null ? null : new FileResult(newest.FullName));
        }
    }

    // ---- Browser / Launcher / PhoneDialer / Map ----

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            return OpenAsync(new Uri(uri), new BrowserLaunchOptions { LaunchMode = launchMode });
        }

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            StandIn.Report("browser " + uri.OriginalString);
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            // Any absolute URI counts as openable, unlike the package, which asks the platform
            // whether some app handles the URI's scheme.
            return Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));
        }

        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            StandIn.Report("browser " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            // Nothing is dialled and no FeatureNotSupportedException is thrown, unlike the package
            // on a device without telephony; the number is only reported.
            StandIn.Report("dial " + number);
        }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string Thoroughfare { get; set; }
        public string Locality { get; set; }
        public string SubAdminArea { get; set; }
    }

    public enum NavigationMode
    {
        None = 0,
        Transit = 3,
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; } = string.Empty;
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (options == null) throw new ArgumentNullException(nameof(options));
            StandIn.Report(string.Format(CultureInfo.InvariantCulture, "maps {0},{1} {2} {3}",
                location.Latitude, location.Longitude, options.Name, options.NavigationMode));
            return Task.CompletedTask;
        }
    }

    // ---- Permissions ----

    public enum PermissionStatus
    {
        Unknown = 0,
        Granted = 3,
    }

    /// <summary>Named only by <c>using static Xamarin.Essentials.Permissions;</c>; nothing in it is used.</summary>
    public static class Permissions
    {
    }
}
