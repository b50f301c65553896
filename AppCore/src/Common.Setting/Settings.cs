using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace Common.Setting
{
    /// <summary>The app's persisted settings: the local settings of the app-data folder.</summary>
    public static class IsolatedStorageUtility
    {
        private static PropertySet Values => ApplicationData.Current.LocalSettings.Values;

        public static bool HasValue(string key) => Values.ContainsKey(key);

        /// <summary>The stored value as T, or defaultValue (default of T when that is null) when none is stored.</summary>
        public static T GetValue<T>(string key, object defaultValue)
        {
            var value = Values[key];
            if (value == null)
            {
                return defaultValue is T fallback ? fallback : default;
            }
            return value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
        }

        public static void SetValue(string key, object value) => Values[key] = value;
    }

    public sealed class CommonSettings
    {
        public static CommonSettings Instance { get; } = new CommonSettings();

        public bool PhoneContactsChanged
        {
            get => IsolatedStorageUtility.GetValue<bool>(nameof(PhoneContactsChanged), false);
            set => IsolatedStorageUtility.SetValue(nameof(PhoneContactsChanged), value);
        }

        public long LastPushOpRevision
        {
            get => IsolatedStorageUtility.GetValue<long>(nameof(LastPushOpRevision), 0L);
            set => IsolatedStorageUtility.SetValue(nameof(LastPushOpRevision), value);
        }

        /// <summary>The talk server that background tasks use instead of the default one.</summary>
        public string BackgroundTalkServerHost
        {
            get => IsolatedStorageUtility.GetValue<string>(nameof(BackgroundTalkServerHost), null);
            set => IsolatedStorageUtility.SetValue(nameof(BackgroundTalkServerHost), value);
        }

        public static bool IsCallIgnored
        {
            get => IsolatedStorageUtility.GetValue<bool>(nameof(IsCallIgnored), false);
            set => IsolatedStorageUtility.SetValue(nameof(IsCallIgnored), value);
        }
    }
}
