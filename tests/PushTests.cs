using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using BackgroundTasks.Push;
using Common.Setting;
using LINE.Network.Session;
using Newtonsoft.Json;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using Xunit;

public class PushTests : TestEnvironment
{
    private readonly TalkServer _server;

    public PushTests() => _server = SignInWithTalkServer();

    private static Task Push(long revision, string key, string display, bool silent = false, long timestamp = -1)
    {
        FreshProcess();
        return new BackgroundTaskInstance(new RawNotification(JsonConvert.SerializeObject(new
        {
            OpRevision = revision, LocalizationTemplateKey = key, IsSilent = silent, Display = display, SenderName = "Bob", ChatId = "u2",
            Timestamp = timestamp < 0 ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : timestamp,
        }))).RunAsync(new PushBackgroundTask());
    }

    private static string[] Texts(string toast) => XElement.Parse(toast).Descendants("text").Select(t => t.Value).ToArray();

    private static string Argument(string toast, int action) =>
        Encoding.UTF8.GetString(Convert.FromBase64String((string)XElement.Parse(toast).Descendants("action").ElementAt(action).Attribute("arguments")));

    [Fact]
    public async Task MessagePushPollsStoresAndToastsEachReceivedMessage()
    {
        _server.Send("u2", "u1", "one");
        _server.Send("u1", "u2", "two");
        _server.Send("u2", "u1", "three");

        // The three sends are revisions 1 to 3, and the push names revision 3, so all three must
        // be fetched.
        await Push(3, "MS", "three");

        Assert.Equal(new[] { "m1", "m2", "m3" }, ChatRows().Select(h => h.ServerId));
        Assert.Equal(new[] { "one", "three" }, Toasts.Select(t => Texts(t)[1]));
        // The reply action of the newest toast names chat u2 and message m3, the one it answers.
        Assert.Equal("{\"name\":\"reply\",\"m\":\"u2\",\"i\":\"m3\"}", Argument(Toasts[1], 0));
        Assert.Equal(3, SessionManager.Instance.LastRevision);
        Assert.Equal(3, SessionManager.Instance.BackgroundTaskLastRevision);
    }

    [Fact]
    public async Task PushesAtOrBelowTheStoredRevisionOrSilentShowNothing()
    {
        // A push at the stored revision 5 is old and shows nothing, but its revision is still
        // recorded.
        SessionManager.Instance.LastRevision = 5;
        await Push(5, "MS", "old");
        Assert.Equal(5, CommonSettings.Instance.LastPushOpRevision);

        _server.Send("u2", "u1", "quiet");
        // The revision is reset so the silent push at 1 is new: its message is stored, giving the
        // single row, yet no toast appears.
        SessionManager.Instance.LastRevision = 0;
        await Push(1, "MS", "quiet", silent: true);

        Assert.Single(ChatRows());
        Assert.Empty(Toasts);
    }

    [Fact]
    public async Task GroupInvitationShowsTheGroupAndTheInvitation()
    {
        await Push(1, "GI", "Friends", timestamp: 0);

        Assert.Equal(new[] { "Bob [Friends]", "invited you to a group." }, Texts(Toasts.Single()));
    }

    [Fact]
    public async Task CallToastOffersIgnoreAndItsCancelReplacesIt()
    {
        await Push(1, "CA", "Incoming call", timestamp: 0);
        var call = Toasts.Single();
        Assert.Equal(new[] { "Bob", "Incoming call" }, Texts(call));
        Assert.Equal("{\"name\":\"callIgnore\"}", Argument(call, 0));

        // Call toasts carry a tag, and the stub names a tagged toast by group and tag, so the
        // cancel push overwrites the call toast and Single holds.
        await Push(2, "CC", "Missed call", timestamp: 0);
        Assert.Equal(new[] { "Bob", "Missed call" }, Texts(Toasts.Single()));
    }

    [Fact]
    public async Task WithoutPollingTheFallbackToastAndTilesAreShown()
    {
        // With the server stopped polling fails, so the toast must come from the push payload
        // alone.
        _server.Stop();
        await Push(1, "MS", "hello");
        // Turning off message previews for u1 makes the second toast show a generic text in place
        // of "secret".
        IsolatedStorageUtility.SetValue("u1.NotificationShowMessage", false);
        await Push(2, "MS", "secret");

        Assert.Equal(new[] { "Bob", "hello", "Bob", "You have a new message." }, Toasts.SelectMany(Texts));
        // The app tile is App.xml; u2.xml is the secondary tile for chat u2.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(AppData, "Shell", "Tiles", "App.xml")));
        Assert.Contains("You have a new message.", System.IO.File.ReadAllText(System.IO.Path.Combine(AppData, "Shell", "Tiles", "u2.xml")));
    }
}
