using System.Threading.Tasks;
using Common.Helper;
using LINE.IsolatedStorage;

namespace BackgroundTasks.Push
{
    internal sealed partial class PushBackgroundTask
    {
        private const string CALL_TOAST_TAG = "call";

        /// <summary>
        /// An audio or video call shows the call toast (the caller, the push's text and an ignore action), which a
        /// cancel replaces with its own text. A silent push, or one of any other key, passes through untouched.
        /// </summary>
        private Task HandleCallPush(string imagePath, PushResult2 pushResult, string rawContent)
        {
            if (IsCallPush(pushResult) && pushResult.IsSilent == false)
            {
                var isCancel = pushResult.LocalizationTemplateKey == LOC_KEY_CALL_CANCEL;
                NotificationUtility.ShowMessageToast(imagePath, pushResult.SenderName, pushResult.Display, CALL_TOAST_TAG, rawContent,
                    new UserSettings(this._mid).NotificationSound && !isCancel, isCancel, false, string.Empty, !isCancel, pushResult.ChatId);
            }
            return Task.CompletedTask;
        }
    }
}
