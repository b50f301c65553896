using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BackgroundTasks.Model;
using BackgroundTasks.Push;
using Common.Helper;
using LINE.IsolatedStorage;
using LINE.Model;
using LINE.ViewModel;
using TalkBizModule.Database;
using Thrift.Service;

namespace BackgroundTasks.Helper
{
    internal static class OperationHandlerHelper
    {
        private const string DEFAULT_USER_IMAGE_PATH = "ms-appx:///LINE.Resources/Common/user_default_01.png";
        private const string DEFAULT_GROUP_IMAGE_PATH = "ms-appx:///LINE.Resources/Common/group_default_01.png";

        /// <summary>
        /// Stores each message operation in ChatDB once, and with showToast toasts each received message that is still
        /// recent. Returns the highest revision handled.
        /// </summary>
        public static async Task<long> HandlingOperations(IList<Operation> operations, string mid, bool showToast)
        {
            var settings = new UserSettings(mid);
            long revision = 0;
            foreach (var operation in operations)
            {
                revision = Math.Max(revision, operation.Revision);
                var serverId = operation.Message.Id;
                if (await ChatDB.Instance.Connection().Table<ChatHistory>().Where(h => h.ServerId == serverId).CountAsync() > 0)
                {
                    continue;
                }

                var history = DBConverter.ToChatHistory(operation);
                await ChatDB.Instance.Connection().InsertAsync(history);
                if (showToast && operation.Type == OpType.RECEIVE_MESSAGE && IsAvailableNotification(history.CreatedTime, settings))
                {
                    var info = await GetNotificationInformation(history.ChatId, history.From, mid, false);
                    var title = string.IsNullOrWhiteSpace(info.SenderName) ? history.From : info.SenderName;
                    if (!string.IsNullOrWhiteSpace(info.GroupName))
                    {
                        title += string.Format(" [{0}]", info.GroupName);
                    }
                    NotificationUtility.ShowMessageToast(info.RepresentativeImagePath, title, ChatHistoryContentHelper.GetContent(history),
                        string.Empty, history.ChatId, settings.NotificationSound, false, true, history.ServerId, false, history.ChatId);
                }
            }
            return revision;
        }

        /// <summary>
        /// The sender's display name and picture (the signed-in user's for a sent message) and the group's name and
        /// picture, from the contacts and groups in LineDB; the chat's picture is the group's, else the sender's.
        /// </summary>
        public static async Task<NotificationInfo> GetNotificationInformation(string chatId, string senderId, string mid, bool isSentMessage)
        {
            var sender = await LineDB.Instance.Connection().FindAsync<Contact>(isSentMessage ? mid : senderId);
            var group = await LineDB.Instance.Connection().FindAsync<Group>(chatId);
            var info = new NotificationInfo();
            info.SenderName = sender?.DisplayName ?? string.Empty;
            info.SenderImagePath = string.IsNullOrEmpty(sender?.PicturePath) ? DEFAULT_USER_IMAGE_PATH : sender.PicturePath;
            info.GroupName = group?.Name ?? string.Empty;
            info.RepresentativeImagePath = group == null ? info.SenderImagePath : string.IsNullOrEmpty(group.PicturePath) ? DEFAULT_GROUP_IMAGE_PATH : group.PicturePath;
            return info;
        }

        /// <summary>True while the message is no older than the push task's ALLOWABLE_NOTIFICATION_SECONDS.</summary>
        public static bool IsAvailableNotification(DateTime createdTime, UserSettings settings) =>
            (DateTime.Now - createdTime).TotalSeconds <= PushBackgroundTask.ALLOWABLE_NOTIFICATION_SECONDS;

        /// <summary>The picture of a chat with no picture of its own.</summary>
        public static string GetDefaultImagePath(string chatId) => DEFAULT_USER_IMAGE_PATH;
    }
}
