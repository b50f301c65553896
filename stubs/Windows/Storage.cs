// Stand-in for the host (Windows Runtime): Windows.Storage. The app's data lives in real files
// under the folder that the APP_DATA_DIR environment variable names (default: ./appdata).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        internal static string RootPath => Path.GetFullPath(Environment.GetEnvironmentVariable("APP_DATA_DIR") ?? "appdata");

        public StorageFolder LocalFolder => StorageFolder.Open(Path.Combine(RootPath, "LocalState"));

        public StorageFolder TemporaryFolder => StorageFolder.Open(Path.Combine(RootPath, "TempState"));

        /// <summary>Kept in one file, settings.json, in the app-data folder.</summary>
        public ApplicationDataContainer LocalSettings => new ApplicationDataContainer(Path.Combine(StorageFolder.Open(RootPath).Path, "settings.json"));
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string path) => Values = new PropertySet(path);

        public PropertySet Values { get; }
    }

    public sealed class StorageFolder
    {
        private StorageFolder(string path) => Path = path;

        public string Path { get; }

        internal static StorageFolder Open(string path)
        {
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }

        /// <summary>Fails with FileNotFoundException when the folder does not exist.</summary>
        public Task<StorageFolder> GetFolderAsync(string name) => Task.Run(() =>
        {
            var path = global::System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("No such folder", path);
            }
            return new StorageFolder(path);
        });

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync() => Task.Run(() =>
            (IReadOnlyList<StorageFile>)Directory.GetFiles(Path).OrderBy(p => p, StringComparer.Ordinal).Select(p => new StorageFile(p)).ToList());
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path) => Path = path;

        public string Path { get; }

        /// <summary>
        /// File.Delete gives no error when the file is already gone, unlike Windows.Storage, where
        /// deleting a missing file fails with FileNotFoundException.
        /// </summary>
        public Task DeleteAsync() => Task.Run(() => File.Delete(Path));
    }

    public static class FileIO
    {
        public static Task<string> ReadTextAsync(StorageFile file) => Task.Run(() => File.ReadAllText(file.Path));
    }
}
