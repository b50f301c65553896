using System;
using LINE.Model;
using TalkBizModule.Database;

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

    public static class DIHelper
    {
        public static ProfileViewModel ProfileVM { get; } = new ProfileViewModel();

        public static E2EEViewModel E2EEVM { get; } = new E2EEViewModel();
    }
}
