// Stand-in for the messaging server: JSON over HTTP POST on 127.0.0.1 and the port it is given, one
// path a call, the caller's access token in the X-Access-Token header; its users and their tokens
// come from the arguments (mid:token ...). A message sent by one user becomes that user's
// SEND_MESSAGE operation and the recipient's RECEIVE_MESSAGE operation, each at that user's next
// revision; fetchOperations returns a user's operations above a revision, at most the count asked;
// sendChatChecked records how far a user has read a chat. A wrong token answers AUTH_FAILURE. It
// prints each call it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class TalkServer
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly Dictionary<string, string> _midsByToken;
    private readonly Dictionary<string, List<JObject>> _operations;
    private int _messageCount;

    public TalkServer(int port, IDictionary<string, string> tokensByMid)
    {
        _midsByToken = tokensByMid.ToDictionary(user => user.Value, user => user.Key);
        _operations = tokensByMid.Keys.ToDictionary(mid => mid, mid => new List<JObject>());
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    /// <summary>"{mid} {chat id}": the id of the last message that the user has read in the chat.</summary>
    public Dictionary<string, string> ReadMarks { get; } = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: TalkServer <port> <mid>:<token> [<mid>:<token> ...]");
            return;
        }
        var server = new TalkServer(int.Parse(args[0]), args.Skip(1).Select(user => user.Split(':')).ToDictionary(user => user[0], user => user[1]));
        server.Start();
        Console.WriteLine("talk server listening on http://127.0.0.1:" + args[0]);
        Task.Delay(-1).Wait();
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(() =>
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("bad call: " + e.Message);
                    context.Response.Abort();
                }
            }
        });
    }

    public void Stop() => _listener.Close();

    /// <summary>Stores the message as the sender's and the recipient's operation; null when the recipient is unknown.</summary>
    public JObject Send(string from, string to, string text)
    {
        lock (_operations)
        {
            if (!_operations.ContainsKey(to))
            {
                return null;
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var message = new JObject { ["id"] = "m" + ++_messageCount, ["from"] = from, ["to"] = to, ["toType"] = "USER", ["createdTime"] = now, ["deliveredTime"] = now, ["text"] = text };
            Add(from, "SEND_MESSAGE", message);
            Add(to, "RECEIVE_MESSAGE", message);
            return message;
        }
    }

    private void Add(string mid, string type, JObject message) =>
        _operations[mid].Add(new JObject { ["revision"] = _operations[mid].Count + 1, ["type"] = type, ["message"] = message });

    private void Handle(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath.Trim('/');
        var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
        _midsByToken.TryGetValue(context.Request.Headers["X-Access-Token"] ?? string.Empty, out var mid);
        JToken result = mid == null ? Error("AUTH_FAILURE", "wrong access token") : Call(path, mid, request);
        context.Response.StatusCode = result is JObject error && error["code"] != null ? 400 : 200;
        Console.WriteLine($"{path} by {mid ?? "?"}: {request.ToString(Formatting.None)} -> {result.ToString(Formatting.None)}");
        var body = Encoding.UTF8.GetBytes(result.ToString(Formatting.None));
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private JToken Call(string path, string mid, JObject request)
    {
        switch (path)
        {
            case "fetchOperations":
                lock (_operations)
                {
                    return new JArray(_operations[mid].Where(op => (long)op["revision"] > (long)request["revision"]).Take((int)request["count"]));
                }
            case "sendMessage":
                return Send(mid, (string)request["message"]["to"], (string)request["message"]["text"]) ?? Error("ILLEGAL_ARGUMENT", "unknown recipient");
            case "sendChatChecked":
                lock (ReadMarks)
                {
                    ReadMarks[mid + " " + request["chatId"]] = (string)request["lastMessageId"];
                }
                return new JObject();
            default:
                return Error("ILLEGAL_ARGUMENT", "unknown call " + path);
        }
    }

    private static JObject Error(string code, string reason) => new JObject { ["code"] = code, ["reason"] = reason };
}
