using System.Runtime.Serialization;
using Common;
using Common.Helper;

namespace BackgroundTasks.Push
{
    [DataContract]
    internal sealed class PushResult2 : IPushResultClass
    {
        /// <summary>
        /// A Timestamp of zero or less counts as unset and gives an empty string.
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
}
