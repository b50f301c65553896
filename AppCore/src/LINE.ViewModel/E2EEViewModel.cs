// Stand-in for the app's end-to-end sealing, which needs the key server: messages are built and sent
// unsealed, so no error is one that a resend can mend.
using System;
using System.Threading.Tasks;
using LINE.IsolatedStorage;
using LINE.Model;
using Thrift.Service;

namespace LINE.ViewModel
{
    public sealed class E2EEViewModel
    {
        public Task<Message> EncryptE2EEMessageAsync(ChatHistory history, bool forceE2EE, UserSettings settings) =>
            Task.FromResult(new Message { From = history.From, To = history.ChatId, ToType = history.ToType, Text = history.Text });

        /// <summary>Item1: the error was a sealing error and was handled; Item2: a resend can help.</summary>
        public Task<Tuple<bool, bool>> HandleE2EEErrorCode(ChatHistory history, ErrorCode errorCode, UserSettings settings, bool canRetry) =>
            Task.FromResult(Tuple.Create(false, false));
    }
}
