/*
 * Runs the background tasks as the host would, through BackgroundTaskInstance: RunAsync for a task
 * that finishes, StartAsync for one that keeps a deferral until the instance is cancelled, with
 * trigger details passed in when a task needs them. Results are read from what the tasks leave
 * behind: a setting, a log file in the app-data folder, the captured log lines, replies on an
 * app-service connection and static fields of the call and connection managers. Through
 * TestEnvironment each test gets a new app-data folder and an emptied log capture, but static
 * fields such as IncomingCallManager.BackgroundTask are not reset there.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BackgroundTasks.Contacts;
using BackgroundTasks.Helper;
using BackgroundTasks.Toast;
using BackgroundTasks.VoIP;
using Common.Audio;
using Common.Setting;
using LINE.Pages;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Networking.Sockets;
using Xunit;

public class BackgroundTasksTests : TestEnvironment
{
    [Fact]
    public async Task ContactChangedSetsTheStoredFlagAndLogsToItsFile()
    {
        // The helper is a singleton that outlives earlier tests, so the flag is cleared to make
        // this run set its logger up again, as a new process would, which lets the log file below
        // appear under this test's folder.
        BackgroundProjectHelper2.Instance.LoggerInitialized = false;

        await new BackgroundTaskInstance().RunAsync(new ContactChangedBackgroundTask());

        Assert.True(CommonSettings.Instance.PhoneContactsChanged);
        Assert.Contains("Contact changed!!!", File.ReadAllText(Path.Combine(AppData, "LocalState", "Logs", "BG_CONTACT_CHANGED_TASK.log")));
    }

    [Fact]
    public async Task ToastActionLogsItsLine()
    {
        await new BackgroundTaskInstance().RunAsync(new ToastActionBackgroundTask());

        Assert.Contains("TapTest,Toast.ToastActionBackgroundTask Run", LogLines);
    }

    [Fact]
    public async Task CallDeferralIsHeldUntilTheInstanceIsCancelled()
    {
        var instance = new BackgroundTaskInstance();
        await instance.StartAsync(new CallDeferralTask());

        // A 200 ms wait that times out only shows the task is still held, so Cancel must then
        // complete the instance within a second.
        Assert.False(instance.WhenCompleted().Wait(200));
        instance.Cancel();
        Assert.True(instance.WhenCompleted().Wait(1000));
    }

    [Fact]
    public async Task AppServiceAnswersEachRequestOnItsConnection()
    {
        var connection = new AppServiceConnection();
        var task = new AppService();
        await new BackgroundTaskInstance(new AppServiceTriggerDetails(connection)).StartAsync(task);

        // Two rounds show the request handler stays attached after answering once; each reply must
        // arrive within 5 seconds.
        for (var i = 0; i < 2; i++)
        {
            var response = connection.SendMessageAsync(new ValueSet { ["n"] = i });
            Assert.True(response.Wait(5000));
            Assert.Equal("Hi from BG task", response.Result["REPLY"]);
        }
        // The task is expected to register itself with the call manager while it serves the
        // connection.
        Assert.Same(task, IncomingCallManager.BackgroundTask);
    }

    [Fact]
    public async Task AppServiceLogsOnlyTheFirstDatagram()
    {
        // Binding port 0 makes the OS pick a free UDP port, and the probe is closed so the
        // DatagramSocket can bind that same number.
        var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        probe.Close();
        var socket = new DatagramSocket();
        await socket.BindServiceNameAsync(port.ToString());
        var task = new AppService();
        var instance = new BackgroundTaskInstance(new SocketActivityTriggerDetails(new SocketActivityInformation(socket)));
        // RunAsync, not StartAsync: the socket trigger is expected to leave the receive handler
        // working after the task returns.
        await instance.RunAsync(task);

        using (var sender = new UdpClient())
        {
            for (var i = 0; i < 3; i++)
            {
                await sender.SendAsync(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                // The pause gives the handler time to log each datagram before the next one and
                // before the assertion, so three datagrams must yield exactly one line.
                Thread.Sleep(200);
            }
        }

        Assert.Single(LogLines, line => line == "TapTest,Problem. receive something");
        Assert.Same(task, IncomingCallManager.BackgroundTask);
    }

    [Fact]
    public async Task AppServiceTaskLendsTheConnectionToTheCallManagerUntilCancelled()
    {
        var connection = new AppServiceConnection();
        var instance = new BackgroundTaskInstance(new AppServiceTriggerDetails(connection));
        await instance.StartAsync(new AppServiceTask());

        // No wait is used, so StartAsync must have handed over the connection, and Cancel must
        // take it back and complete the instance before it returns.
        Assert.Same(connection, Manager.Connection);
        Assert.False(instance.WhenCompleted().IsCompleted);
        instance.Cancel();
        Assert.Null(Manager.Connection);
        Assert.True(instance.WhenCompleted().IsCompleted);
    }

    [Fact]
    public void HelperOpensNoDatabaseWithoutASignedInUser()
    {
        // Nothing has signed in within this fresh app-data folder, so there are no credentials to
        // open a database with.
        Assert.False(BackgroundProjectHelper2.Instance.InitializeDatabase());
    }

    [Fact]
    public void HelperStringsFallBackToEnglishThenToTheKey()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            // Under a French UI culture the title is expected in English, and a key no language
            // holds comes back as itself.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal("Login error", BackgroundProjectHelper2.Instance.GetXLTValue("PUSH_ALERT_ERROR_LOGIN_TITLE"));
            Assert.Equal("NO_SUCH_KEY", BackgroundProjectHelper2.Instance.GetXLTValue("NO_SUCH_KEY"));
        }
        finally
        {
            // CurrentUICulture is per thread, and the tests run one after another, so it is
            // restored for whatever runs next on this thread.
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
