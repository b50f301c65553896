/*
 * Wraps two talk-server calls. Each call builds a new CommonHttpClient of the Common type, so its
 * token cache starts empty and the access token is read from the session at that call. The seq
 * value goes to the server unchanged as part of the request.
 */
using System.Threading.Tasks;
using LINE.Network.Client;
using Newtonsoft.Json.Linq;
using Thrift.Model;
using Thrift.Service;

namespace LINE.Network.Commander
{
    public sealed class CompactCommander
    {
        public static CompactCommander Instance { get; } = new();

        /// <summary>ResultData is the message as the server stored it.</summary>
        public Task<ResponseData> SendCompactMessageAsync(int seq, Message message) =>
            CommonHttpClient.CreateHttpClient("COMPACT", SpdyClientType.Common).CallAsync<Message>("sendMessage", new { seq, message });
    }

    public sealed class TalkCommander
    {
        public static TalkCommander Instance { get; } = new();

        /// <summary>Marks the chat read up to lastMessageId.</summary>
        public Task<ResponseData> SendChatCheckedAsync(int seq, string chatId, string lastMessageId) =>
            CommonHttpClient.CreateHttpClient("TALK", SpdyClientType.Common).CallAsync<JToken>("sendChatChecked", new { seq, chatId, lastMessageId });
    }
}
