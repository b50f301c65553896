using System;
using System.Threading.Tasks;
using LINE.IsolatedStorage;
using LINE.Model;
using TalkBizModule.Database;
using Thrift.Service;

namespace LINE.ViewModel
{
    public static class ChatHistoryContentHelper
    {
        /// <summary>Looks up the app's string for a key; set by whoever turns histories into text.</summary>
        public static Func<string, string> RetriveXLTStringFunc { get; set; }

        /// <summary>The history's text; one without text reads as the new-message notice.</summary>
        public static string GetContent(ChatHistory history) =>
            string.IsNullOrEmpty(history.Text) ? RetriveXLTStringFunc?.Invoke("PRIVATE_CHAT_MESSAGE_NEW_MESSAGE_ARRIVED") ?? string.Empty : history.Text;
    }

    public sealed class ProfileViewModel
    {
        /// <summary>The signed-in user's profile row.</summary>
        public Profile Current => LineDB.Instance.ProfileTable.FirstOrDefaultAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Stand-in for the app's end-to-end sealing, which needs the key server: messages are built and sent unsealed,
    /// so no error is one that a resend can mend.
    /// </summary>
    public sealed class E2EEViewModel
    {
        public Task<Message> EncryptE2EEMessageAsync(ChatHistory history, bool forceE2EE, UserSettings settings) =>
            Task.FromResult(new Message { From = history.From, To = history.ChatId, ToType = history.ToType, Text = history.Text });

        /// <summary>Item1: the error was a sealing error and was handled; Item2: a resend can help.</summary>
        public Task<Tuple<bool, bool>> HandleE2EEErrorCode(ChatHistory history, ErrorCode errorCode, UserSettings settings, bool canRetry) =>
            Task.FromResult(Tuple.Create(false, false));
    }

    public static class DIHelper
    {
        public static ProfileViewModel ProfileVM { get; } = new ProfileViewModel();

        public static E2EEViewModel E2EEVM { get; } = new E2EEViewModel();
    }
}
