/*
 * Contract that asynchronously resizes image bytes to the given width and height.
 */
using System.Threading.Tasks;

namespace TorreLor.CustomRenderers
{
    public interface ImageResizer
    {
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height);
    }
}
