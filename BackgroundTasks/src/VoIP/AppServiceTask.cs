/*
 * Keeps an app service background task alive and hands its connection to Manager. Run stores each
 * instance's deferral in a dictionary keyed by instance and subscribes to cancellation. The
 * Canceled handler gives the same connection back to Manager, completes that deferral and removes
 * the entry.
 */
using Common;
using Common.Audio;
using Common.Helper;
using Common.Setting;
using LINE.Log;
using LINE.Network.Session;
using System.Collections.Generic;
using TalkBizModule.Database;
using Windows.Foundation.Collections;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;

namespace BackgroundTasks.VoIP
{
    public sealed class AppServiceTask : IBackgroundTask
    {
        /// <summary>
        /// Maps each running task instance to its deferral, so the cancellation handler can
        /// complete the right one. Entries are added in Run and removed on cancel.
        /// </summary>
        private Dictionary<IBackgroundTaskInstance, BackgroundTaskDeferral> mDicTaskDeferral = new Dictionary<IBackgroundTaskInstance, BackgroundTaskDeferral>();

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var details = taskInstance.TriggerDetails as AppServiceTriggerDetails;

            var deferral = taskInstance.GetDeferral();
            // The deferral is not completed in Run, so the task stays alive until it is canceled.
            mDicTaskDeferral[taskInstance] = deferral;
            taskInstance.Canceled += TaskInstance_Canceled;

            Manager.SetAppServiceConnection(details.AppServiceConnection);
        }

        private void TaskInstance_Canceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            // Cancellation for an instance that is not in the map does nothing.
            if (mDicTaskDeferral.ContainsKey(sender))
            {
                var deferral = mDicTaskDeferral[sender];

                var details = sender.TriggerDetails as AppServiceTriggerDetails;
                Manager.CancelAppServiceConnection(details.AppServiceConnection);
                deferral.Complete();

                mDicTaskDeferral.Remove(sender);
            }

        }
    }
}
