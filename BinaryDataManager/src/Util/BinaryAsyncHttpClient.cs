/*
 * Wraps one HttpClient for a single download. For each request, CreateRequest, SetHeaders and
 * SendRequest run in that order. GetResponse, GetStatusCode and getResponseHeader then read the
 * stored reply until the next send. A failed send becomes a reply with status 0 and an empty body,
 * so callers can branch on the status alone.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace BinaryDataManager.Util
{
    /// <summary>
    /// Implemented by NetworkTask, which calls onHttpResponse itself after each synchronous send.
    /// </summary>
    internal interface OnResponseCallback{
        void onHttpResponse();
    }

    public enum HttpResponseType{
        None,
        Text,
        Json,
        Document,
        RawData
    }

    /// <summary>
    /// The HTTP client of one download: builds a request, sends it synchronously and keeps the
    /// response. A status of 0 means the server could not be reached; ResponseMessage.ReasonPhrase
    /// then says why.
    /// </summary>
    internal class BinaryAsyncHttpClient : IDisposable
    {
        private HttpClient client = new HttpClient();
        private String blobId;
        private HttpRequestMessage request;
        private byte[] responseData = new byte[0];

        public HttpResponseMessage ResponseMessage { get; private set; }

        public BinaryAsyncHttpClient(String blobId)
        {
            this.blobId = blobId;
        }

        public void CreateRequest(String url, String requestMethod, Dictionary<String, Object> userData)
        {
            // The method name is upper-cased, so "get" becomes GET.
            request = new HttpRequestMessage(new HttpMethod(requestMethod.ToUpperInvariant()), url);
        }

        public void SetHeaders(Dictionary<String, String> headers)
        {
            foreach (KeyValuePair<String, String> header in headers)
            {
                // TryAddWithoutValidation skips value checks. It returns false for content headers
                // such as Content-Type, which are then left off the request.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        public void SendRequest()
        {
            // The previous reply is disposed before sending; its body has already been copied into
            // responseData.
            ResponseMessage?.Dispose();
            try
            {
                // Send blocks until the headers arrive, and .Result then blocks for the body, so
                // the whole call is synchronous.
                ResponseMessage = client.Send(request);
                responseData = ResponseMessage.Content.ReadAsByteArrayAsync().Result;
            }
            catch (System.Exception e)
            {
                // Line breaks in the message become spaces, so the reason stays on one log line.
                ResponseMessage = new HttpResponseMessage(0) { ReasonPhrase = (e.GetBaseException().Message).Replace('\r', ' ').Replace('\n', ' ') };
                responseData = new byte[0];
            }
        }

        public byte[] GetResponse() => responseData;

        /// <summary>
        /// Also 0 before any send.
        /// </summary>
        public int GetStatusCode() => ResponseMessage == null ? 0 : (int)ResponseMessage.StatusCode;

        /// <summary>
        /// The named response or content header, its values joined by commas; null when absent.
        /// </summary>
        public String getResponseHeader(String name)
        {
            IEnumerable<String> values;
            // Response headers are tried first, then content headers, where Content-Range and
            // Content-Type are found.
            if (ResponseMessage != null && (ResponseMessage.Headers.TryGetValues(name, out values) || ResponseMessage.Content.Headers.TryGetValues(name, out values)))
            {
                return String.Join(",", values);
            }
            return null;
        }

        public void Dispose()
        {
            ResponseMessage?.Dispose();
            client.Dispose();
        }
    }
}
