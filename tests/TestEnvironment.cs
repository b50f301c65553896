using System;
using System.Collections.Generic;
using System.IO;
using LINE.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Gives each test its own app-data folder and the log lines written during it.</summary>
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
