/*
 * Collects the app's log lines and fans each one out. The Trace, Debug, Info and Error methods of
 * CommonLogger.Log pass the text and its level to one static Write, which prints it to standard
 * error and then hands it to every ILogger in a shared list. Loggers join through AddLogger, or
 * through Init, which adds a file logger that filters by a minimum level. The list is static, so
 * each logger added stays for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Storage;

namespace LINE.Log
{
    /// <summary>
    /// The order matters: FileLogger compares levels with &gt;=, so Trace is the lowest and Error
    /// the highest, and reordering would change which lines a file logger keeps.
    /// </summary>
    public enum LogLevel { Trace, Debug, Info, Error }

    public interface ILogger
    {
        void Write(LogLevel level, string message);
    }

    public static class DebugInfo
    {
        /// <summary>The lowest level that the task loggers write.</summary>
        public static LogLevel CommonLogConfigure => LogLevel.Trace;
    }

    /// <summary>
    /// The app's log: every line goes to standard error and to each logger that Init or AddLogger added.
    /// </summary>
    public sealed class CommonLogger
    {
        /// <summary>
        /// Locked on itself both when adding and when writing, so a logger added during a write
        /// waits until that write has reached every logger.
        /// </summary>
        private static readonly List<ILogger> Loggers = new();

        public static CommonLogger Log { get; } = new();

        public static void AddLogger(ILogger logger)
        {
            lock (Loggers)
            {
                Loggers.Add(logger);
            }
        }

        /// <summary>Adds a logger named by the task, writing to Logs/{name}.log in the local folder.</summary>
        public static void Init(LogLevel config, string name, string deviceName)
        {
            AddLogger(new FileLogger(config, name, deviceName));
        }

        public void Trace(string message) => Write(LogLevel.Trace, message);

        public void Debug(string message) => Write(LogLevel.Debug, message);

        public void Debug(string format, params object[] args) => Write(LogLevel.Debug, string.Format(format, args));

        public void Debug(Exception e) => Write(LogLevel.Debug, e.ToString());

        public void Info(string message) => Write(LogLevel.Info, message);

        public void Error(string message) => Write(LogLevel.Error, message);

        public void Error(Exception e) => Write(LogLevel.Error, e.ToString());

        /// <summary>
        /// Standard error gets every line whatever its level; only the loggers filter. Because each
        /// logger's Write runs inside the lock, one slow logger holds up every other thread that
        /// logs.
        /// </summary>
        private static void Write(LogLevel level, string message)
        {
            Console.Error.WriteLine("[" + level + "] " + message);
            lock (Loggers)
            {
                foreach (var logger in Loggers)
                {
                    logger.Write(level, message);
                }
            }
        }

        private sealed class FileLogger : ILogger
        {
            private readonly LogLevel _minimum;
            private readonly string _deviceName;
            private readonly string _path;

            public FileLogger(LogLevel minimum, string name, string deviceName)
            {
                _minimum = minimum;
                _deviceName = deviceName;
                // CreateDirectory does nothing when the Logs folder already exists, so building
                // several file loggers is fine.
                var folder = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Logs");
                Directory.CreateDirectory(folder);
                _path = Path.Combine(folder, name + ".log");
            }

            public void Write(LogLevel level, string message)
            {
                // For example, with a minimum of Debug a Trace line is dropped, while Debug, Info
                // and Error lines are appended.
                if (level >= _minimum)
                {
                    // Each call opens, appends to and closes the file, so no line waits in a
                    // buffer.
                    File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{_deviceName}] {message}{Environment.NewLine}");
                }
            }
        }
    }
}
