using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using BackgroundTasks.Toast;
using Common.Setting;
using LINE.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;
using Xunit;

public class ToastReplyTests : TestEnvironment
{
    private TalkServer _server;

    private static Task Reply(object argument, string text)
    {
        FreshProcess();
        var input = new ValueSet();
        if (text != null)
        {
            input["message"] = text;
        }
        var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(argument)));
        return new BackgroundTaskInstance(new ToastNotificationActionTriggerDetail(base64, input)).RunAsync(new ToastBackgroundTask());
    }

    /// <summary>The texts of the messages that u2 has received, fetched as u2 does.</summary>
    private string[] ReceivedByU2()
    {
        var client = new WebClient();
        client.Headers["X-Access-Token"] = "t2";
        // Revision 0 with count 50 asks for everything from the start, up to 50 operations.
        var operations = JArray.Parse(client.UploadString(CommonSettings.Instance.BackgroundTalkServerHost + "/fetchOperations", "{\"revision\":0,\"count\":50}"));
        return operations.Where(op => (string)op["type"] == "RECEIVE_MESSAGE").Select(op => (string)op["message"]["text"]).ToArray();
    }

    [Fact]
    public async Task ReplyIsSentStoredAsSentAndMarksTheChatRead()
    {
        _server = SignInWithTalkServer();

        // The reply answers message m9 in chat u2.
        await Reply(new { name = "reply", m = "u2", i = "m9" }, "on my way");

        Assert.Equal(new[] { "on my way" }, ReceivedByU2());
        var row = ChatRows().Single();
        // The row keeps the id the server gave the new message, m1, not the m9 being answered.
        Assert.Equal(("u2", "m1", HistoryStatus.SENT), (row.ChatId, row.ServerId, row.Status));
        // The answered message m9 is what gets marked read, under the key "u1 u2".
        Assert.Equal("m9", _server.ReadMarks["u1 u2"]);
    }

    [Fact]
    public async Task IgnoredCallsAndIncompleteRepliesSendNothing()
    {
        _server = SignInWithTalkServer();

        // In order: a call ignore, a blank name, no chat, no message id, no text; only the first
        // has an effect, setting IsCallIgnored.
        await Reply(new { name = "callIgnore" }, null);
        await Reply(new { name = " ", m = "u2", i = "m1" }, "x");
        await Reply(new { name = "reply", i = "m1" }, "x");
        await Reply(new { name = "reply", m = "u2" }, "x");
        await Reply(new { name = "reply", m = "u2", i = "m1" }, null);

        Assert.True(CommonSettings.IsCallIgnored);
        Assert.Empty(ReceivedByU2());
        Assert.Empty(_server.ReadMarks);
    }

    [Fact]
    public async Task LongRepliesAreCutTo10000Characters()
    {
        _server = SignInWithTalkServer();

        // 10500 characters in, and only the first 10000 may reach u2.
        await Reply(new { name = "reply", m = "u2", i = "m1" }, new string('a', 10500));

        Assert.Equal(10000, ReceivedByU2().Single().Length);
    }

    [Fact]
    public async Task AWrongTokenShowsTheLoginErrorToast()
    {
        // The profile row holds "wrong" while the server knows u1 by t1, so the server refuses the
        // send.
        _server = SignInWithTalkServer(authKey: "wrong");

        await Reply(new { name = "reply", m = "u2", i = "m1" }, "hello");

        Assert.Empty(ReceivedByU2());
        // The toast is expected in English here, from the helper's string resources.
        Assert.Equal(new[] { "Login error", "Your session has expired. Log in again." }, XElement.Parse(Toasts.Single()).Descendants("text").Select(t => t.Value));
    }
}
