// Stand-in for the Unity engine's WWW: a real HTTP request through one shared HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        /// <summary>
        /// Requests that take longer than ten seconds fail here; Unity's WWW has no such timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static readonly List<WWW> inFlight = new List<WWW>();
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        Task task;
        volatile bool done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();


        // GET when postData is null. Content-Type and Content-Length go on the content, the rest go on the request.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage req;
            try
            {
                req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        {
                            if (req.Content != null) req.Content.Headers.ContentLength = long.Parse(h.Value);
                        }
                        else if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (req.Content == null) continue;
                            req.Content.Headers.Remove("Content-Type");
                            req.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                        }
                        else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            }
            catch (Exception ex) { m_Error = ex.Message; done = true; return; }
            lock (inFlight) inFlight.Add(this);
            task = Task.Run(() => Send(req));
        }

        async Task Send(HttpRequestMessage req)
        {
            try
            {
                using var resp = await client.SendAsync(req, cts.Token);
                var body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                var h = new Dictionary<string, string>();
                h["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                foreach (var p in resp.Headers.Concat(resp.Content.Headers)) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
                m_Headers = h;
                m_Bytes = body;
                if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception ex) { m_Error = cts.IsCancellationRequested ? "Aborted" : ex.Message; }
            finally
            {
                req.Dispose();
                done = true;
                lock (inFlight) inFlight.Remove(this);
            }
        }

        public string url { get; }
        public bool isDone => done;
        public byte[] bytes => done ? m_Bytes : new byte[0];
        /// <summary>
        /// The body is always decoded as UTF-8, whatever charset the response names; Unity's WWW
        /// uses a charset given in Content-Type.
        /// </summary>
        public string text => done ? Encoding.UTF8.GetString(m_Bytes) : "";
        public string error => done ? m_Error : null;
        public Dictionary<string, string> responseHeaders => done ? m_Headers : new Dictionary<string, string>();

        // Cancels the request if it is still in flight.
        public void Dispose() { if (!done) cts.Cancel(); }

        internal static Task[] Pending() { lock (inFlight) return inFlight.Select(w => w.task).Where(t => t != null).ToArray(); }
    }
}
