/*
 * Handles a toast action in its own background process: it decodes the activation argument, then
 * either records that a call was ignored or sends the typed quick reply. Run parses a Base64
 * string of UTF-8 JSON and checks the fields and user input. It then takes a named process lock
 * and awaits SendMessageAsync under it. SendMessageAsync logs in from the stored profile, opens
 * the connection, stores, encrypts and sends the message, and then closes the connection and both
 * databases. A failed send result is shown to the user as an error toast.
 */
using BackgroundTasks.Helper;
using Common;
using Common.Helper;
using Common.Setting;
using LINE.IsolatedStorage;
using LINE.Log;
using LINE.Model;
using LINE.Network;
using LINE.Network.Client;
using LINE.Network.Connection;
using LINE.Network.Session;
using LINE.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TalkBizModule.Database;
using Windows.ApplicationModel.Background;
using Windows.UI.Notifications;

namespace BackgroundTasks.Toast
{
    public sealed class ToastBackgroundTask : IBackgroundTask
    {
        /// <summary>
        /// Key of the toast's text input field; its value is the reply text the user typed.
        /// </summary>
        private const string QUICK_REPLY_INPUT_ID = "message";
        /// <summary>
        /// Replies longer than this are cut rather than rejected.
        /// </summary>
        private const int MAX_MESSAGE_LENGTH = 10000;


