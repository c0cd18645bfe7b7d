// Plain stand-in for the Unity engine's web requests (WWW and UnityWebRequest), written from what
// the scripts in src/ call. They make real requests: http:// through HttpClient, file:// from disk.
// A refused connection is a network error; an HTTP error status is an HTTP error.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>One request in flight and what came back.</summary>
    internal class WebFetch
    {
        /// <summary>
        /// Every request here gives up after 30 seconds, and the timeout then shows up as a network
        /// error. Unity's UnityWebRequest has no timeout by default.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        internal byte[] data = new byte[0];
        internal long code;
        internal string reason;
        internal string networkError;

        internal WebFetch(string url)
        {
            task = Run(url);
        }

        internal bool done { get { return task.IsCompleted; } }

        async Task Run(string url)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    data = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                using (var response = await client.GetAsync(url))
                {
                    code = (long)response.StatusCode;
                    reason = response.ReasonPhrase;
                    data = await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is TaskCanceledException || e is UriFormatException)
            {
                networkError = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
        }

        internal bool httpError { get { return code >= 400; } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch fetch;

        public WWW(string url)
        {
            this.url = url;
            fetch = new WebFetch(url);
        }

        public string url { get; }
        public bool isDone { get { return fetch.done; } }
        public override bool keepWaiting { get { return !fetch.done; } }

        public string error
        {
            get { return fetch.networkError ?? (fetch.httpError ? fetch.code + " " + fetch.reason : null); }
        }

        public byte[] bytes { get { return fetch.data; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(fetch.data); } }

        /// <summary>The downloaded image as a new texture; null when the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                return tex.LoadImage(fetch.data) ? tex : null;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal WebFetch fetch;

        public byte[] data { get { return fetch?.data; } }
        public string text { get { return fetch == null ? null : System.Text.Encoding.UTF8.GetString(fetch.data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal WebFetch fetch;

        public override bool isDone { get { return fetch.done; } }
    }

    public class UnityWebRequest : IDisposable
    {
        WebFetch fetch;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isModifiable { get { return fetch == null; } }
        public bool isDone { get { return fetch != null && fetch.done; } }
        public bool isNetworkError { get { return isDone && fetch.networkError != null; } }
        public bool isHttpError { get { return isDone && fetch.httpError; } }
        public long responseCode { get { return isDone ? fetch.code : 0; } }

        public string error
        {
            get
            {
                if (!isDone)
                {
                    return null;
                }
                return fetch.networkError ?? (fetch.httpError ? "HTTP/1.1 " + fetch.code + " " + fetch.reason : null);
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            fetch = new WebFetch(url);
            downloadHandler.fetch = fetch;
            return new UnityWebRequestAsyncOperation { fetch = fetch };
        }

        /// <summary>
        /// This does nothing here, whereas in Unity Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
