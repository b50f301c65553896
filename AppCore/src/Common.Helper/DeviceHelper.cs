using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Common.Setting;

namespace Common.Helper
{
    public static class DeviceHelper
    {
        /// <summary>This build runs in the desktop device family.</summary>
        public static bool IsPhone => false;

        public static string DeviceName => Environment.MachineName;

        /// <summary>An id made once for this device and kept in the local settings.</summary>
        public static string GetDeviceUniqueId()
        {
            if (!IsolatedStorageUtility.HasValue("DeviceUniqueId"))
            {
                IsolatedStorageUtility.SetValue("DeviceUniqueId", Guid.NewGuid().ToString("N"));
            }
            return IsolatedStorageUtility.GetValue<string>("DeviceUniqueId", null);
        }
    }

    /// <summary>The signed-in user's credentials (mid, authToken, encryptedIdentity), kept as one entry of the local settings.</summary>
    public static class CredentialsManager
    {
        private const string CredentialsKey = "Credentials";

        public static bool HasCredentials => IsolatedStorageUtility.HasValue(CredentialsKey);

        public static string GetCredentialsPasswordValue(string key)
        {
            var credentials = IsolatedStorageUtility.GetValue<Dictionary<string, string>>(CredentialsKey, null);
            return credentials != null && credentials.TryGetValue(key, out var value) ? value : null;
        }
    }

    public static class CultureUtility
    {
        public static string GetCurrentUICultureCode() => CultureInfo.CurrentUICulture.Name;
    }

    public static class DateUtility
    {
        /// <summary>Local time of a Java timestamp (milliseconds since 1970 UTC).</summary>
        public static DateTime ConvertFromJavaDateTime(long millis) => DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime;

        public static DateTime ToDateTime(long millis) => ConvertFromJavaDateTime(millis);
    }

    public static class JsonHelper
    {
        /// <summary>Reads the JSON into a new T through its data contract.</summary>
        public static void ToObject<T>(string json, ref T result)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                result = (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
