/*
 * Holds the fields of a raw push's JSON payload, filled through the data-contract members, and
 * formats its millisecond timestamp for display.
 */
using System.Runtime.Serialization;
using Common;
using Common.Helper;

namespace BackgroundTasks.Push
{
    [DataContract]
    internal sealed class PushResult2 : IPushResultClass
    {
        /// <summary>
        /// Revision of the operation the push announces. It is compared with the stored revision to
        /// decide whether to fetch.
        /// </summary>
        [DataMember]
        public long OpRevision { get; set; }
        [DataMember]
        public string LocalizationTemplateKey { get; set; }
        [DataMember]
        public bool IsSilent { get; set; }
        [DataMember]
        public string Display { get; set; }
        [DataMember]
        public string SenderName { get; set; }
        [DataMember]
        public string ChatId { get; set; }
        /// <summary>Milliseconds since 1970 UTC.</summary>
        [DataMember]
        public long Timestamp { get; set; }

        /// <summary>
        /// Returns the timestamp converted by DateUtility and formatted, or an empty string when
        /// the timestamp is zero or negative.
        /// </summary>
        public string GetCreatedTime(string format)
        {
            if (this.Timestamp > 0)
            {
                return DateUtility.ConvertFromJavaDateTime(this.Timestamp).ToString(format);
            }
            return string.Empty;
        }
    }

    /// <summary>The raw push's content.</summary>
    internal interface IPushResultClass
    {
        long OpRevision { get; set; }
        string LocalizationTemplateKey { get; set; }
        bool IsSilent { get; set; }
        string Display { get; set; }
        string SenderName { get; set; }
        string ChatId { get; set; }
        long Timestamp { get; set; }
    }
}
