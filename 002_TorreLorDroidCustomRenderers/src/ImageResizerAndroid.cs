using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Media;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using IO = System.IO;


[assembly: Xamarin.Forms.Dependency(typeof(ImageResizerAndroid))]
namespace TorreLor.Droid.CustomRenderers
{
    /// <summary>
    /// This class is the platform resizer of aspect ImageResizer
    /// </summary>
    internal class ImageResizerAndroid : ImageResizer
    {
        /// <summary>
        /// Resize an image and apply rotation.
        /// Using of jpeg Image file has an orientation degree rotation issues, so its need to rotate by calculating orientation
        /// </summary>
        /// <returns>An array of bytes representing the resized image</returns>
        /// <param name="imageData">The original array of bytes</param>
        /// <param name="width">Image width in pixels</param>
        /// <param name="height">Image height in pixels</param>
        public async Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            try
            {
                // Load the bitmap
                BitmapFactory.Options options = new BitmapFactory.Options
                {
                    InPurgeable = true,
                };

                // Null imageData, or bytes that do not decode, end in the catch, which logs the
                // error and returns null.
                Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
                // Scales to exactly width by height with fractions truncated, for example 640.7
                // becomes 640. The aspect ratio is not kept, and a size below 1 throws.
                Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
                // Each intermediate bitmap is recycled as soon as the next one exists, which
                // limits native memory.
                originalImage.Recycle();

                // Images are being saved in portrait by default, which means that landscape images are rotated. We need to read the orientation
                // and apply the correct orientation to the image
                Matrix rotationMatrix = new Matrix();

                // The orientation is read from the original bytes because the decoded bitmap
                // carries no Exif data.
                Orientation orientation = GetOrientation(imageData);

                // Other orientation values leave the matrix as identity. Rotation is applied after
                // scaling, so for 90 or 270 a 400x300 request comes out as 300x400.
                if (orientation == Orientation.Rotate180)
                {
                    rotationMatrix.PreRotate(180);
                }
                else if (orientation == Orientation.Rotate270)
                {
                    rotationMatrix.PreRotate(270);
                }
                else if (orientation == Orientation.Rotate90)
                {
                    rotationMatrix.PreRotate(90);
                }

                Bitmap rotatedImage = Bitmap.CreateBitmap(resizedImage, 0, 0, resizedImage.Width, resizedImage.Height, rotationMatrix, false);
                resizedImage.Recycle();

                byte[] bitmapData;
                using (var ms = new IO.MemoryStream())
                {
                    // The output is always PNG. PNG is lossless and ignores the quality value.
                    await rotatedImage.CompressAsync(Bitmap.CompressFormat.Png, 100, ms);
                    bitmapData = ms.ToArray();
                }

                rotatedImage.Recycle();

                return bitmapData;
            }
            catch (Exception e)
            {
                global::Android.Util.Log.Error("TenantApp", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets the image orientation angle to be rotate
        /// </summary>
        /// <returns>The orientation angle.</returns>
        /// <param name="imageData">Image data.</param>
        public static Orientation GetOrientation(byte[] imageData)
        {
            // Walks the JPEG segments to the APP1 Exif block, checks the TIFF header, then scans
            // the first IFD for the orientation tag. Undefined is returned at any failure.
            if (imageData == null)
            {
                return Orientation.Undefined;
            }

            // Get the jpeg tag
            int offset = 0;
            int lenght = 0;

            // Each segment must start with 0xFF and leave at least four bytes. The walk stops at
            // the first byte that is not a marker prefix.
            while (offset + 3 < imageData.Length && (imageData[offset++] & 0xFF) == 0xFF)
            {
                int marker = imageData[offset] & 0xFF;

                // Check if the marker is a padding
                if (marker == 0xFF)
                {
                    // The offset was not advanced, so this 0xFF fill byte acts as the prefix on
                    // the next pass.
                    continue;
                }
                offset++;

                // Check if other marker
                if (marker == 0xD8 || marker == 0x01)
                {
                    // Start of image and TEM are standalone markers with no length field.
                    continue;
                }

                if (marker == 0xD9 || marker == 0xDA)
                {
                    // After end of image or start of scan no metadata segment follows.
                    break;
                }

                // The big-endian segment length counts its own two bytes, for example 0x0010 means
                // 2 length bytes plus 14 payload bytes.
                lenght = GetOrientationInt(imageData, offset, 2, false);

                // Check if the block data lenght is too short or too large
                if (lenght < 2 || offset + lenght > imageData.Length)
                {
                    global::Android.Util.Log.Error("TenantApp", "Get orientation - Invaild image length");
                    return Orientation.Undefined;
                }

                // An APP1 payload that begins with the Exif identifier and two zero bytes is the
                // target. Skipping those six bytes plus the length leaves offset at the TIFF
                // header and lenght as its size.
                if (marker == 0xE1 && lenght >= 8 && GetOrientationInt(imageData, offset + 2, 4, false) == 0x45786966 && GetOrientationInt(imageData, offset + 6, 2, false) == 0)
                {
                    offset += 8;
                    lenght -= 8;
                    break;
                }
                offset += lenght;
                lenght = 0;
            }

            if (lenght > 8)
            {
                int tag = GetOrientationInt(imageData, offset, 4, false);

                // The header is read big-endian, so these are the little-endian "II" and
                // big-endian "MM" byte-order marks.
                if (tag != 0x49492A00 && tag != 0x4D4D002A)
                {
                    global::Android.Util.Log.Error("TenantApp", "Get orientation - Invalid byte order");
                    return Orientation.Undefined;
                }
                bool littleEndian = (tag == 0x49492A00);
                // The IFD offset is relative to the TIFF header start, and the +2 skips the
                // entry-count field. For example, offset 8 gives 10, the minimum accepted.
                int count = GetOrientationInt(imageData, offset + 4, 4, littleEndian) + 2;

                if (count < 10 || count > lenght)
                {
                    global::Android.Util.Log.Error("TenantApp", "Get orientation - Invalid offset");
                    return Orientation.Undefined;
                }
                offset += count;
                lenght -= count;
                // The entry count sits in the two bytes just before the first entry.
                count = GetOrientationInt(imageData, offset - 2, 2, littleEndian);

                // Each IFD entry is 12 bytes: tag 2, type 2, count 4, value 4. The orientation is
                // the first 2 bytes of the value field at +8.
                while (count-- > 0 && lenght >= 12)
                {
                    tag = GetOrientationInt(imageData, offset, 2, littleEndian);

                    if (tag == 0x0112)
                    {
                        Orientation orientation = (Orientation)GetOrientationInt(imageData, offset + 8, 2, littleEndian);

                        return orientation;
                    }
                    offset += 12;
                    lenght -= 12;
                }
            }
            global::Android.Util.Log.Error("TenantApp", "Get orientation - Orientation not found");

            return Orientation.Undefined;
        }

        /// <summary>
        /// Gets the int representation of the orientation angle from the image
        /// </summary>
        /// <returns>The orientation int representation.</returns>
        /// <param name="imageData">Image data.</param>
        /// <param name="offset">Offset.</param>
        /// <param name="length">Length.</param>
        /// <param name="littleEndian">If set to <c>true</c> little endian.</param>
        private static int GetOrientationInt(byte[] imageData, int offset, int length, bool littleEndian)
        {
            // Reads length bytes as an unsigned number. Big-endian walks forward and little-endian
            // starts at the last byte and walks back, so bytes 12 34 give 0x1234 or 0x3412.
            // Callers keep offset plus length inside the array. A 4-byte value with the top bit
            // set comes back negative.
            int step = 1;
            if (littleEndian)
            {
                offset += length - 1;
                step = -1;
            }

            int value = 0;
            while (length-- > 0)
            {
                value = (value << 8) | (imageData[offset] & 0xFF);
                offset += step;
            }
            return value;
        }
    }
}
