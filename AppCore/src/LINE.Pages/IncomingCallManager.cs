/*
 * Keeps the background task that the incoming-call page works through; BackgroundTask stays null
 * until Initialize stores one.
 */
using LINE.Log;
using Windows.ApplicationModel.Background;

namespace LINE.Pages
{
    public static class IncomingCallManager
    {
        /// <summary>The call task that the incoming-call page works through.</summary>
        public static IBackgroundTask BackgroundTask { get; private set; }

        public static void Initialize(IBackgroundTask task)
        {
            BackgroundTask = task;
            // A null task throws here, after it has already been stored.
            CommonLogger.Log.Info("IncomingCallManager initialised with " + task.GetType().FullName);
        }
    }
}
