/*
 * Runs as a scheduled background task that logs in with the stored profile and fetches up to 20
 * server operations after the last persisted revision over a long-polling connection. The
 * operations go to OperationHandlerHelper, which updates the databases and returns the revision it
 * reached. That revision is saved to SessionManager so the next run continues from there. The run
 * stands down if the push task stamped itself as running within the last minute. The finally block
 * closes the transport at most once and completes the deferral on every return path.
 */
using BackgroundTasks.BackgroundClient;
using BackgroundTasks.Helper;
using Common;
using Common.Setting;
using LINE.Model;
using LINE.Network;
using LINE.Network.Client;
using LINE.Network.Connection;
using LINE.Network.Session;
using LINE.ViewModel;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Metadata;
using Windows.UI.Notifications;
using Thrift.Service;
using TalkBizModule.Database;
using CommonLogger = LINE.Log.CommonLogger;

// ReSharper disable once CheckNamespace
namespace BackgroundTasks.Polling
{
    /// <summary>
    /// Background polling task class
    /// </summary>
    [Deprecated("Use HubTaskWorker", DeprecationType.Deprecate, 16777216)]
    internal sealed class PollingBackgroundTask : IBackgroundTask
    {
        /// <summary>
        /// Maximum number of operations requested in one fetch.
        /// </summary>
        private const int POLLING_COUNT = 20;
        /// <summary>
        /// The Run method is the entry point of a background task.
        /// </summary>
        /// <param name="taskInstance">ok</param>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // The deferral keeps the task alive across awaits. The finally block completes it, and
            // every early return in the try block passes through that block.
            var deferral = taskInstance.GetDeferral();
            SpdyClientLayer spdy = null;
            try
            {
                Profile profile = null;

                // The push task writes this stamp when it starts. If the stamp is under a minute
                // old the run ends, so the two tasks do not fetch at once. For example, a stamp 30
                // seconds old returns here.
                if (Common.Setting.IsolatedStorageUtility.HasValue("PushBackgroundRunning"))
                {
                    var push = Common.Setting.IsolatedStorageUtility.GetValue<DateTime>("PushBackgroundRunning",
                        null);
                    if ((DateTime.Now - push).TotalMinutes < 1)
                        return;
                }

                BackgroundProjectHelper2.Instance.InitializeLogger("BG_SCHEDULED_TASK");

                // Without a database there is no stored profile to log in with, so the run ends.
                if (BackgroundProjectHelper2.Instance.InitializeDatabase() == false)
                    return;

                profile = await LineDB.Instance.ProfileTable.FirstOrDefaultAsync();

                if (profile == null)
                    return;

                // Logs in with the stored token and mid. The fetch starts from the revision
                // persisted outside memory.
                SessionManager.Instance.BackgroundLogin(profile.AuthKey, profile.Mid);
                var LONG_POLLING_LAST_REVISION = SessionManager.Instance.LastRevisionNonMemory;

                // A background-specific talk host, when one is set, replaces the stored server
                // host.
                if (!string.IsNullOrEmpty(CommonSettings.Instance.BackgroundTalkServerHost))
                {
                    ConnectionUrls.TALK_STORED_SERVER_HOST = CommonSettings.Instance.BackgroundTalkServerHost;
                }

                spdy = SpdyClientLayer.GetInstance(SpdyClientType.LongPolling);
                spdy.InitWithConectionInfo(new Uri(ConnectionUrls.TALK_SERVER_HOST), 7);

                using (var client = new LegyPollingClient())
                {
                    var allOperationLastRevision = LONG_POLLING_LAST_REVISION;

                    var listOperation = client.GetOpertaions(allOperationLastRevision, POLLING_COUNT);

                    // An empty result leaves the stored revision unchanged; the finally block
                    // closes the transport.
                    if (listOperation == null || listOperation.Count == 0)
                    {
                        return;
                    }

                    // Lets the history helper resolve localized strings through the background
                    // helper.
                    ChatHistoryContentHelper.RetriveXLTStringFunc = GetSimpleXLTValue;
                    //Operate to OperationType and InsertOrUpdate or Delete DB and send to ViewModel by ChangedChatList
                    var revision = await OperationHandlerHelper.HandlingOperations(listOperation, profile.Mid, false);

                    // Math.Max keeps the saved revision from moving backwards. For example, a
                    // stored 120 and a handled 118 keeps 120. The result is stored only when it is
                    // positive.
                    allOperationLastRevision = Math.Max(LONG_POLLING_LAST_REVISION, revision);

                    if (allOperationLastRevision > 0)
                    {
                        SessionManager.Instance.LastRevision = allOperationLastRevision;
                    }
                }

                // Closing here and clearing the variable keeps the finally block from closing the
                // transport a second time.
                spdy.CloseTrasporter(true, true);
                spdy = null;
            }
            catch (Exception ex)
            {
                // Any failure in login, fetch or handling is only logged, and the stored revision
                // stays as it was.
                CommonLogger.Log.Error(ex);
            }
            finally
            {
                spdy?.CloseTrasporter(true, true);
                deferral.Complete();
            }
        }

        /// <summary>
        /// Looks up a localized string without format values.
        /// </summary>
        private string GetSimpleXLTValue(string key)
        {
	        return BackgroundProjectHelper2.Instance.GetXLTValue(key, null);
        }
    }
}
