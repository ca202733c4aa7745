// Stand-in for the Windows Runtime's Windows.Storage (app-local storage folders and files), over
// System.IO. Only the members this product calls. The local folder is the path in the environment
// variable APP_LOCAL_FOLDER, or LocalState under the working directory when it is not set.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public class ApplicationData
    {
        public const string LOCAL_FOLDER_SETTING = "APP_LOCAL_FOLDER";

        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>
        /// Read from the setting on every call, and created when missing.
        /// </summary>
        public StorageFolder LocalFolder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(LOCAL_FOLDER_SETTING);
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "LocalState");
                }
                return new StorageFolder(Directory.CreateDirectory(path).FullName);
            }
        }
    }

    public class StorageFolder
    {
        public string Path { get; }

        internal StorageFolder(string path)
        {
            Path = path;
        }

        public Task<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
            {
                return Task.FromException<StorageFolder>(new IOException(path + " already exists"));
            }
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting)
            {
                Directory.Delete(path, true);
            }
            return Task.FromResult(new StorageFolder(Directory.CreateDirectory(path).FullName));
        }

        public Task<StorageFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                return Task.FromException<StorageFolder>(new FileNotFoundException(path + " not found"));
            }
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<StorageFile[]> GetFilesAsync()
        {
            return Task.FromResult(Array.ConvertAll(Directory.GetFiles(Path), file => new StorageFile(file)));
        }

        public Task<StorageFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists)
                {
                    return Task.FromException<StorageFile>(new IOException(path + " already exists"));
                }
                if (option == CreationCollisionOption.GenerateUniqueName)
                {
                    path = System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(name) + " (" + Guid.NewGuid().ToString("N") + ")" + System.IO.Path.GetExtension(name));
                }
            }
            FileMode mode = option == CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate;
            new FileStream(path, mode, FileAccess.Write).Dispose();
            return Task.FromResult(new StorageFile(path));
        }
    }

    public class BasicProperties
    {
        public ulong Size { get; internal set; }
    }

    public class StorageFile
    {
        public string Path { get; private set; }

        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string DisplayName => System.IO.Path.GetFileNameWithoutExtension(Path);

        public string FileType => System.IO.Path.GetExtension(Path);

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            if (!File.Exists(path))
            {
                return Task.FromException<StorageFile>(new FileNotFoundException(path + " not found"));
            }
            return Task.FromResult(new StorageFile(path));
        }

        public Task DeleteAsync()
        {
            return Task.Run(() => File.Delete(Path));
        }

        public Task<BasicProperties> GetBasicPropertiesAsync()
        {
            return Task.FromResult(new BasicProperties { Size = (ulong)new FileInfo(Path).Length });
        }

        /// <summary>
        /// Renames the file inside its own folder.
        /// </summary>
        public Task RenameAsync(string desiredName)
        {
            string target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), desiredName);
            File.Move(Path, target);
            Path = target;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The Windows Runtime hands back async operations that AsTask turns into tasks; here they are
    /// tasks already.
    /// </summary>
    public static class StorageExtensions
    {
        public static Task<T> AsTask<T>(this Task<T> operation) => operation;

        public static Task AsTask(this Task operation) => operation;

        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file)
        {
            return Task.FromResult<Stream>(new FileStream(file.Path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
        }
    }
}
