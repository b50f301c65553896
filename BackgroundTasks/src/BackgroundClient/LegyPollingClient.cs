/*
 * Wraps a polling client around a dedicated HTTP client so a background task can fetch a batch of
 * operations starting at a given revision. The constructor builds the HTTP client first and hands
 * it to the polling client. Dispose closes the polling client and drops all three references.
 */
using Thrift.Service;
using System;
using System.Collections.Generic;
using LINE.Network.Client;
using LINE.Command.Client;

namespace BackgroundTasks.BackgroundClient
{
    class LegyPollingClient : IDisposable
    {
        /// <summary>
        /// Used as both the connect timeout and the read timeout of the HTTP client.
        /// </summary>
        private const int NETWORK_TIMEOUT = 10000;
        private LINE.Network.Client.CommonHttpClient _Client;
        private LINE.Command.Client.PollingClient _PollingClient;
        private LINE.Network.Client.SpdyClientLayer _ClientLayer = SpdyClientLayer.GetInstance(SpdyClientType.NORMAL);
        
        public LegyPollingClient()
        {
            _Client = CreateHttpClient();
            _PollingClient = new LINE.Command.Client.PollingClient(_Client, true);
            _ClientLayer = SpdyClientLayer.GetInstance(SpdyClientType.NORMAL);
        }

        public IList<Operation> GetOpertaions(long startRevision, int count)
        {
            return _PollingClient.NormalFetchOps(startRevision, count);
        }

        public void Dispose()
        {
            // After Dispose every field is null, so a later GetOpertaions call or a second Dispose
            // throws NullReferenceException.
            _PollingClient.Close(false);
            _PollingClient = null;
            _ClientLayer = null;
            _Client = null;
        }

        private LINE.Network.Client.CommonHttpClient CreateHttpClient()
        {
            var httpClient = CommonHttpClient.CreateHttpClient("BGPOLLING", SpdyClientType.NORMAL);
            httpClient.IsUseHeaderCache = false;
            httpClient.KeepAlive = false;
            httpClient.ConnectTimeout = NETWORK_TIMEOUT;
            httpClient.ReadTimeout = NETWORK_TIMEOUT;

            return httpClient;
        }
    }
}
