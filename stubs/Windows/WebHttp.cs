// Stand-in for the host (Windows Runtime): Windows.Web.Http, handing on to System.Net.Http.
using System;
using System.Net;
using System.Threading.Tasks;
using NetHttp = System.Net.Http;

namespace Windows.Web.Http
{
    public interface IHttpContent
    {
    }

    public sealed class HttpStringContent : IHttpContent
    {
        public HttpStringContent(string content) => Content = content;

        internal string Content { get; }
    }

    public sealed class HttpResponseMessage : IDisposable
    {
        private readonly NetHttp.HttpResponseMessage _response;

        internal HttpResponseMessage(NetHttp.HttpResponseMessage response) => _response = response;

        public HttpStatusCode StatusCode => _response.StatusCode;

        public HttpResponseMessage EnsureSuccessStatusCode()
        {
            _response.EnsureSuccessStatusCode();
            return this;
        }

        public void Dispose() => _response.Dispose();
    }

    public sealed class HttpClient : IDisposable
    {
        private readonly NetHttp.HttpClient _client = new NetHttp.HttpClient();

        /// <summary>
        /// Only HttpStringContent is accepted here; other content fails the cast, unlike
        /// Windows.Web.Http, which posts any IHttpContent.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(Uri uri, IHttpContent content) =>
            new HttpResponseMessage(await _client.PostAsync(uri, new NetHttp.StringContent(((HttpStringContent)content).Content)));

        public void Dispose() => _client.Dispose();
    }
}
