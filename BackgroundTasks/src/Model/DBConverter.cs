/*
 * Turns a sent or received message operation into a ChatHistory entry, choosing the chat it
 * belongs to and marking it as sent or unread.
 */
using LINE.Model;
using System;
using Thrift.Service;

namespace BackgroundTasks.Model
{
    static class DBConverter
    {
        public static ChatHistory ToChatHistory(Operation op)
        {
            Thrift.Service.Message m = op.Message;
            bool isSentout = op.Type == OpType.SEND_MESSAGE;
            string chatId = m.To;

            // For a one-to-one message the chat is keyed by the other party: the recipient when
            // sending, the sender otherwise.
            if (m.ToType == MIDType.USER)
            {
                // login user is recepient and sender
                chatId = isSentout ? m.To : m.From;
            }

            ChatHistory ch = new ChatHistory(chatId, m, isSentout ? HistoryStatus.SENT : HistoryStatus.UNREAD, false)
            {
                ToType = m.ToType
            };
            return ch;
        }
    }
}
