namespace BinaryDataManager.Util
{
    /// <summary>
    /// Callback through which the task is told a response is ready.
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
}
