// Stand-in for Unity's WWW: a real HTTP request (HttpClient; GET, or POST with data); the URL's host goes through EngineHost.HostMap.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        internal static int sPending;
        static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) : this(url, null, null) { }

        // With post data: a POST carrying it and the given headers (Content-Type goes on the body).
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Interlocked.Increment(ref sPending);
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, EngineHost.MapUrl(url));
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Task.Run(async () =>
            {
                try
                {
                    using (request)
                    using (HttpResponseMessage r = await sClient.SendAsync(request))
                    {
                        m_Bytes = await r.Content.ReadAsByteArrayAsync();
                        if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                catch (Exception e) { m_Error = e.InnerException != null ? e.InnerException.Message : e.Message; }
                finally { m_Done = true; Interlocked.Decrement(ref sPending); }
            });
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Done; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF') : ""; } }
        public void Dispose() { }

        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    }
}
