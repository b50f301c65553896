// Stand-in for the host (Windows Runtime): Windows.Web.Http, handing on to System.Net.Http.
using System;
using System.Net;
using System.Threading.Tasks;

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

    public sealed class HttpResponseMessage
    {
        private readonly System.Net.Http.HttpResponseMessage _response;

        internal HttpResponseMessage(System.Net.Http.HttpResponseMessage response) => _response = response;

        public HttpStatusCode StatusCode => _response.StatusCode;

        public HttpResponseMessage EnsureSuccessStatusCode()
        {
            _response.EnsureSuccessStatusCode();
            return this;
        }
    }

    public sealed class HttpClient
    {
        private readonly System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();

        public async Task<HttpResponseMessage> PostAsync(Uri uri, IHttpContent content) =>
            new HttpResponseMessage(await _client.PostAsync(uri, new System.Net.Http.StringContent(((HttpStringContent)content).Content)));
    }
}
