// Stand-in for the Akavache and Akavache.Sqlite3 packages (not served here): only the members the app
// calls. BlobCache.UserAccount is a real store: each object is kept as JSON under its type name and
// key, in one file per application (<LocalApplicationData>/TorreLor/<appName>/useraccount.json) that
// is rewritten on every change and read back when a process first uses the cache.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    public static class Registrations
    {
        /// <summary>Names the application whose cache files BlobCache opens.</summary>
        public static void Start(string applicationName)
        {
            if (string.IsNullOrWhiteSpace(applicationName)) throw new ArgumentException("An application name is required.", nameof(applicationName));
            BlobCache.SetApplicationName(applicationName);
        }
    }

    public interface IBlobCache
    {
        /// <summary>Removes every entry of this cache.</summary>
        IObservable<Unit> InvalidateAll();

        /// <summary>Compacts the cache's file.</summary>
        IObservable<Unit> Vacuum();
    }

    public static class BlobCache
    {
        private static readonly object Gate = new object();
        private static string applicationName = "Akavache";
        private static JsonFileBlobCache userAccount;

        public static IBlobCache UserAccount
        {
            get
            {
                lock (Gate)
                {
                    // The file follows the data folder, which a host may set (XDG_DATA_HOME) for each run.
                    var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorreLor");
                    var file = Path.Combine(root, applicationName, "useraccount.json");
                    if (userAccount == null || userAccount.FilePath != file)
                    {
                        userAccount = new JsonFileBlobCache(file);
                    }

                    return userAccount;
                }
            }
        }

        internal static void SetApplicationName(string name)
        {
            lock (Gate)
            {
                if (name == applicationName) return;
                applicationName = name;
                userAccount = null; // the next access opens that application's file
            }
        }
    }

    /// <summary>The object operations the app uses, on any cache BlobCache hands out.</summary>
    public static class JsonSerializationMixin
    {
        public static IObservable<IDictionary<string, T>> GetObjects<T>(this IBlobCache blobCache, IEnumerable<string> keys)
        {
            return Run(() => Store(blobCache).Get<T>(keys ?? throw new ArgumentNullException(nameof(keys))));
        }

        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache)
        {
            return Run(() => Store(blobCache).GetAll<T>());
        }

        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value)
        {
            return Run(() => Store(blobCache).Insert(new Dictionary<string, T> { [key ?? throw new ArgumentNullException(nameof(key))] = value }));
        }

        public static IObservable<Unit> InsertObjects<T>(this IBlobCache blobCache, IDictionary<string, T> keyValuePairs)
        {
            return Run(() => Store(blobCache).Insert(keyValuePairs ?? throw new ArgumentNullException(nameof(keyValuePairs))));
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return Run(() => Store(blobCache).Remove<T>(new[] { key ?? throw new ArgumentNullException(nameof(key)) }));
        }

        public static IObservable<Unit> InvalidateObjects<T>(this IBlobCache blobCache, IEnumerable<string> keys)
        {
            return Run(() => Store(blobCache).Remove<T>(keys ?? throw new ArgumentNullException(nameof(keys))));
        }

        public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache)
        {
            return Run(() => Store(blobCache).RemoveAll<T>());
        }

        private static JsonFileBlobCache Store(IBlobCache blobCache)
        {
            if (blobCache == null) throw new ArgumentNullException(nameof(blobCache));
            return blobCache as JsonFileBlobCache ?? throw new NotSupportedException("Only the caches BlobCache hands out are supported.");
        }

        internal static IObservable<TResult> Run<TResult>(Func<TResult> operation)
        {
            try
            {
                return Observable.Return(operation());
            }
            catch (Exception ex)
            {
                return Observable.Throw<TResult>(ex);
            }
        }
    }

    internal sealed class JsonFileBlobCache : IBlobCache
    {
        private sealed class Entry
        {
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("key")] public string Key { get; set; }
            [JsonProperty("createdAt")] public DateTimeOffset CreatedAt { get; set; }
            /// <summary>The object as Json.NET wrote it, kept as text so it reads back exactly.</summary>
            [JsonProperty("value")] public string Value { get; set; }
            [JsonIgnore] public long Order { get; set; }
        }

        private readonly object gate = new object();
        private readonly string path;
        internal string FilePath => path;
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private long nextOrder;

        public JsonFileBlobCache(string path)
        {
            this.path = path;
            Load();
        }

        public IObservable<Unit> InvalidateAll()
        {
            return JsonSerializationMixin.Run(() =>
            {
                lock (gate)
                {
                    entries.Clear();
                    Save();
                }

                return Unit.Default;
            });
        }

        public IObservable<Unit> Vacuum()
        {
            // Nothing here expires, so compacting is rewriting the file with exactly the live entries.
            return JsonSerializationMixin.Run(() =>
            {
                lock (gate) Save();
                return Unit.Default;
            });
        }

        internal IDictionary<string, T> Get<T>(IEnumerable<string> keys)
        {
            var type = TypeName(typeof(T));
            var result = new Dictionary<string, T>();
            lock (gate)
            {
                foreach (var key in keys)
                {
                    if (key != null && !result.ContainsKey(key) && entries.TryGetValue(EntryId(type, key), out var entry))
                    {
                        result[key] = JsonConvert.DeserializeObject<T>(entry.Value);
                    }
                }
            }

            return result;
        }

        internal IEnumerable<T> GetAll<T>()
        {
            var type = TypeName(typeof(T));
            lock (gate)
            {
                return entries.Values
                    .Where(e => e.Type == type)
                    .OrderBy(e => e.Order)
                    .Select(e => JsonConvert.DeserializeObject<T>(e.Value))
                    .ToList();
            }
        }

        internal Unit Insert<T>(IDictionary<string, T> values)
        {
            var type = TypeName(typeof(T));
            var now = DateTimeOffset.UtcNow;
            // Serialised before the lock is taken and before anything changes, so a value that
            // cannot be written leaves the cache as it was.
            var serialised = values.Select(pair => new Entry
            {
                Type = type,
                Key = pair.Key ?? throw new ArgumentNullException(nameof(values), "A key is null."),
                CreatedAt = now,
                Value = JsonConvert.SerializeObject(pair.Value),
            }).ToList();

            lock (gate)
            {
                foreach (var entry in serialised)
                {
                    entry.Order = nextOrder++;
                    entries[EntryId(type, entry.Key)] = entry;
                }

                Save();
            }

            return Unit.Default;
        }

        internal Unit Remove<T>(IEnumerable<string> keys)
        {
            var type = TypeName(typeof(T));
            lock (gate)
            {
                var removed = false;
                foreach (var key in keys.ToList())
                {
                    removed |= key != null && entries.Remove(EntryId(type, key));
                }

                if (removed) Save();
            }

            return Unit.Default;
        }

        internal Unit RemoveAll<T>()
        {
            var type = TypeName(typeof(T));
            lock (gate)
            {
                var ids = entries.Where(e => e.Value.Type == type).Select(e => e.Key).ToList();
                foreach (var id in ids) entries.Remove(id);
                if (ids.Count > 0) Save();
            }

            return Unit.Default;
        }

        private static string EntryId(string type, string key) => type + "\n" + key;

        /// <summary>
        /// A stable type name without assembly versions, e.g. System.Collections.Generic.List`1[TorreLor.Model.PropertyModel].
        /// A nullable value type is stored under its underlying type, so bool and bool? share entries.
        /// </summary>
        private static string TypeName(Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return TypeName(underlying);
            if (type.IsArray) return TypeName(type.GetElementType()) + "[]";
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                return (definition.FullName ?? definition.Name) + "[" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "]";
            }

            return type.FullName ?? type.Name;
        }

        private void Load()
        {
            if (!File.Exists(path)) return;

            List<Entry> stored;
            try
            {
                stored = JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(path)) ?? new List<Entry>();
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException)
            {
                // A damaged file is set aside (not deleted) and the cache starts empty.
                var aside = path + ".unreadable-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                Trace.WriteLine($"Akavache stand-in: {path} could not be read ({ex.Message}); moved to {aside}.");
                try { File.Move(path, aside); } catch (IOException) { }
                return;
            }

            foreach (var entry in stored.Where(e => e?.Type != null && e.Key != null && e.Value != null))
            {
                entry.Order = nextOrder++;
                entries[EntryId(entry.Type, entry.Key)] = entry;
            }
        }

        /// <summary>Writes every entry, oldest first, through a temporary file so a crash never leaves half a file.</summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(entries.Values.OrderBy(e => e.Order).ToList(), Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(temporary, path, null);
            }
            else
            {
                File.Move(temporary, path);
            }
        }
    }
}

namespace Akavache.Sqlite3.Internal
{
    /// <summary>Marks the key property of a model; the JSON store keys by the key the app passes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>Marks a property the SQLite table leaves out; the JSON store keeps whole objects.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute
    {
    }
}
