// Stand-in for the PCLStorage package (not served here): only the members the app calls.
// FileSystem.Current.LocalStorage is a real folder, <LocalApplicationData>/TorreLor/LocalStorage,
// and every folder and file operation works on the disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        OpenIfExists,
        ReplaceExisting
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists
    }

    public enum FileAccess
    {
        ReadAndWrite
    }

    public interface IFile
    {
        string Name { get; }

        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);

        Task DeleteAsync();

        Task<string> ReadAllTextAsync();
    }

    public interface IFolder
    {
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFolder> GetFolderAsync(string name);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> GetFileAsync(string name);

        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task<IList<IFile>> GetFilesAsync();
    }

    public sealed class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        private FileSystem()
        {
        }

        /// <summary>The app's own storage folder, created on first use.</summary>
        public IFolder LocalStorage
        {
            get
            {
                var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorreLor", "LocalStorage");
                Directory.CreateDirectory(path);
                return new DiskFolder(path);
            }
        }
    }

    internal sealed class DiskFolder : IFolder
    {
        public DiskFolder(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = Child(name);
            if (!Directory.Exists(path)) throw new DirectoryNotFoundException("Folder does not exist: " + path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            EnsureExists();
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
            {
                using (File.Create(path))
                {
                }
            }

            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = Child(name);
            if (!File.Exists(path)) throw new FileNotFoundException("File does not exist: " + path, path);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        /// <summary>
        /// A folder of that name gives NotFound in this stub, unlike PCLStorage, whose
        /// CheckExistsAsync reports FolderExists for it; this stub's ExistenceCheckResult has no
        /// such value.
        /// </summary>
        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = Child(name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            EnsureExists();
            // This stub sorts the files by ordinal path, so the list comes back in the same order
            // on every run; PCLStorage returns them in whatever order the file system lists them.
            IList<IFile> files = Directory.GetFiles(Path)
                .OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => (IFile)new DiskFile(p))
                .ToList();
            return Task.FromResult(files);
        }

        private void EnsureExists()
        {
            if (!Directory.Exists(Path)) throw new DirectoryNotFoundException("Folder does not exist: " + Path);
        }

        private string Child(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A name is required.", nameof(name));
            return System.IO.Path.Combine(Path, name);
        }
    }

    internal sealed class DiskFile : IFile
    {
        public DiskFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            // ReadAndWrite is the only access the app asks for.
            return Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.Read));
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path)) throw new FileNotFoundException("File does not exist: " + Path, Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task<string> ReadAllTextAsync()
        {
            return Task.FromResult(File.ReadAllText(Path));
        }
    }
}
