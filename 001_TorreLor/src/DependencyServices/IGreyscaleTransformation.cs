/*
 * Platform contract that converts an image stream into a greyscale image stream.
 */
using System.IO;

namespace TorreLor.DependencyServices
{
    public interface IGreyscaleTransformation
    {
        Stream Transform(Stream imageData);
    }
}
