/*
 * Handles a raw push notification in the background. It parses the JSON payload into PushResult2
 * and shows an early toast for group invitations and timeline posts, or passes any other template
 * key to the call handler. Then, under a process-wide mutex, it fetches the server operations the
 * push announces, starting from the last persisted revision, and hands them to
 * OperationHandlerHelper. The newest revision reached is saved to SessionManager. If processing
 * did not reach the push's revision, a fallback toast and tile update are built from the push
 * content itself. The deferral is completed before each early return and at the end.
 */
using BackgroundTasks.BackgroundClient;
using BackgroundTasks.Helper;
using BackgroundTasks.Model;
using Common;
using Common.Helper;
using Common.Setting;
using LINE.IsolatedStorage;
using LINE.Model;
using LINE.Network;
using LINE.Network.Client;
using LINE.Network.Connection;
using LINE.Network.Session;
using LINE.ViewModel;
using Network.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Thrift.Service;
using TalkBizModule.Database;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Windows.Storage;
using Windows.System;
using Windows.UI.Notifications;
using CommonLogger = LINE.Log.CommonLogger;

// ReSharper disable once CheckNamespace
namespace BackgroundTasks.Push
{
    /// <summary>
    ///     Background tasks should be sealed and implement the IBackgroundTask interface.
    /// </summary>
    internal sealed partial class PushBackgroundTask : IBackgroundTask
    {
        #region consts
        private const string LOG_URL = "http://telemetry.example/events";
        internal const int ALLOWABLE_NOTIFICATION_SECONDS = 60;
        
        /// <summary>
        /// LocalizationTemplateKey values matched below. GI and NE get their own toasts, and any
        /// other key goes to the call handler.
        /// </summary>
        private readonly string LOC_KEY_GROUP_INVITATION = "GI";
        private readonly string LOC_KEY_TIMELINE = "NE";
        private readonly string LOC_KEY_CALL_AUDIO = "CA";
        private readonly string LOC_KEY_CALL_VIDEO = "CV";
        private readonly string LOC_KEY_CALL_CANCEL = "CC";
        #endregion

        #region fields
        /// <summary>
        /// Image used for the group-invitation toast.
        /// </summary>
        private readonly string DEFAULT_GROUP_IMAGE_PATH = "ms-appx:///LINE.Resources/Common/group_default_01.png";
        /// <summary>
        /// _authToken and _mid are set during Run and reused by the login in the polling step.
        /// </summary>
        private string _authToken = string.Empty;
        private string _mid = string.Empty;
        #endregion

        #region methods
        /// <summary>
        /// The Run method is the entry point of a background task.
        /// </summary>
        /// <param name="taskInstance">ok</param>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            #region start

            // The deferral keeps the task alive across awaits and must be completed on every exit.
            var deferral = taskInstance.GetDeferral();

            BackgroundProjectHelper2.Instance.InitializeLogger("BG_PUSH_TASK");

            //Event log
            CommonLogger.Log.Debug("Memory Limit : " + Windows.System.MemoryManager.AppMemoryUsageLimit / 1024 / 1024);

            // On devices other than phones, stored credentials are required; without them the task
            // stops.
            if (DeviceHelper.IsPhone == false && CredentialsManager.HasCredentials == false)
            {
                CommonLogger.Log.Debug("IsAutoLogin and HasCredentials are false.");
                deferral.Complete();
                return;
            }

            //server notification에서 보낸 Push Notification content를 가져와야함. content에는 revision값 있을 수도 있음(datasync)
            var details = (RawNotification)taskInstance.TriggerDetails;
            var rawContent = details.Content;

            // An empty payload carries no revision to fetch, so the task ends.
            if (String.IsNullOrWhiteSpace(rawContent))
            {
                deferral.Complete();
                return;
            }

            CommonLogger.Log.Trace("Raw push content : " + rawContent);

