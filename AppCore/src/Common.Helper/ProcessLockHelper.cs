using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Windows.Storage;

namespace Common.Helper
{
    /// <summary>A lock shared by the app's processes: a file created exclusively in the temporary folder, deleted on release.</summary>
    internal sealed class FileLock : IDisposable
    {
        private readonly string _path;

        private FileLock(string path) => _path = path;

        /// <summary>Null when another holder keeps it for timeout milliseconds. takeOver first removes a lock left behind.</summary>
        internal static FileLock TryTake(string name, int timeout, bool takeOver)
        {
            var path = Path.Combine(ApplicationData.Current.TemporaryFolder.Path, name + ".lock");
            if (takeOver)
            {
                File.Delete(path);
            }

            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    new FileStream(path, FileMode.CreateNew).Dispose();
                    return new FileLock(path);
                }
                catch (IOException) when (watch.ElapsedMilliseconds < timeout)
                {
                    Thread.Sleep(100);
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        public void Dispose() => File.Delete(_path);
    }

    public static class ProcessLockHelper
    {
        /// <summary>
        /// Takes the named lock, waiting up to timeout milliseconds; throws TimeoutException when it stays held.
        /// After a database crash (hasTail) a lock left by the crashed process is taken over.
        /// </summary>
        public static IDisposable Lock(string name, int timeout, bool hasTail) =>
            FileLock.TryTake(name, timeout, hasTail) ?? throw new TimeoutException("Lock is held: " + name);
    }
}
