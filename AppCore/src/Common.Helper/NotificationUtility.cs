using System;
using System.Text;
using System.Xml.Linq;
using AMPKit.Common.Utility;
using Newtonsoft.Json;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Common.Helper
{
    public static class NotificationUtility
    {
        /// <summary>
        /// Shows a toast of title and content. A toast with a tag replaces the earlier one of the same tag in the chat.
        /// canReply adds the quick-reply input "message" and a reply action whose argument is the Base64 JSON
        /// { name: "reply", m: chat id, i: last message id } that the toast task reads; isCall adds the ignore
        /// action { name: "callIgnore" } and the incoming-call scenario.
        /// </summary>
        public static void ShowMessageToast(string imagePath, string title, string content, string tag, string launchArgument,
            bool sound, bool suppressPopup, bool canReply, string lastMessageId, bool isCall, string chatId)
        {
            var toast = Toast(launchArgument, imagePath, title, content);
            var actions = new XElement("actions");
            if (canReply)
            {
                actions.Add(new XElement("input", new XAttribute("id", "message"), new XAttribute("type", "text")),
                    Action("TOAST_ACTION_REPLY", new { name = "reply", m = chatId, i = lastMessageId }, "message"));
            }
            if (isCall)
            {
                toast.Add(new XAttribute("scenario", "incomingCall"));
                actions.Add(Action("TOAST_ACTION_IGNORE", new { name = "callIgnore" }, null));
            }
            toast.Add(new XElement("audio", new XAttribute("silent", sound ? "false" : "true")), actions);
            Show(toast, tag, chatId, suppressPopup);
        }

        public static void ShowErrorToast(string title, string content) => Show(Toast(string.Empty, null, title, content), string.Empty, string.Empty, false);

        private static XElement Toast(string launchArgument, string imagePath, string title, string content)
        {
            var binding = new XElement("binding", new XAttribute("template", "ToastGeneric"));
            if (!string.IsNullOrEmpty(imagePath))
            {
                binding.Add(new XElement("image", new XAttribute("placement", "appLogoOverride"), new XAttribute("src", imagePath)));
            }
            binding.Add(new XElement("text", title), new XElement("text", content));
            return new XElement("toast", new XAttribute("launch", launchArgument ?? string.Empty), new XElement("visual", binding));
        }

        private static XElement Action(string labelKey, object argument, string inputId)
        {
            var action = new XElement("action",
                new XAttribute("content", XLTCommonUtility.GetXLTCommonValue(labelKey)),
                new XAttribute("arguments", Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(argument)))),
                new XAttribute("activationType", "background"));
            if (inputId != null)
            {
                action.Add(new XAttribute("hint-inputId", inputId));
            }
            return action;
        }

        private static void Show(XElement toast, string tag, string group, bool suppressPopup)
        {
            ToastNotificationManager.CreateToastNotifier().Show(new ToastNotification(Xml(toast)) { Tag = tag ?? string.Empty, Group = group ?? string.Empty, SuppressPopup = suppressPopup });
        }

        internal static XmlDocument Xml(XElement element)
        {
            var document = new XmlDocument();
            document.LoadXml(element.ToString());
            return document;
        }
    }

    public static class TileUtility
    {
        /// <summary>Updates the app's tile, or the chat's own tile when a chat id is given.</summary>
        public static void UpdateTile(string imagePath, string name, string text, string chatId)
        {
            var tile = new XElement("tile", new XElement("visual", new XElement("binding", new XAttribute("template", "TileWide"),
                new XElement("image", new XAttribute("src", imagePath ?? string.Empty)), new XElement("text", name), new XElement("text", text))));
            var updater = string.IsNullOrEmpty(chatId) ? TileUpdateManager.CreateTileUpdaterForApplication() : TileUpdateManager.CreateTileUpdaterForSecondaryTile(chatId);
            updater.Update(new TileNotification(NotificationUtility.Xml(tile)));
        }
    }
}
