using System.Collections.Generic;
using Common.Setting;

namespace LINE.IsolatedStorage
{
    /// <summary>The registration a phone keeps in its settings.</summary>
    public static class Registration
    {
        public static string ProfileMid => IsolatedStorageUtility.GetValue<string>("Registration.ProfileMid", null);

        public static string AuthToken => IsolatedStorageUtility.GetValue<string>("Registration.AuthToken", null);
    }

    /// <summary>A user's settings, kept in the local settings under "{mid}.{name}"; notifications are on unless turned off.</summary>
    public sealed class UserSettings
    {
        private readonly string _mid;

        public UserSettings(string mid) => _mid = mid;

        /// <summary>The databases found damaged.</summary>
        public List<string> CrashedDatabase => Get(nameof(CrashedDatabase), new List<string>());

        public bool NotificationGroupInvitation => Get(nameof(NotificationGroupInvitation), true);

        public bool NotificationTimeline => Get(nameof(NotificationTimeline), true);

        public bool NotificationSound => Get(nameof(NotificationSound), true);

        public bool NotificationShowMessage => Get(nameof(NotificationShowMessage), true);

        private T Get<T>(string name, T defaultValue) => IsolatedStorageUtility.GetValue<T>(_mid + "." + name, defaultValue);
    }
}