            var pushResult = new PushResult2();
            var isDatabaseInitialized = false;

            // The auto-login user's mid keys the per-user settings and the later background login.
            this._mid = BackgroundProjectHelper2.Instance.AutoLoginUserMId;

            if (string.IsNullOrEmpty(this._mid))
            {
                CommonLogger.Log.Trace("there is no mid.");
                deferral.Complete();
                return;
            }

            var settings = new UserSettings(this._mid);

            // Whether any database was recorded as crashed is passed on to the process lock.
            var crashedDB = settings.CrashedDatabase.Count > 0;

            #endregion

            #region work

            // Tells the polling task that this task is at work, so the two do not poll at once.
            IsolatedStorageUtility.SetValue("PushBackgroundRunning", DateTime.Now);

            // Stays -1 unless polling sets it. The fallback toast compares it with the push
            // revision, so at -1 the revision check holds for any push revision of zero or more.
            long lastRevision = -1;
            // Set for every push that is not a group invitation. The fallback toast uses it for
            // sender name, group name and images; it stays null for invitations or when the lookup
            // throws.
            NotificationInfo notificationInformation = null;

            try
            {
                // Only one push task works on the data at a time. The lock is released when the
                // using block ends, including on the early returns inside it.
                using (ProcessLockHelper.Lock(Constants.PUSH_MUTEX_NAME, Constants.DefaultMutexTimeout, crashedDB))
                {
                    try
                    {
                        #region push
                        try
                        {
                            // Fills pushResult from the JSON. The push revision is recorded as the
                            // last push revision before any check.
                            JsonHelper.ToObject(rawContent, ref pushResult);
                            CommonSettings.Instance.LastPushOpRevision = pushResult.OpRevision;

                            // A push at or below the revision already handled needs no work; for
                            // example, stored 500 and push 498 stop here. The finally block below
                            // still runs, but it only logs, because the database flag is still
                            // false.
                            if (SessionManager.Instance.LastRevision >= pushResult.OpRevision)
                            {
                                CommonLogger.Log.Trace("Skipped.");
                                deferral.Complete();
                                return;
                            }

                            //리비전 검사 이회에 데이터베이스를 조작하지 않고 바로 끝내도 됨
                            isDatabaseInitialized = BackgroundProjectHelper2.Instance.InitializeDatabase();

                            if (isDatabaseInitialized == false)
                            {
                                // Returning here also skips polling, because the finally block
                                // sees the database flag as false.
                                CommonLogger.Log.Trace("Database init failed.");
                                deferral.Complete();
                                return;
                            }

                            _authToken = BackgroundProjectHelper2.Instance.AutoLoginUserAuthToken;

                            //없으면 Profile 겟.
                            if (String.IsNullOrWhiteSpace(_authToken))
                            {
                                CommonLogger.Log.Trace("there is no token.");
                                // Falls back to the current profile's auth key when the auto-login
                                // token is empty.
                                _authToken = DIHelper.ProfileVM.Current.AuthKey;
                            }

                            //group invitation
                            if (pushResult.LocalizationTemplateKey == LOC_KEY_GROUP_INVITATION)
                            {
                                // The invitation toast shows only when the push is not silent, the
                                // user allows invitation notices and there is display text. Its
                                // title is the sender name followed by the display text in
                                // brackets.
                                if (pushResult.IsSilent == false &&
                                    settings.NotificationGroupInvitation &&
                                    String.IsNullOrWhiteSpace(pushResult.Display) == false)
                                {
                                    NotificationUtility.ShowMessageToast(this.DEFAULT_GROUP_IMAGE_PATH,
                                        pushResult.SenderName +
                                        string.Format(" [{0}]", pushResult.Display),
                                        this.GetXLTValue("COMMON_TOAST_INVITEGROUP"), string.Empty, rawContent,
                                        settings.NotificationSound, false, false, "", false,
                                        pushResult.ChatId);
                                }
                            }
                            else
                            {
                                // Looks up sender, group and image details for the chat. The
                                // timeline and call toasts use them, and so does the fallback
                                // toast later.
                                notificationInformation =
                                    await OperationHandlerHelper.GetNotificationInformation(pushResult.ChatId,
                                        pushResult.ChatId, this._mid, false);

                                //노티
                                if (pushResult.LocalizationTemplateKey == LOC_KEY_TIMELINE)
                                {
                                    // The timeline toast needs a push that is not silent, timeline
                                    // notices turned on and display text.
                                    if (pushResult.IsSilent == false &&
                                        settings.NotificationTimeline &&
                                        String.IsNullOrWhiteSpace(pushResult.Display) == false)
                                    {
                                        NotificationUtility.ShowMessageToast(
                                            notificationInformation.RepresentativeImagePath,
                                            pushResult.SenderName, pushResult.Display, string.Empty, rawContent,
                                            settings.NotificationSound, false, false, "", false,
                                            pushResult.ChatId);
                                    }
                                }
                                else
                                {
                                    //audio & video call.
                                    await this.HandleCallPush(notificationInformation.RepresentativeImagePath,
                                        pushResult, rawContent);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while parsing, looking up or showing the early toast is
                            // logged, and the finally block still tries to poll.
                            CommonLogger.Log.Error(ex);
                        }
                        #endregion //push
                    }
                    finally
                    {
                        // Polling needs an open database and a positive push revision; otherwise
                        // the step only logs.
                        if (isDatabaseInitialized == false || pushResult.OpRevision <= 0)
                        {
                            CommonLogger.Log.Error(
                                string.Format("Db Error or OpRevision:{0}",
                                    pushResult.OpRevision));
                        }
                        else
                        {
                            #region polling

                            try
                            {
                                // Logs in with the token and mid collected above before reading
                                // the persisted revision.
                                SessionManager.Instance.BackgroundLogin(this._authToken, this._mid);
                                long LONG_POLLING_LAST_REVISION = SessionManager.Instance.LastRevisionNonMemory;

                                // How far the push is ahead of the stored revision; for example,
                                // push 510 with stored 500 gives 10.
                                long difference = pushResult.OpRevision - LONG_POLLING_LAST_REVISION;
                                if (difference <= 0)
                                {
                                    // The stored revision is at or above the push's, so the
                                    // fallback toast's revision check fails and no forced toast
                                    // follows.
                                    lastRevision = LONG_POLLING_LAST_REVISION;
                                    CommonLogger.Log.Trace(string.Format(
                                        "skip : Push OpRevision:{0} - lastRevision:{1}",
                                        pushResult.OpRevision, LONG_POLLING_LAST_REVISION));
                                }
                                else
                                {
                                    NetworkStatusHelper.Init(true);

                                    var isPollingLockInitialized = PollingLockHelper.Init(true);

                                    // Polling is skipped only when the lock was set up and waiting
                                    // on it fails. If setup failed, polling goes ahead without the
                                    // lock.
                                    if (PollingLockHelper.Wait() != true && isPollingLockInitialized)
                                    {
                                        // The stored revision is below the push's here, so the
                                        // fallback toast can still show.
                                        lastRevision = LONG_POLLING_LAST_REVISION;
                                        CommonLogger.Log.Trace("skip : polling is locked");
                                    }
                                    else
                                    {
                                        // A background-specific talk host, when one is set,
                                        // replaces the stored server host.
                                        if (!string.IsNullOrEmpty(CommonSettings.Instance
                                            .BackgroundTalkServerHost))
                                        {
                                            ConnectionUrls.TALK_STORED_SERVER_HOST = CommonSettings.Instance
                                                .BackgroundTalkServerHost;
                                        }

                                        var spdy = SpdyClientLayer.GetInstance(SpdyClientType.LongPolling);

                                        IList<Operation> operations = null;

                                        try
                                        {
                                            spdy.InitWithConectionInfo(new Uri(ConnectionUrls.TALK_SERVER_HOST), 7);
                                            using (var client = new LegyPollingClient())
                                            {
                                                // Requests the gap plus 10, capped at 50. For
                                                // example, a gap of 10 requests 20 and a gap of 100
                                                // requests 50.
                                                var POLLINGCOUNT = (int)Math.Min(difference + 10, 50);

                                                CommonLogger.Log.Debug(
                                                    "[polling] Start : {0}, Count : {1}",
                                                    LONG_POLLING_LAST_REVISION, POLLINGCOUNT);
                                                operations = client.GetOpertaions(LONG_POLLING_LAST_REVISION,
                                                    POLLINGCOUNT);
                                                if (operations == null || operations.Count == 0)
                                                {
                                                    CommonLogger.Log.Trace("No Data");
                                                }
                                                else
                                                {
                                                    // Applies the operations and raises notifications
                                                    // only for pushes that are not silent. The revision
                                                    // it returns becomes lastRevision.
                                                    var revision = await OperationHandlerHelper.HandlingOperations(operations,  this._mid, pushResult.IsSilent == false);
                                                    lastRevision = revision;

                                                    //마지막 Revision에는 누가 나갔다 온건지에 대한 정보가 있다.
                                                    //최근 Revision를 지우면 삭제가 되지 않음.
                                                    if (operations.Last().Revision < 0)
                                                    {
                                                        // The trailing entry is dropped only for the range
                                                        // log below; by this point the operations were
                                                        // already handled.
                                                        operations.RemoveAt(operations.Count - 1);
                                                    }

                                                    CommonLogger.Log.Debug(
                                                        string.Format("[polling] op range [{0}]-[{1}] Count:{2}",
                                                            operations.FirstOrDefault()?.Revision, operations.LastOrDefault()?.Revision,
                                                            operations.Count));

                                                    // Math.Max keeps the revision from moving backwards;
                                                    // for example, stored 500 and handled 498 give 500.
                                                    lastRevision = Math.Max(LONG_POLLING_LAST_REVISION, lastRevision);
                                                    if (lastRevision > 0)
                                                    {
                                                        // The session revision and the background-task
                                                        // revision are both saved, and only when positive.
                                                        SessionManager.Instance.LastRevision = lastRevision;
                                                        SessionManager.Instance.BackgroundTaskLastRevision =
                                                            lastRevision;
                                                    }
                                                }

                                                operations = null;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // lastRevision keeps whatever value it reached before
                                            // the failure, so the fallback toast may show.
                                            CommonLogger.Log.Error("failed fetch" + ex);
                                        }

                                        // Released on both success and fetch failure, because the
                                        // setup and fetch exceptions are caught just above.
                                        PollingLockHelper.Release();

                                        // Closes the long-polling transport after each fetch
                                        // attempt.
                                        spdy.CloseTrasporter(true, true);
                                        spdy = null;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Login, lock or setup failures are logged, and the fallback toast
                                // is still tried.
                                CommonLogger.Log.Error("PollingException:" + ex);
                            }

                            #endregion //polling
                        }
                    }
                }

                // The databases are closed after the lock is released; early returns inside the
                // lock skip this step.
                LineDB.Instance.Close();
                ChatDB.Instance.Close();
            }
            catch (Exception ex)
            {
                // Failures in taking the lock or closing the databases are logged, and the
                // fallback toast is still tried.
                CommonLogger.Log.Error(string.Format("Push Mutext Exception: {0}", ex));
            }

            try
            {
                CommonLogger.Log.Trace(string.Format("newLastRevision:{0} PushOpRevision:{1}", lastRevision, pushResult.OpRevision));
                // Forces a toast from the push itself when polling did not reach the push
                // revision, there is display text, the push is not silent and the settings allow a
                // notification at the push's time. For example, lastRevision -1 after a failed
                // fetch, with push revision 510, qualifies.
                if (lastRevision < pushResult.OpRevision && String.IsNullOrWhiteSpace(pushResult.Display) == false &&
                    pushResult.IsSilent == false && OperationHandlerHelper.IsAvailableNotification(DateUtility.ConvertFromJavaDateTime(pushResult.Timestamp), settings))
                {
                    var shortText = pushResult.Display;

                    // When message previews are turned off, a generic localized text replaces the
                    // message body.
                    if (settings.NotificationShowMessage == false)
                    {
                        shortText = GetXLTValue("PRIVATE_CHAT_MESSAGE_NEW_MESSAGE_ARRIVED");
                    }


                    if (notificationInformation != null)
                    {
                        // With chat details, the title is their sender name, falling back to the
                        // push's sender, followed by the group name in brackets when there is one.
                        var title = notificationInformation.SenderName;

                        if (String.IsNullOrWhiteSpace(title))
                        {
                            title = pushResult.SenderName;
                        }

                        if (String.IsNullOrWhiteSpace(notificationInformation.GroupName) == false)
                        {
                            title += string.Format(" [{0}]", notificationInformation.GroupName);
                        }

                        NotificationUtility.ShowMessageToast(
                            notificationInformation.RepresentativeImagePath,
                            title, shortText, string.Empty, rawContent,
                            settings.NotificationSound, false, true, "", false,
                            pushResult.ChatId);

                        // Updates the tile with an empty id and, when the push has a chat id, the
                        // tile for that chat as well.
                        TileUtility.UpdateTile(notificationInformation.SenderImagePath, notificationInformation.SenderName, shortText, "");
                        if (!String.IsNullOrEmpty(pushResult.ChatId))
                        {
                            TileUtility.UpdateTile(notificationInformation.SenderImagePath, notificationInformation.SenderName, shortText, pushResult.ChatId);
                        }
                        CommonLogger.Log.Trace(string.Format("force show toast. revision:{0}", pushResult.OpRevision));
                    }
                    else
                    {
                        // Without chat details, the image is a default chosen by chat id and the
                        // title is the push's sender name.
                        var defaultImagePath = OperationHandlerHelper.GetDefaultImagePath(pushResult.ChatId);
                        NotificationUtility.ShowMessageToast(defaultImagePath,
                            pushResult.SenderName, shortText, string.Empty, rawContent,
                            settings.NotificationSound, false, true, "", false,
                            pushResult.ChatId);

                        TileUtility.UpdateTile(defaultImagePath, pushResult.SenderName, shortText, "");
                        if(!String.IsNullOrEmpty(pushResult.ChatId))
                        {
                            TileUtility.UpdateTile(defaultImagePath, pushResult.SenderName, shortText, pushResult.ChatId);
                        }


                        CommonLogger.Log.Trace(string.Format("force show toast failed open db. revision:{0}", pushResult.OpRevision));
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogger.Log.Error(string.Format("Failed to show toast: {0}", ex));
            }

            CommonLogger.Log.Error("Complete.");
            // Ends the task once the fallback toast step has run or been skipped.
            deferral.Complete();
            #endregion //work
        }

        /// <summary>
        /// True when the template key is one of the three call keys: CA, CV or CC.
        /// </summary>
        private bool IsCallPush(PushResult2 pushResult)
        {
            return pushResult.LocalizationTemplateKey == LOC_KEY_CALL_AUDIO || pushResult.LocalizationTemplateKey == LOC_KEY_CALL_VIDEO || pushResult.LocalizationTemplateKey == LOC_KEY_CALL_CANCEL;
        }

        /// <summary>
        /// Looks up a localized string and passes the given values through to the helper.
        /// </summary>
        private string GetXLTValue(string key, params string[] values)
        {
	        return BackgroundProjectHelper2.Instance.GetXLTValue(key, values);
        }
        #endregion
    }
}
