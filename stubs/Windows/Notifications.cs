// Stand-in for the host (Windows Runtime): raw push notifications, toast and tile notifications,
// and the XML they carry. The shell's part is plain: a toast that would be shown is written to
// Shell/Toasts/ in the app-data folder (one with a tag replaces the earlier one of the same tag
// and group), a tile update to Shell/Tiles/App.xml or Shell/Tiles/{tile id}.xml.
using System;
using System.IO;
using System.Threading;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace Windows.Networking.PushNotifications
{
    public sealed class RawNotification
    {
        public RawNotification(string content) => Content = content;

        public string Content { get; }
    }
}

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument : global::System.Xml.XmlDocument
    {
        public string GetXml() => OuterXml;
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public sealed class ToastNotificationActionTriggerDetail
    {
        public ToastNotificationActionTriggerDetail(string argument, ValueSet userInput)
        {
            Argument = argument;
            UserInput = userInput;
        }

        public string Argument { get; }

        public ValueSet UserInput { get; }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content) => Content = content;

        public XmlDocument Content { get; }

        public string Tag { get; set; } = string.Empty;

        public string Group { get; set; } = string.Empty;

        public bool SuppressPopup { get; set; }
    }

    public sealed class ToastNotifier
    {
        private static int _sequence;

        internal ToastNotifier()
        {
        }

        /// <summary>
        /// SuppressPopup is ignored here and the toast is written out as if shown, unlike Windows,
        /// which puts such a toast in the action center without a popup.
        /// </summary>
        public void Show(ToastNotification notification)
        {
            var name = string.IsNullOrEmpty(notification.Tag)
                ? $"{DateTime.UtcNow.Ticks}-{Interlocked.Increment(ref _sequence)}"
                : $"{notification.Group}-{notification.Tag}";
            Shell.Write("Toasts", name, notification.Content);
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() => new ToastNotifier();
    }

    public sealed class TileNotification
    {
        public TileNotification(XmlDocument content) => Content = content;

        public XmlDocument Content { get; }
    }

    public sealed class TileUpdater
    {
        private readonly string _tileId;

        internal TileUpdater(string tileId) => _tileId = tileId;

        public void Update(TileNotification notification) => Shell.Write("Tiles", _tileId, notification.Content);
    }

    public static class TileUpdateManager
    {
        public static TileUpdater CreateTileUpdaterForApplication() => new TileUpdater("App");

        public static TileUpdater CreateTileUpdaterForSecondaryTile(string tileId) => new TileUpdater(tileId);
    }

    internal static class Shell
    {
        internal static void Write(string kind, string name, XmlDocument content)
        {
            var folder = Path.Combine(ApplicationData.RootPath, "Shell", kind);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".xml"), content.GetXml());
        }
    }
}
