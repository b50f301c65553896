using System;
using System.IO;
using Common.Helper;
using Windows.Storage;

namespace Network.Helper
{
    /// <summary>Keeps the app's processes from polling at the same time.</summary>
    public static class PollingLockHelper
    {
        private const int WaitTimeout = 3000;
        private static FileLock _lock;

        /// <summary>False when the lock's folder cannot be used.</summary>
        public static bool Init(bool isBackground)
        {
            try
            {
                return Directory.Exists(ApplicationData.Current.TemporaryFolder.Path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Takes the lock; false when another process keeps it for three seconds.</summary>
        public static bool Wait()
        {
            _lock = FileLock.TryTake("polling", WaitTimeout, false);
            return _lock != null;
        }

        public static void Release()
        {
            _lock?.Dispose();
            _lock = null;
        }
    }
}
