// Stand-in for the host (Windows Runtime): Windows.ApplicationModel.Background. The task
// instance here is the OS's part: it hands trigger details to Run, tracks the deferral and
// raises Canceled.
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public enum BackgroundTaskCancellationReason { Abort, Terminating, LoggingOff, ServicingUpdate, IdleTask, Uninstall, ConditionLoss, SystemPolicy, QuietHoursEntered, ExecutionTimeExceeded, ResourceRevocation, EnergySaver }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        object TriggerDetails { get; }
        event BackgroundTaskCanceledEventHandler Canceled;
        BackgroundTaskDeferral GetDeferral();
    }

    public sealed class BackgroundTaskDeferral
    {
        private readonly TaskCompletionSource<bool> _completed;

        internal BackgroundTaskDeferral(TaskCompletionSource<bool> completed) => _completed = completed;

        public void Complete() => _completed.TrySetResult(true);
    }

    /// <summary>The instance the host hands to a task's Run.</summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        private readonly TaskCompletionSource<bool> _deferral = new TaskCompletionSource<bool>();
        private bool _deferred;

        public BackgroundTaskInstance(object triggerDetails = null) => TriggerDetails = triggerDetails;

        public object TriggerDetails { get; }

        public event BackgroundTaskCanceledEventHandler Canceled;

        public BackgroundTaskDeferral GetDeferral()
        {
            _deferred = true;
            return new BackgroundTaskDeferral(_deferral);
        }

        /// <summary>Calls the task's Run on a thread-pool thread, as the OS does; ends when Run returns.</summary>
        public Task StartAsync(IBackgroundTask task) => Task.Run(() => task.Run(this));

        /// <summary>After StartAsync: ends at once when Run took no deferral, else when the deferral completes.</summary>
        public Task WhenCompleted() => _deferred ? _deferral.Task : Task.CompletedTask;

        public async Task RunAsync(IBackgroundTask task)
        {
            await StartAsync(task);
            await WhenCompleted();
        }

        public void Cancel(BackgroundTaskCancellationReason reason = BackgroundTaskCancellationReason.Abort) => Canceled?.Invoke(this, reason);
    }
}
