/*
 * Background task whose Run only writes one info log line.
 */
using Windows.ApplicationModel.Background;

namespace BackgroundTasks.Toast
{
    public sealed class ToastActionBackgroundTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            LINE.Log.CommonLogger.Log.Info("TapTest,Toast.ToastActionBackgroundTask Run");
        }
    }
}
