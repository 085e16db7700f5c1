/*
 * Maps a path to a device path and opens a document at a path.
 */
namespace TorreLor.DependencyServices
{
    public interface IFileService
    {
        string GetDevicePath(string path);

        void OpenDoc(string path);
    }
}
