// Stand-in for the Xamarin.FFImageLoading and Xamarin.FFImageLoading.Forms packages (not served
// here): only the members the app calls or names in XAML. There is no image codec on this machine:
// a CachedImage loads its source's bytes (file, http(s) address or stream, kept in a memory cache),
// reads the picture's size from the PNG/JPEG/GIF/BMP header and raises Success with it; the
// TaskParameter streams (DownSample, AsPNGStreamAsync, AsJPGStreamAsync) return the source bytes
// unchanged.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading
{
    public sealed class ImageService
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly ConcurrentDictionary<string, byte[]> memoryCache = new ConcurrentDictionary<string, byte[]>();

        public static ImageService Instance { get; } = new ImageService();

        private ImageService()
        {
        }

        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            // The only cache kept here is the memory cache of loaded sources.
            memoryCache.Clear();
            return Task.CompletedTask;
        }

        public TaskParameter LoadFile(string filepath)
        {
            if (filepath == null) throw new ArgumentNullException(nameof(filepath));
            return new TaskParameter(_ => Task.FromResult(File.ReadAllBytes(filepath)));
        }

        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            return new TaskParameter(async token => ReadAll(await stream(token).ConfigureAwait(false)));
        }

        /// <summary>The bytes of an image source, from the memory cache when a file or address was loaded before.</summary>
        internal async Task<byte[]> LoadBytesAsync(ImageSource source, CancellationToken token)
        {
            switch (source)
            {
                case FileImageSource file when !string.IsNullOrEmpty(file.File):
                    return memoryCache.GetOrAdd("file:" + Path.GetFullPath(file.File), _ => File.ReadAllBytes(file.File));
                case UriImageSource uri when uri.Uri != null:
                    var key = "uri:" + uri.Uri.AbsoluteUri;
                    if (uri.CachingEnabled && memoryCache.TryGetValue(key, out var cached)) return cached;
                    var bytes = await Http.GetByteArrayAsync(uri.Uri).ConfigureAwait(false);
                    if (uri.CachingEnabled) memoryCache[key] = bytes;
                    return bytes;
                case StreamImageSource stream when stream.Stream != null:
                    return ReadAll(await stream.Stream(token).ConfigureAwait(false));
                default:
                    throw new NotSupportedException("No image can be loaded from " + (source?.GetType().Name ?? "an empty source") + ".");
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null) throw new InvalidOperationException("The stream loader returned no stream.");
            using (stream)
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        All
    }
}

namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public int OriginalWidth { get; internal set; }

        public int OriginalHeight { get; internal set; }

        /// <summary>Reads the picture's size from a PNG, JPEG, GIF or BMP header; null for anything else.</summary>
        internal static ImageInformation FromHeader(byte[] b)
        {
            int Be16(int i) => (b[i] << 8) | b[i + 1];
            int Le16(int i) => b[i] | (b[i + 1] << 8);
            int Be32(int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
            int Le32(int i) => b[i] | (b[i + 1] << 8) | (b[i + 2] << 16) | (b[i + 3] << 24);
            ImageInformation Size(int width, int height) => new ImageInformation { OriginalWidth = width, OriginalHeight = Math.Abs(height) };

            if (b == null || b.Length < 10) return null;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
                return Size(Be32(16), Be32(20)); // IHDR follows the 8-byte signature and chunk header
            if (b[0] == (byte)'G' && b[1] == (byte)'I' && b[2] == (byte)'F')
                return Size(Le16(6), Le16(8));
            if (b.Length >= 26 && b[0] == (byte)'B' && b[1] == (byte)'M')
                return Size(Le32(18), Le32(22));
            if (b[0] == 0xFF && b[1] == 0xD8)
            {
                // Walk the JPEG segments to the first start-of-frame marker, which holds the size.
                var i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF) return null;
                    var marker = b[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return Size(Be16(i + 7), Be16(i + 5));
                    i += 2 + Be16(i + 2);
                }
            }

            // A WebP source ends here as null, so LoadIfWatched traces a failure, whereas
            // FFImageLoading decodes WebP through the Android platform.
            return null;
        }
    }

    public class TaskParameter
    {
        private readonly Func<CancellationToken, Task<byte[]>> load;

        internal TaskParameter(Func<CancellationToken, Task<byte[]>> load)
        {
            this.load = load;
        }

        internal int DownSampleWidth { get; private set; }

        internal int DownSampleHeight { get; private set; }

        /// <summary>Noted only: without a codec the picture is not resized.</summary>
        public TaskParameter DownSample(int width = 0, int height = 0, bool allowUpscale = false)
        {
            DownSampleWidth = width;
            DownSampleHeight = height;
            return this;
        }

        public async Task<Stream> AsPNGStreamAsync() => new MemoryStream(await load(CancellationToken.None).ConfigureAwait(false));

        /// <summary>
        /// The quality argument is ignored and the stream holds whatever format the source had;
        /// FFImageLoading encodes a JPEG at that quality.
        /// </summary>
        public async Task<Stream> AsJPGStreamAsync(int quality = 90) => new MemoryStream(await load(CancellationToken.None).ConfigureAwait(false));
    }
}

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            internal SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).LoadIfWatched());

        /// <summary>
        /// Aspect, both placeholders, the Downsample properties and CacheDuration below are only
        /// stored, since nothing is drawn or decoded here; FFImageLoading's CachedImage fits the
        /// picture by Aspect, shows LoadingPlaceholder during a load and ErrorPlaceholder after a
        /// failure, and downsamples the decoded picture.
        /// </summary>
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty = BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleWidthProperty = BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleHeightProperty = BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);

        private EventHandler<CachedImageEvents.SuccessEventArgs> success;
        private int loadVersion;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }

        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }

        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }

        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }

        public bool DownsampleUseDipUnits { get => (bool)GetValue(DownsampleUseDipUnitsProperty); set => SetValue(DownsampleUseDipUnitsProperty, value); }

        public double DownsampleWidth { get => (double)GetValue(DownsampleWidthProperty); set => SetValue(DownsampleWidthProperty, value); }

        public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }

        public TimeSpan? CacheDuration { get => (TimeSpan?)GetValue(CacheDurationProperty); set => SetValue(CacheDurationProperty, value); }

        /// <summary>Raised on the main thread once the source has loaded and its size is known.</summary>
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success
        {
            // Each added handler starts a new load of the current source, so every listener hears
            // Success again; in FFImageLoading, subscribing to Success does not start a load.
            add { success += value; LoadIfWatched(); }
            remove { success -= value; }
        }

        /// <summary>Loads the source only when someone listens for Success: nothing else here needs the bytes.</summary>
        private async void LoadIfWatched()
        {
            var source = Source;
            var version = Interlocked.Increment(ref loadVersion);
            if (source == null || success == null) return;

            try
            {
                var bytes = await ImageService.Instance.LoadBytesAsync(source, CancellationToken.None).ConfigureAwait(false);
                var information = ImageInformation.FromHeader(bytes)
                    ?? throw new InvalidDataException("The source is not a PNG, JPEG, GIF or BMP picture.");
                if (version != Volatile.Read(ref loadVersion)) return; // the source changed meanwhile

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (version == loadVersion) success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information));
                });
            }
            catch (Exception ex)
            {
                // A failed load ends with this trace line only; FFImageLoading's CachedImage
                // raises its Error event and shows ErrorPlaceholder instead.
                Trace.WriteLine($"CachedImage stand-in: {source} did not load: {ex.Message}");
            }
        }
    }
}

namespace FFImageLoading.Helpers.Gif
{
    /// <summary>The app imports this namespace without using anything from it.</summary>
    internal static class GifNamespace
    {
    }
}
