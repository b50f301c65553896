using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BackgroundTasks.Helper;
using Common.Setting;
using LINE.Log;
using LINE.Model;
using TalkBizModule.Database;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test its own app-data folder and the log lines written during it, and a fresh start for each
/// task, as the OS runs each in a process of its own.
/// </summary>
public abstract class TestEnvironment : IDisposable
{
    private static readonly List<string> Lines = new();
    private TalkServer _server;

    static TestEnvironment() => CommonLogger.AddLogger(new LineCapture());

    protected TestEnvironment()
    {
        AppData = Path.Combine(Path.GetTempPath(), "apptests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(AppData);
        Environment.SetEnvironmentVariable("APP_DATA_DIR", AppData);
        lock (Lines) Lines.Clear();
        FreshProcess();
    }

    protected string AppData { get; }

    protected static List<string> LogLines
    {
        get { lock (Lines) return new List<string>(Lines); }
    }

    /// <summary>The toasts the shell was given, oldest first.</summary>
    protected List<string> Toasts
    {
        get
        {
            var folder = Path.Combine(AppData, "Shell", "Toasts");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText).ToList() : new List<string>();
        }
    }

    public virtual void Dispose() => _server?.Stop();

    protected static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected static void FreshProcess()
    {
        BackgroundProjectHelper2.Instance.DbInitialized = false;
        LineDB.Instance.Close();
        ChatDB.Instance.Close();
    }

    /// <summary>
    /// Starts the stand-in talk server with users u1 (token t1) and u2 (token t2), points the app at it and signs
    /// in u1: credentials, and a profile row holding authKey.
    /// </summary>
    protected TalkServer SignInWithTalkServer(string authKey = "t1")
    {
        var port = FreePort();
        _server = new TalkServer(port, new Dictionary<string, string> { ["u1"] = "t1", ["u2"] = "t2" });
        _server.Start();
        CommonSettings.Instance.BackgroundTalkServerHost = "http://127.0.0.1:" + port;
        IsolatedStorageUtility.SetValue("Credentials", new Dictionary<string, string> { ["mid"] = "u1", ["authToken"] = "t1", ["encryptedIdentity"] = "id1" });
        Assert.True(BackgroundProjectHelper2.Instance.InitializeDatabase());
        LineDB.Instance.Connection().InsertAsync(new Profile { Mid = "u1", AuthKey = authKey }).Wait();
        FreshProcess();
        return _server;
    }

    /// <summary>The signed-in user's chat rows, oldest first.</summary>
    protected static List<ChatHistory> ChatRows()
    {
        FreshProcess();
        Assert.True(BackgroundProjectHelper2.Instance.InitializeDatabase());
        return ChatDB.Instance.Connection().Table<ChatHistory>().OrderBy(h => h.Id).ToListAsync().Result;
    }

    private sealed class LineCapture : ILogger
    {
        public void Write(LogLevel level, string message)
        {
            lock (Lines) Lines.Add(message);
        }
    }
}
