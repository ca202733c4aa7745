/*
 * Posts a payload as a plain string body to NetworkPersistorUtils.URL with the ClaimsToken header,
 * through one shared HttpClient, and reports the result to the caller's callback. Success calls
 * back with true and null. Any failure logs the response body or the exception message and calls
 * back with false and the payload, so the caller gets the payload back.
 */
using System.Net.Http;
using IxsaRix.Constants;
using IxsaRix.LogUtils;
using System;

namespace IxsaRix.NetworkPersistor
{
    class NetworkService : iNetworkService
    {
        private static NetworkService instance;

        /// <summary>
        /// One HttpClient is shared; each send carries its own headers.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();

        internal delegate void CallBack(bool success, string payload);

        /// <summary>
        /// Created on the first call and then reused.
        /// </summary>
        internal static NetworkService getInstance()
        {
            if (instance == null)
            {
                instance = new NetworkService();
            }
            return instance;
        }

        public async void SendAsync(String payload, CallBack callBack)
        {
            // With no URL, the send is dropped after a console line and the callback is never
            // called.
            if (string.IsNullOrEmpty(NetworkPersistorUtils.URL))
            {
                LoggerUtils.log("Error: NetworkPersistor URL is not set");
                return;
            }
            HttpResponseMessage httpResponse = null;
            try
            {
                try
                {
                    // The header is set on this request, so the current ClaimsToken is always the
                    // one sent and concurrent sends do not touch each other's headers.
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, NetworkPersistorUtils.URL) { Content = new StringContent(payload) };
                    request.Headers.Add(LoggerConstants.LORDEVEL_FABRIC_AUTHORIZATION_HEADER, NetworkPersistorUtils.ClaimsToken);
                    httpResponse = await httpClient.SendAsync(request);

                    // A non-success status throws here, so the catch below runs with a response
                    // whose body it can read.
                    httpResponse.EnsureSuccessStatusCode();
                    LoggerUtils.log("Network Logger: Request sent Successfully");
                    callBack(true, null);

                }
                catch (Exception ex)
                {
                    string payloadResponse = "";
                    if (httpResponse != null)
                    {
                        payloadResponse = await httpResponse.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        payloadResponse = ex.Message;
                    }
                    LoggerUtils.log("Network Logger: Response failure : " + payloadResponse);
                    callBack(false, payload);
                }
            }
            finally
            {
                // Disposed on both outcomes, after the catch has read the body.
                if (httpResponse != null)
                {
                    httpResponse.Dispose();
                }
            }
        }
    }
}
