// Stand-in for the Xam.Plugin.Media package (not served here): only the members the app calls.
// This machine has no camera: its flags are false (picking from the gallery is supported), and a photo request is
// reported as one line ("camera <Directory>/<Name>") through MessagingCenter and answered as cancelled (null).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public sealed class MediaImplementation
    {
        internal MediaImplementation()
        {
        }

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => false;

        public bool IsTakePhotoSupported => false;

        public bool IsPickPhotoSupported => true;   // the gallery: see Xamarin.Essentials' MediaPicker

        /// <summary>Reports the request and answers as a person who cancelled: null.</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            MessagingCenter.Send<object, string>(this, "StandIn", $"camera {options?.Directory}/{options?.Name}");
            return Task.FromResult<MediaFile>(null);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public string Path { get; set; }
    }
}
