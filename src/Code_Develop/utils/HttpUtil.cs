/*
 * Sends an asynchronous HTTP GET and hands the trimmed response body, with a caller-chosen flag,
 * to a callback. DoGetRequest builds the request and starts BeginGetResponse with a WrapedData
 * holding the request, callback and flag. RequestCallback later ends the request and reads the
 * body. It may run off Unity's main thread, and so may the callback it invokes.
 */
using System;
using System.Net;
using System.IO;

/// <summary>
/// 网页通讯助手
/// </summary>
public static class HttpUtil
{
    /// <summary>
    /// Async state carried from DoGetRequest to RequestCallback.
    /// </summary>
    internal class WrapedData
    {
        internal HttpWebRequest request;
        internal Action<string, int> func;
        internal int flag;
    }

    static void RequestCallback(IAsyncResult ar)
    {
        if (ar == null)
        {
            return;
        }

        WrapedData data = (WrapedData)ar.AsyncState;
        if (data == null || data.request == null || data.func == null)
        {
            return;
        }
        // Any failure, including HTTP error statuses that EndGetResponse throws, is only logged,
        // and the callback is not invoked.
        try
        {
            using (HttpWebResponse response = (HttpWebResponse)data.request.EndGetResponse(ar))
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var ret = reader.ReadToEnd().Trim();
                    UnityEngine.Debug.LogError("Get Response:" + ret);
                    data.func(ret,data.flag);
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning("RequestCallback : " + ex);
        }
    }
    /// <summary>
    /// An empty url or null callback returns at once; timeout is in milliseconds, so 10000 is 10
    /// seconds.
    /// </summary>
    public static void DoGetRequest(string url, Action<string,int> callback ,int flag=0, Int32 timeout = 10000)
    {
        if (string.IsNullOrEmpty(url) || callback==null)
        {
            return;
        }
        UnityEngine.Debug.LogError("DoGetRequest:" + url);
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:19.0) Gecko/20100101 Firefox/19.0";
            request.Timeout = timeout;
            request.Headers[HttpRequestHeader.CacheControl] = "no-cache";
            request.Headers[HttpRequestHeader.Pragma] = "no-cache";
            // A null proxy makes a direct connection with no proxy lookup.
            request.Proxy = null;
            var wrap = new WrapedData();
            wrap.request = request;
            wrap.func = callback;
            wrap.flag = flag;

            request.BeginGetResponse(new AsyncCallback(RequestCallback), wrap);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning("DoGetRequest : " + ex);
        }
    }
}
