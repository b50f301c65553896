using System.Diagnostics;
using LINE.Log;

namespace AMPKit.WinPhone81.SystemLogger
{
    /// <summary>Writes the log to System.Diagnostics.Trace under the logger's name.</summary>
    public sealed class TraceLogger : ILogger
    {
        private readonly string _name;

        public TraceLogger(string name) => _name = name;

        public void Write(LogLevel level, string message) => Trace.WriteLine($"[{_name}] [{level}] {message}");
    }
}
