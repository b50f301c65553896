using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LINE.Log;
using LINE.Network.Connection;
using LINE.Network.Session;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Thrift.Model;
using Thrift.Service;

namespace LINE.Network.Client
{
    public enum SpdyClientType { NORMAL, LongPolling, Common }

    /// <summary>The connection to the talk server for one kind of client; one not initialised uses the host that ConnectionUrls names.</summary>
    public sealed class SpdyClientLayer
    {
        private static readonly Dictionary<SpdyClientType, SpdyClientLayer> Layers = new();
        private Uri _host;
        private int _maxConnections = 2;
        private HttpClient _transport;

        public static SpdyClientLayer GetInstance(SpdyClientType type)
        {
            lock (Layers)
            {
                if (!Layers.TryGetValue(type, out var layer))
                {
                    Layers[type] = layer = new SpdyClientLayer();
                }
                return layer;
            }
        }

        public Uri Host => _host ?? new Uri(ConnectionUrls.TALK_SERVER_HOST);

        internal HttpClient Transport => _transport ??= new HttpClient(new HttpClientHandler { MaxConnectionsPerServer = _maxConnections }) { Timeout = Timeout.InfiniteTimeSpan };

        public void InitWithConectionInfo(Uri host, int maxConnections)
        {
            _host = host;
            _maxConnections = maxConnections;
        }

        /// <summary>Closes the open connections; resetHost also forgets the host.</summary>
        public void CloseTrasporter(bool closeConnections, bool resetHost)
        {
            if (closeConnections)
            {
                _transport?.Dispose();
                _transport = null;
            }
            if (resetHost)
            {
                _host = null;
            }
        }
    }

    /// <summary>Calls the talk server: JSON POSTed to one path a call, with the session's access token in a header.</summary>
    public sealed class CommonHttpClient
    {
        private static readonly JsonSerializerSettings Json = new() { ContractResolver = new CamelCasePropertyNamesContractResolver(), Converters = { new StringEnumConverter() } };
        private readonly string _name;
        private string _cachedToken;

        private CommonHttpClient(string name, SpdyClientType type)
        {
            _name = name;
            Type = type;
        }

        internal SpdyClientType Type { get; }

        /// <summary>Keeps the access token of the first call instead of reading the session's for each call.</summary>
        public bool IsUseHeaderCache { get; set; } = true;
        public bool KeepAlive { get; set; } = true;
        /// <summary>Milliseconds; a call may take the connect and read timeouts together.</summary>
        public int ConnectTimeout { get; set; } = 30000;
        public int ReadTimeout { get; set; } = 30000;

        public static CommonHttpClient CreateHttpClient(string name, SpdyClientType type) => new(name, type);

        /// <summary>ResultData is the answer read as T; a server error gives SERVER_ERROR and the server's code.</summary>
        public async Task<ResponseData> CallAsync<T>(string path, object request)
        {
            var layer = SpdyClientLayer.GetInstance(Type);
            var token = IsUseHeaderCache ? _cachedToken ??= SessionManager.Instance.AuthKey : SessionManager.Instance.AuthKey;
            var message = new HttpRequestMessage(HttpMethod.Post, new Uri(layer.Host, path))
            {
                Content = new StringContent(JsonConvert.SerializeObject(request, Json), Encoding.UTF8, "application/json"),
            };
            message.Headers.Add("X-Access-Token", token ?? string.Empty);
            message.Headers.ConnectionClose = !KeepAlive;
            CommonLogger.Log.Trace($"[{_name}] {message.RequestUri}");
            using (var timeout = new CancellationTokenSource(ConnectTimeout + ReadTimeout))
            using (var response = await layer.Transport.SendAsync(message, timeout.Token))
            {
                var body = JToken.Parse(await response.Content.ReadAsStringAsync());
                if (response.IsSuccessStatusCode)
                {
                    return new ResponseData { ResultData = body.ToObject<T>() };
                }
                Enum.TryParse((string)body["code"], out ErrorCode code);
                return new ResponseData { ErrorCode = UserDefineErrorCode.SERVER_ERROR, ServerErrorCode = code };
            }
        }
    }
}
