using System.IO;

namespace TorreLor.Model
{
    /// <summary>
    /// Image stream.
    /// </summary>
    public class ImageStream
    {
        /// <summary>
        /// Holds a picture's path together with an open stream of its contents.
        /// </summary>
        public string PicturePath;
        public Stream PictureStream;
    }
}
