using System;
using System.Collections.Generic;
using System.IO;
using BackgroundTasks.Helper;
using LINE.Log;
using TalkBizModule.Database;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test its own app-data folder and the log lines written during it, and a fresh start for the
/// tasks, as each runs in a process of its own.
/// </summary>
public abstract class TestEnvironment
{
    private static readonly List<string> Lines = new();

    static TestEnvironment() => CommonLogger.AddLogger(new LineCapture());

    protected TestEnvironment()
    {
        AppData = Path.Combine(Path.GetTempPath(), "apptests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(AppData);
        Environment.SetEnvironmentVariable("APP_DATA_DIR", AppData);
        lock (Lines) Lines.Clear();
        BackgroundProjectHelper2.Instance.DbInitialized = false;
        LineDB.Instance.Close();
        ChatDB.Instance.Close();
    }

    protected string AppData { get; }

    protected static List<string> LogLines
    {
        get { lock (Lines) return new List<string>(Lines); }
    }

    private sealed class LineCapture : ILogger
    {
        public void Write(LogLevel level, string message)
        {
            lock (Lines) Lines.Add(message);
        }
    }
}
