/*
 * Holds the image paths, sender name and group name for a notification behind
 * INotificationInfoClass, and carries the same activation, marshaling and threading attributes as
 * the helper type.
 */
using System;
using Windows.Foundation.Metadata;

namespace BackgroundTasks.Helper
{
    [Version(0x01000000)]
    [Activatable( 0x01000000)]
    [MarshalingBehavior(MarshalingType.Agile)]
    [Threading(ThreadingModel.Both)]
    internal sealed partial class NotificationInfo : INotificationInfoClass
    {
        /// <summary>
        /// Sets all four strings to empty, so a new instance never returns null until a caller
        /// assigns null.
        /// </summary>
        public NotificationInfo()
        {
            this.RepresentativeImagePath = string.Empty;
            this.SenderName = string.Empty;
            this.SenderImagePath = string.Empty;
            this.GroupName = string.Empty;
        }

        public string RepresentativeImagePath { get; set; }
        public string SenderName { get; set; }
        public string SenderImagePath { get; set; }
        public string GroupName { get; set; }
    }

    internal interface INotificationInfoClass
    {
        string RepresentativeImagePath { get; set; }
        string SenderName { get; set; }
        string SenderImagePath { get; set; }
        string GroupName { get; set; }
    }
}
