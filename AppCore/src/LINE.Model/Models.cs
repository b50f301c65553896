/*
 * Defines the SQLite row types for the profile, contacts, groups and chat messages, plus a factory
 * for outgoing texts. A ChatHistory is built in one of two ways. From a server Message, it copies
 * the id, sender and text, and converts the Java-millisecond times to local time. Through
 * ChatHistoryFactory, it is a text the signed-in user is sending, with no server id yet and status
 * SENDING.
 */
using System;
using Common.Helper;
using LINE.Network.Session;
using SQLite;
using Thrift.Service;

namespace LINE.Model
{
    /// <summary>The signed-in user's profile row.</summary>
    public sealed class Profile
    {
        [PrimaryKey]
        public string Mid { get; set; }
        public string AuthKey { get; set; }
    }

    public sealed class Contact
    {
        [PrimaryKey]
        public string Mid { get; set; }
        public string DisplayName { get; set; }
        public string PicturePath { get; set; }
    }

    public sealed class Group
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string PicturePath { get; set; }
    }

    public sealed class Chat
    {
        public string Id { get; set; }
    }

    public enum HistoryStatus { SENDING, SENT, UNREAD }

    /// <summary>A message of a chat as stored in ChatDB.</summary>
    public sealed class ChatHistory
    {
        public ChatHistory()
        {
        }

        /// <summary>
        /// ToType is not set here, so it keeps the default value of MIDType.
        /// </summary>
        public ChatHistory(string chatId, Message message, HistoryStatus status, bool isE2EE)
        {
            ChatId = chatId;
            ServerId = message.Id;
            From = message.From;
            Text = message.Text;
            Status = status;
            IsE2EE = isE2EE;
            // A zero timestamp becomes the 1970 Unix epoch shown in local time, not
            // DateTime.MinValue.
            CreatedTime = DateUtility.ToDateTime(message.CreatedTime);
            DeliveredTime = DateUtility.ToDateTime(message.DeliveredTime);
        }

        /// <summary>
        /// Local key only. ServerId carries the server's message id, and a row built by
        /// ChatHistoryFactory leaves it null.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string ChatId { get; set; }
        [Indexed]
        public string ServerId { get; set; }
        public string From { get; set; }
        public MIDType ToType { get; set; }
        public string Text { get; set; }
        public HistoryStatus Status { get; set; }
        public bool IsE2EE { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime DeliveredTime { get; set; }
    }

    public static class ChatHistoryFactory
    {
        /// <summary>A text the signed-in user is sending to the chat.</summary>
        public static ChatHistory Create(Chat chat, string text) => new ChatHistory
        {
            ChatId = chat.Id,
            From = SessionManager.Instance.Mid,
            Text = text,
            Status = HistoryStatus.SENDING,
            CreatedTime = DateTime.Now,
        };
    }
}
