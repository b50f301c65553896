using System;
using System.Collections.Generic;
using LINE.Network.Client;
using Thrift.Service;

namespace LINE.Command.Client
{
    public sealed class PollingClient
    {
        private CommonHttpClient _client;

        public PollingClient(CommonHttpClient client, bool isBackground) => _client = client;

        /// <summary>The signed-in user's operations above revision, at most count; throws on a server error.</summary>
        public IList<Operation> NormalFetchOps(long revision, int count)
        {
            var response = _client.CallAsync<List<Operation>>("fetchOperations", new { revision, count }).GetAwaiter().GetResult();
            if (response.HasError)
            {
                throw new InvalidOperationException("fetchOperations failed: " + response.ServerErrorCode);
            }
            return (List<Operation>)response.ResultData;
        }

        /// <summary>closeTransport also closes the connections of the client's layer.</summary>
        public void Close(bool closeTransport)
        {
            if (closeTransport)
            {
                SpdyClientLayer.GetInstance(_client.Type).CloseTrasporter(true, false);
            }
            _client = null;
        }
    }
}