        /// <summary>
        /// Because Run is async void, the system gets control back at the first await. The deferral
        /// taken first keeps the process alive until the finally block completes it.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
            // 백그라운드 태스크는 각각 OS 프로세스를 가지므로 개별적인 로거 초기화 필요
            BackgroundProjectHelper2.Instance.InitializeLogger("BG_TOAST_TASK");
            try
            {
                // ToastNotificationActionTriggerDetail변수는 해당 BackgroundTask.Run이 실행될 때 전달되는 파라미터.
                // Action이 실행되었을 때, Launch되는 App Id와 Arguments가 함께 전송된다.
                var toastActivationArgs = taskInstance.TriggerDetails as ToastNotificationActionTriggerDetail;

                // A missing trigger detail or a blank argument ends the task without doing
                // anything, apart from completing the deferral.
                if (toastActivationArgs != null && !string.IsNullOrWhiteSpace(toastActivationArgs.Argument))
                {
                    // UTF8.GetString을 이용하여 입력한 값을 디코딩한다.
                    var strDecodeString = Encoding.UTF8.GetString(Convert.FromBase64String(toastActivationArgs.Argument));
                    CommonLogger.Log.Debug("ToastActionBackgroundTask!! arguments : " + strDecodeString);
                    // The decoded text must be a JSON object whose values are all strings. Bad
                    // Base64 or JSON throws, and the outer catch logs it.
                    var jsonContent = JsonConvert.DeserializeObject<Dictionary<string, string>>(strDecodeString);

                    // A missing or blank "name" stops here. The return still passes through
                    // finally, so the deferral is completed.
                    string name = jsonContent.ContainsKey("name") ? jsonContent["name"] : string.Empty;
                    if (string.IsNullOrWhiteSpace(name))
                        return;


                    // "callIgnore" only sets the shared setting; no message is sent and no network
                    // is used on this path.
                    if ("callIgnore".Equals(name))
                    {
                        // The flag is written to the settings, so the rest of the program can read
                        // it after this process ends.
                        Common.Setting.CommonSettings.IsCallIgnored = true;
                    }
                    else
                    {
                        // 텍스트 action일
                        if (toastActivationArgs.UserInput == null || !toastActivationArgs.UserInput.ContainsKey(QUICK_REPLY_INPUT_ID))
                            return;

                        // Both keys are required: "m" becomes the chat id and "i" becomes the last
                        // message id that is later reported as read.
                        if (!jsonContent.ContainsKey("m") || !jsonContent.ContainsKey("i"))
                            return;

                        string to = jsonContent["m"];
                        string lastMessageId = jsonContent["i"];
                        string message = toastActivationArgs.UserInput[QUICK_REPLY_INPUT_ID].ToString();
                        // For example, a 12,000-character reply keeps its first 10,000 characters.
                        if (message.Length > MAX_MESSAGE_LENGTH)
                            message = message.Substring(0, MAX_MESSAGE_LENGTH);

                        // True when the auto-login user's settings list at least one entry in
                        // CrashedDatabase. It is passed as the third argument to the lock.
                        bool hasTail = new UserSettings(BackgroundProjectHelper2.Instance.AutoLoginUserMId).CrashedDatabase.Count > 0;

                        try
                        {
                            // 빠른 답장을 여러건 보낼 경우, 서버로 부터 수락을 받기 전 세션정보가 수시로 바뀌므로 실패하는 경우 방지 (수락 전까지 백그라운드 유지)
                            using (var processLock = ProcessLockHelper.Lock(Constants.TOAST_MUTEX_NAME, Constants.DefaultMutexTimeout, hasTail))
                            {
                                // This inner catch logs send failures while still inside the using
                                // block, so the lock is released. The outer catch covers failures
                                // in taking the lock itself.
                                try
                                {
                                    var responseData = await SendMessageAsync(to, lastMessageId, message);

                                    // Only an error response raises a toast. An auth failure gets
                                    // the login error strings and anything else gets the generic
                                    // server failure strings, looked up by key through
                                    // GetXLTValue.
                                    if (responseData.HasError)
                                    {
                                        string title = "PUSH_ALERT_ERROR_TITLE";
                                        string content = "ERROR_SERVER_FAIL";

                                        //session 오류일경우
                                        if (responseData.ServerErrorCode == Thrift.Service.ErrorCode.AUTH_FAILURE)
                                        {
                                            title = "PUSH_ALERT_ERROR_LOGIN_TITLE";
                                            content = "LOGIN_ERROR_AUTH_FAILED";
                                        }
                                        string errorTitle = BackgroundProjectHelper2.Instance.GetXLTValue(title);
                                        string errorContent = BackgroundProjectHelper2.Instance.GetXLTValue(content);
                                        NotificationUtility.ShowErrorToast(errorTitle, errorContent);
                                    }
                                }
                                catch (Exception pLockEx)
                                {
                                    CommonLogger.Log.Error(String.Format("SendMessageAsync Exception: {0}", pLockEx));
                                }
                            }
                        }
                        catch (Exception mlx)
                        {
                            CommonLogger.Log.Error(String.Format("Toast Mutext Exception: {0}", mlx));
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogger.Log.Error(string.Concat("[BGTASK] ", ex));
            }

            finally
            {
                // Runs on every path, including the early returns and logged exceptions, so the
                // system is always told the task has finished.
                deferral.Complete();
            }
        }

        /// <summary>
        /// Sends one text message to a chat and returns the server response. It returns early, with
        /// E2EE_CONFIRM_FAILED, when the chat id or message is blank. Exceptions after the
        /// connection is opened propagate to Run after the finally block has cleaned up.
        /// </summary>
        private async Task<Thrift.Model.ResponseData> SendMessageAsync(string chatId, string lastMessageId, string message)
        {
            if (string.IsNullOrWhiteSpace(chatId) || string.IsNullOrWhiteSpace(message))
                return new Thrift.Model.ResponseData() { ErrorCode = Thrift.Model.UserDefineErrorCode.E2EE_CONFIRM_FAILED };

            //모바일 네트워크 체크.
            NetworkStatusHelper.Init(true);
            // The database must be open before the profile is read. It is closed again in the
            // finally block below.
            BackgroundProjectHelper2.Instance.InitializeDatabase();

            Thrift.Model.ResponseData responseData = null;

            //found profile
            var profile = await LineDB.Instance.ProfileTable.FirstOrDefaultAsync();
            //0. session 주입 matkey 및 mac으로 login처리 -hmac서버에서 하기로 함.
            SessionManager.Instance.BackgroundLogin(profile.AuthKey, profile.Mid);

            // A background host saved in the settings replaces the stored talk host; an empty
            // value leaves the current host in place.
            if (!string.IsNullOrEmpty(CommonSettings.Instance.BackgroundTalkServerHost))
                ConnectionUrls.TALK_STORED_SERVER_HOST = CommonSettings.Instance.BackgroundTalkServerHost;

            //2. spdy연결
            var client = SpdyClientLayer.GetInstance(SpdyClientType.Common);
            // The connection is opened before any command is sent and is always closed in the
            // finally block.
            client.InitWithConectionInfo(new Uri(ConnectionUrls.TALK_SERVER_HOST), 7);

            try
            {
                // Only the id is set on the chat; the history entry is built from it and the reply
                // text.
                Chat chat = new Chat();
                chat.Id = chatId;
                ChatHistory chatHistory = ChatHistoryFactory.Create(chat, message);

                //db insert
                await ChatDB.Instance.Connection().InsertAsync(chatHistory);
                //메시지전송작업
                var userSettings = new UserSettings(profile.Mid);

                // The entry is inserted locally before encryption, so the same row can later be
                // updated with the server's values.
                Thrift.Service.Message sendMessage = await DIHelper.E2EEVM.EncryptE2EEMessageAsync(chatHistory, false, userSettings);
                responseData = await LINE.Network.Commander.CompactCommander.Instance.SendCompactMessageAsync(chatHistory.Id, sendMessage);
                if (responseData.HasError)
                {
                    // On an error the E2EE handler gets the server error code. If the handler's
                    // second result is true, the message is encrypted again and sent once more.
                    // There is no further retry.
                    var tuple = await DIHelper.E2EEVM.HandleE2EEErrorCode(chatHistory, responseData.ServerErrorCode, userSettings, true);
                    if (tuple.Item2)
                    {
                        sendMessage = await DIHelper.E2EEVM.EncryptE2EEMessageAsync(chatHistory, false, userSettings);
                        responseData = await LINE.Network.Commander.CompactCommander.Instance.SendCompactMessageAsync(chatHistory.Id, sendMessage);
                    }
                }
                // 메시지 전송 성공 처리
                if (!responseData.HasError)
                {
                    // The server's echoed message supplies the server id and times, and the status
                    // is set to SENT. If the result is not a Message, the local row keeps its
                    // inserted values, but the read report below is still sent.
                    sendMessage = responseData.ResultData as Thrift.Service.Message;
                    if (sendMessage != null)
                    {
                        chatHistory.ServerId = sendMessage.Id;
                        chatHistory.Status = HistoryStatus.SENT;
                        chatHistory.CreatedTime = DateUtility.ToDateTime(sendMessage.CreatedTime);
                        chatHistory.DeliveredTime = DateUtility.ToDateTime(sendMessage.DeliveredTime);
                        await ChatDB.Instance.Connection().UpdateAsync(chatHistory);
                    }

                    //read count초기화
                    await LINE.Network.Commander.TalkCommander.Instance.SendChatCheckedAsync(0, chatId, lastMessageId);
                }
            }
            finally
            {
                //close spdy
                client.CloseTrasporter(true, true);
                //close database
                LineDB.Instance.Close();
                // The connection and both databases are closed even when an exception is thrown.
                ChatDB.Instance.Close();
            }

            // Returns the last response received, which is the retry's response when a retry
            // happened.
            return responseData;
        }
    }
}
