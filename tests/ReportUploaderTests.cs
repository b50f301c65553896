/*
 * Runs ReportUploader over report files placed in TempState/nelo under the test's app-data folder.
 * An HttpListener on a free port serves as the collector: Serve records each posted body and picks
 * the status from it. Tests then check which bodies were posted and which files remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Nelo;
using Windows.ApplicationModel.Background;
using Xunit;

/// <summary>Reaches the uploader's fixed address through a proxy that is the test's collector.</summary>
public class ReportUploaderTests : TestEnvironment
{
    private readonly HttpListener _collector = new();
    private readonly List<string> _bodies = new();
    private readonly string _folder;

    public ReportUploaderTests()
    {
        var port = FreePort();
        // The wildcard host matches requests that arrive through the proxy still addressed to the
        // uploader's own host.
        _collector.Prefixes.Add("http://*:" + port + "/");
        _collector.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port + "/");
        Task.Run(Serve);
        _folder = Path.Combine(AppData, "TempState", "nelo");
    }

    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("http_proxy", null);
        _collector.Close();
    }

    /// <summary>Answers 200, but 202 for a body "accepted" and 500 for a body "fail".</summary>
    private void Serve()
    {
        while (_collector.IsListening)
        {
            var context = _collector.GetContext();
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // Serve runs on a pool thread, so the list is locked while adding.
            lock (_bodies) _bodies.Add(body);
            context.Response.StatusCode = body == "accepted" ? 202 : body == "fail" ? 500 : 200;
            context.Response.Close();
        }
    }

    private void WriteReports(params string[] bodies)
    {
        Directory.CreateDirectory(_folder);
        for (var i = 0; i < bodies.Length; i++)
        {
            // Two-digit names keep ordinal order equal to write order, so an eleventh report
            // becomes report10 and sorts last.
            File.WriteAllText(Path.Combine(_folder, $"report{i:D2}.txt"), bodies[i]);
        }
    }

    [Fact]
    public async Task BackgroundRunPostsEachReportAndEmptiesTheFolder()
    {
        // The whitespace-only report is expected not to be posted, yet its file must still go.
        WriteReports("first", "  \n", "second");

        await new BackgroundTaskInstance().RunAsync(new ReportUploader());

        Assert.Equal(new[] { "first", "second" }, _bodies);
        Assert.Empty(Directory.GetFiles(_folder));
    }

    [Fact]
    public async Task OnlyReportsAnswered200AreDeletedAndTenAreHandledARun()
    {
        // Eleven files: report00 "accepted" gets 202 and report01 "fail" 500, so both stay; "late"
        // is eleventh in order, is never posted and stays; the other eight get 200 and go.
        WriteReports("accepted", "fail", "a", "b", "c", "d", "e", "f", "g", "h", "late");

        // Called directly rather than through a background instance, to show the run limit also
        // holds there.
        await new ReportUploader().RunAsync().AsTask();

        Assert.Equal(10, _bodies.Count);
        Assert.Equal(new[] { "report00.txt", "report01.txt", "report10.txt" }, Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public async Task NoFolderDoesNothing()
    {
        // The nelo folder is never created here, so nothing is posted.
        await new ReportUploader().RunAsync().AsTask();

        Assert.Empty(_bodies);
    }
}
