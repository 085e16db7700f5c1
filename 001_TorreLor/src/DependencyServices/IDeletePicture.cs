/*
 * Platform contract that deletes the picture stored at the given path.
 */
namespace TorreLor.DependencyServices
{
    public interface IDeletePicture
    {
        void Delete(string path);
    }
}
