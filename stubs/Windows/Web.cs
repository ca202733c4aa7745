// Stand-in for the Windows Runtime's Windows.Web and Windows.Web.Http (+ .Filters, .Headers):
// the HTTP client the job poster used, handed on to System.Net.Http. Only the members this
// product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Web.Http.Filters;
using Windows.Web.Http.Headers;

namespace Windows.Web
{
    public enum WebErrorStatus
    {
        Unknown = 0,
        ConnectionAborted = 3
    }

    public static class WebError
    {
        /// <summary>
        /// The errors here come from System.Net.Http, whose HRESULTs carry no web error status.
        /// </summary>
        public static WebErrorStatus GetStatus(int hresult) => WebErrorStatus.Unknown;
    }
}

namespace Windows.Web.Http.Headers
{
    /// <summary>
    /// Header names and values in the order they were added.
    /// </summary>
    public class HttpHeaderCollection
    {
        internal readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public bool TryAppendWithoutValidation(string name, string value)
        {
            entries.Add(new KeyValuePair<string, string>(name, value));
            return true;
        }

        public bool Remove(string name)
        {
            return entries.RemoveAll(entry => string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase)) > 0;
        }
    }
}

namespace Windows.Web.Http.Filters
{
    public interface IHttpFilter
    {
    }

    public class HttpBaseProtocolFilter : IHttpFilter
    {
        public bool AllowUI { get; set; } = true;
        public bool AllowAutoRedirect { get; set; } = true;
    }
}

namespace Windows.Web.Http
{
    public enum HttpStatusCode
    {
        None = 0,
        Ok = 200
    }

    public struct HttpProgress
    {
    }

    public class HttpMethod
    {
        public static readonly HttpMethod Get = new HttpMethod("GET");
        public static readonly HttpMethod Post = new HttpMethod("POST");

        internal readonly string Method;

        public HttpMethod(string method)
        {
            Method = method;
        }
    }

    public interface IHttpContent
    {
        HttpHeaderCollection Headers { get; }

        Task<string> ReadAsStringAsync();
    }

    /// <summary>
    /// Content held as bytes, with its own headers.
    /// </summary>
    public class HttpBufferContent : IHttpContent
    {
        internal readonly byte[] bytes;

        public HttpHeaderCollection Headers { get; } = new HttpHeaderCollection();

        internal HttpBufferContent(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public Task<string> ReadAsStringAsync() => Task.FromResult(Encoding.UTF8.GetString(bytes));
    }

    public class HttpFormUrlEncodedContent : HttpBufferContent
    {
        public HttpFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> content)
            : base(Encoding.UTF8.GetBytes(string.Join("&", content.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")))))
        {
            Headers.TryAppendWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
        }
    }

    public class HttpRequestMessage
    {
        public HttpMethod Method { get; }
        public Uri RequestUri { get; }
        public HttpHeaderCollection Headers { get; } = new HttpHeaderCollection();
        public IHttpContent Content { get; set; }

        public HttpRequestMessage(HttpMethod method, Uri uri)
        {
            Method = method;
            RequestUri = uri;
        }
    }

    public class HttpResponseMessage : IDisposable
    {
        public HttpStatusCode StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; }
        public IHttpContent Content { get; internal set; }
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        /// <summary>
        /// The response holds only its bytes, read in full when it came, so nothing is left open.
        /// </summary>
        public void Dispose() {}
    }

    /// <summary>
    /// An operation that starts when it is turned into a task.
    /// </summary>
    public class HttpOperation<TResult, TProgress>
    {
        internal readonly Func<CancellationToken, Task<TResult>> start;

        internal HttpOperation(Func<CancellationToken, Task<TResult>> start)
        {
            this.start = start;
        }
    }

    public static class HttpOperationExtensions
    {
        public static Task<TResult> AsTask<TResult, TProgress>(this HttpOperation<TResult, TProgress> operation, CancellationToken cancellationToken)
        {
            return operation.start(cancellationToken);
        }
    }

    public class HttpClient : IDisposable
    {
        private readonly System.Net.Http.HttpClient client;

        public HttpClient(IHttpFilter filter)
        {
            HttpBaseProtocolFilter protocolFilter = filter as HttpBaseProtocolFilter ?? new HttpBaseProtocolFilter();
            client = new System.Net.Http.HttpClient(new HttpClientHandler { AllowAutoRedirect = protocolFilter.AllowAutoRedirect });
        }

        public HttpOperation<HttpResponseMessage, HttpProgress> SendRequestAsync(HttpRequestMessage request)
        {
            return new HttpOperation<HttpResponseMessage, HttpProgress>(token => send(request, token));
        }

        private async Task<HttpResponseMessage> send(HttpRequestMessage request, CancellationToken token)
        {
            using (System.Net.Http.HttpRequestMessage message = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(request.Method.Method), request.RequestUri))
            {
                foreach (KeyValuePair<string, string> header in request.Headers.entries)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (request.Content is HttpBufferContent content)
                {
                    message.Content = new ByteArrayContent(content.bytes);
                    foreach (KeyValuePair<string, string> header in content.Headers.entries)
                    {
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (System.Net.Http.HttpResponseMessage response = await client.SendAsync(message, token))
                {
                    return new HttpResponseMessage
                    {
                        StatusCode = (HttpStatusCode)(int)response.StatusCode,
                        ReasonPhrase = response.ReasonPhrase,
                        Content = new HttpBufferContent(await response.Content.ReadAsByteArrayAsync(token))
                    };
                }
            }
        }

        public void Dispose() => client.Dispose();
    }
}
