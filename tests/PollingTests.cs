using System;
using System.Linq;
using System.Threading.Tasks;
using BackgroundTasks.Polling;
using Common.Setting;
using LINE.Model;
using LINE.Network.Session;
using TalkBizModule.Database;
using Windows.ApplicationModel.Background;
using Xunit;

#pragma warning disable CS0618 // the polling task is deprecated, and still runs

public class PollingTests : TestEnvironment
{
    private readonly TalkServer _server;

    public PollingTests() => _server = SignInWithTalkServer();

    [Fact]
    public async Task PollingStoresEachMessageOnceWithItsChatAndStatus()
    {
        _server.Send("u2", "u1", "hello");
        _server.Send("u1", "u2", "hi back");

        await new BackgroundTaskInstance().RunAsync(new PollingBackgroundTask());
        // Two sends made two operations, so the revision is 2; setting it back to 0 and closing
        // the databases makes the second run fetch the same operations again, and each must still
        // appear only once.
        Assert.Equal(2, SessionManager.Instance.LastRevision);
        SessionManager.Instance.LastRevision = 0;
        FreshProcess();
        await new BackgroundTaskInstance().RunAsync(new PollingBackgroundTask());

        // Both messages land in chat u2, the other party: "hello" from u2 is m1, received and
        // UNREAD; "hi back" from u1 is m2, SENT.
        Assert.Equal(new[] { ("u2", "m1", HistoryStatus.UNREAD), ("u2", "m2", HistoryStatus.SENT) }, ChatRows().Select(h => (h.ChatId, h.ServerId, h.Status)));
        Assert.Equal(2, SessionManager.Instance.LastRevision);
    }

    [Fact]
    public async Task PollingSkipsWhileThePushTaskIsAtWork()
    {
        _server.Send("u2", "u1", "hello");
        // A fresh timestamp here stands for a push run in progress, so polling must neither open
        // the chat database nor move the revision.
        IsolatedStorageUtility.SetValue("PushBackgroundRunning", DateTime.Now);

        await new BackgroundTaskInstance().RunAsync(new PollingBackgroundTask());

        Assert.Null(ChatDB.Instance.Connection());
        Assert.Equal(0, SessionManager.Instance.LastRevision);
    }
}
