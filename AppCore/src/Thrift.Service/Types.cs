/*
 * Data carried by the messaging service: an Operation pairs a revision and a sent-or-received type
 * with a Message, which names the sender, the recipient and the recipient's kind, and holds the
 * text and times.
 */
namespace Thrift.Service
{
    public enum OpType { SEND_MESSAGE, RECEIVE_MESSAGE }

    public enum MIDType { USER, ROOM, GROUP }

    public enum ErrorCode { INTERNAL_ERROR, ILLEGAL_ARGUMENT, AUTH_FAILURE }

    public sealed class Message
    {
        public string Id { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public MIDType ToType { get; set; }
        /// <summary>Milliseconds since 1970 UTC.</summary>
        public long CreatedTime { get; set; }
        public long DeliveredTime { get; set; }
        public string Text { get; set; }
    }

    public sealed class Operation
    {
        public long Revision { get; set; }
        public OpType Type { get; set; }
        public Message Message { get; set; }
    }
}
