/*
 * Holds the settings of one job in private fields, each read and written through a getter and
 * setter pair that does no checking. A new Job therefore starts with null strings and
 * dictionaries, false for the download flag and 0 for the timeout until a caller sets them.
 */
using System;
using System.Collections.Generic;

namespace BinaryUtil
{
    /// <summary>
    /// One upload, delete or download job handed in by the script layer.
    /// </summary>
    public class Job
    {
        private String url;
        private String blobid;
        private String imageColumnName;
        private String reqState;
        private bool isDownload;
        private int networkTimeout;
        /// <summary>
        /// The setter keeps the dictionary it is given, not a copy, so later changes the caller
        /// makes to it show through getHeaders.
        /// </summary>
        private Dictionary<String, String> headers;
        /// <summary>
        /// Kept by reference like the headers; its values can be of any type, so a reader must cast
        /// each one.
        /// </summary>
        private Dictionary<String, Object> payload;

        public String getUrl() => url;
        public void setUrl(String url) => this.url = url;

        public String getBlobid() => blobid;
        public void setBlobid(String blobid) => this.blobid = blobid;

        public String getImageColumnName() => imageColumnName;
        public void setImageColumnName(String imageColumnName) => this.imageColumnName = imageColumnName;

        public String getReqState() => reqState;
        public void setReqState(String reqState) => this.reqState = reqState;

        public bool getIsDownload() => isDownload;
        public void setIsDownload(bool isDownload) => this.isDownload = isDownload;

        public int getNetworkTimeout() => networkTimeout;
        public void setNetworkTimeout(int networkTimeout) => this.networkTimeout = networkTimeout;

        public Dictionary<String, String> getHeaders() => headers;
        public void setHeaders(Dictionary<String, String> headers) => this.headers = headers;

        public Dictionary<String, Object> getPayload() => payload;
        public void setPayload(Dictionary<String, Object> payload) => this.payload = payload;
    }
}
