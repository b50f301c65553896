/*
 * Data-contract push payload holding a Unix timestamp in milliseconds.
 */
using LINE.Log;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Windows.Foundation;
using Windows.Networking.PushNotifications;

namespace BackgroundTasks.Push
{
    [DataContract]
    public sealed partial class PushResult
    {
        [DataMember]
        public long UnixTimeMillis { get; set; }

        public string GetCreatedTime(string format)
        {
            // Example: 0 gives the Unix epoch moved into the device's local time zone, then
            // formatted with the caller's pattern.
            DateTime dateTime = DateTimeOffset.FromUnixTimeMilliseconds(UnixTimeMillis).ToLocalTime().DateTime;
            return dateTime.ToString(format);
        }
    }
}
