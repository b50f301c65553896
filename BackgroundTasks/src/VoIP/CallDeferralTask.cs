/*
 * Keeps a background task alive with no work of its own: Run takes a deferral and holds it until
 * the system cancels the instance. The Canceled handler then completes that deferral.
 */
using BackgroundTasks.Helper;
using Common;
using Common.Audio;
using LINE.IsolatedStorage;
using LINE.Log;
using Windows.ApplicationModel.Background;
using Windows.UI.Notifications;

namespace BackgroundTasks.VoIP
{
    public sealed class CallDeferralTask : IBackgroundTask
    {
        private BackgroundTaskDeferral mTaskDeferral;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            mTaskDeferral = taskInstance.GetDeferral();
            taskInstance.Canceled += TaskInstance_Canceled;
        }

        private void TaskInstance_Canceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            // Completing the deferral on cancel lets the system end the task; before cancellation
            // nothing releases it.
            if (mTaskDeferral != null)
            {
                mTaskDeferral.Complete();
            }
        }
    }
}
