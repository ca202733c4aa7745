/*
 * Process-wide static settings for the network persistor: the target URL and ClaimsToken used by
 * NetworkService, the cap that Archiver applies to its queue, and a stored HttpMessageHandler.
 */
using System.Net.Http;

namespace IxsaRix.NetworkPersistor
{

    class NetworkPersistorUtils
    {
        /// <summary>
        /// The cap is 110 payloads until MaxBufferSize is set.
        /// </summary>
        private static int maxBufferSize = 110;

        private static string url;

        private static HttpMessageHandler mockHandler = null;

        private static string _claimsToken = null; 

        internal static string URL { 
            get{ return url; } 
            set { url = value; } 
        }

        internal static int MaxBufferSize { 
            get { return maxBufferSize; } 
            set { maxBufferSize = value; } 
        }

        internal static HttpMessageHandler MockHandler { 
            get { return mockHandler; } 
            set { mockHandler = value; } 
        }

        internal static string ClaimsToken { 
            get { return _claimsToken; } 
            set { _claimsToken = value; } 
        }
    }
}
