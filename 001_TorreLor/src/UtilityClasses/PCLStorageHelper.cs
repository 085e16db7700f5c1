/*
 * Extension helpers over PCLStorage that resolve folder and file names against a given folder or,
 * when none is passed, the app's local storage root. Creating a file replaces any existing one and
 * creating a folder opens an existing one, while DeleteFile and ReadAllTextAsync check existence
 * first and do nothing for a missing file.
 */
using PCLStorage;
using System.Threading.Tasks;
using System.IO;

namespace TorreLor.UtilityClasses
{
    public static class PCLStorageHelper
    {
        public static async Task<IFolder> CreateFolder(this string folderName, IFolder rootFolder = null)
        {
            // OpenIfExists returns the existing folder instead of failing when the name is taken.
            return await ((rootFolder ?? FileSystem.Current.LocalStorage).CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists));
        }

        public static async Task<IFolder> GetFolder(this string folderName, IFolder rootFolder = null)
        {
            return await ((rootFolder ?? FileSystem.Current.LocalStorage).GetFolderAsync(folderName));
        }

        public static async Task SaveImage(Stream fileContentStream, string fileName, IFolder rootFolder = null)
        {
            using (var memoryStreamHandler = new MemoryStream())
            {
                // Copies from the stream's current position to its end into memory before the
                // target file is created.
                fileContentStream.CopyTo(memoryStreamHandler);
                var fileContent = memoryStreamHandler.ToArray();

                // ReplaceExisting overwrites any file with the same name.
                var file = await (rootFolder ?? FileSystem.Current.LocalStorage).CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                using (var fileStreamHandler = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    fileStreamHandler.Write(fileContent, 0, fileContent.Length);
                }
            }
        }

        public static async Task<bool> DeleteFile(this string fileName, IFolder rootFolder = null)
        {
            var root = rootFolder ?? FileSystem.Current.LocalStorage;
            // Returns false without touching storage when the file is absent.
            if (await fileName.IsFileExistAsync(root))
            {
                var file = await root.GetFileAsync(fileName);
                await file.DeleteAsync();

                return true;
            }

            return false;
        }

        public static async Task<IFile> CreateFile(this string filename, IFolder rootFolder = null)
        {
            return await (rootFolder ?? FileSystem.Current.LocalStorage).CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting); 
        }

        private static async Task<bool> IsFileExistAsync(this string fileName, IFolder rootFolder = null)
        {
            return (ExistenceCheckResult.FileExists == await (rootFolder ?? FileSystem.Current.LocalStorage).CheckExistsAsync(fileName));
        }

        private static async Task<string> ReadAllTextAsync(this string fileName, IFolder rootFolder = null)
        {
            var content = "";
            var root = rootFolder ?? FileSystem.Current.LocalStorage;
            if (await fileName.IsFileExistAsync(root))
            {
                var file = await root.GetFileAsync(fileName);
                // A missing file yields an empty string instead of an exception.
                content = await file.ReadAllTextAsync();
            }

            return content;
        }
    }
}
