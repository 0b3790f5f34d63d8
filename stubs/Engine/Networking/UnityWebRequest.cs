// Stand-in of UnityEngine.Networking over HttpClient. Nothing leaves this machine: a request goes out only when its
// URL is on loopback or is mapped there by the address map (DALDEZO_ADDRESS_MAP="https://from/=http://127.0.0.1:port/;...",
// or AddressMap.Map from the host); any other address fails as a network error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class AddressMap
    {
        static readonly Dictionary<string, string> map = new Dictionary<string, string>();

        static AddressMap()
        {
            var env = Environment.GetEnvironmentVariable("DALDEZO_ADDRESS_MAP");
            if (string.IsNullOrEmpty(env)) return;
            foreach (var pair in env.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                if (i > 0) Map(pair.Substring(0, i), pair.Substring(i + 1));
            }
        }

        public static void Map(string from, string to) { lock (map) map[from] = to; }

        /// <summary>The URL to fetch, or null when it would leave this machine.</summary>
        public static string Resolve(string url)
        {
            lock (map)
                foreach (var p in map.OrderByDescending(p => p.Key.Length))
                    if (url.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase)) return p.Value + url.Substring(p.Key.Length);
            if (url.StartsWith("file://")) return url;
            return Uri.TryCreate(url, UriKind.Absolute, out var u) && u.IsLoopback ? url : null;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received;
        public byte[] data => received;
        public string text => received == null ? null : Encoding.UTF8.GetString(received);
        public bool isDone { get; internal set; }
        internal virtual void Complete() { }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public Texture2D texture => tex ??= LoadTexture();
        Texture2D LoadTexture() { var t = new Texture2D(1, 1); t.LoadImage(received); return t; }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string uri;
        AudioClip clip;
        public bool compressed { get; set; }
        public bool streamAudio { get; set; }
        /// <summary>
        /// AudioType, compressed and streamAudio have no effect here; the format comes from the
        /// URL's file extension (.ogg if there is none), while Unity decodes by the AudioType
        /// given.
        /// </summary>
        public DownloadHandlerAudioClip(string uri, AudioType type) { this.uri = uri; }
        public AudioClip audioClip => clip ??= Decode();

        AudioClip Decode()
        {
            if (received == null || received.Length == 0) return null;
            var ext = Path.GetExtension(new Uri(uri, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(uri).AbsolutePath : uri);
            var tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(ext) ? ".ogg" : ext));
            File.WriteAllBytes(tmp, received);
            try { return AudioClip.FromFile(tmp); }
            finally { File.Delete(tmp); }
        }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        /// <summary>
        /// DataProcessingError is never set in this stub; Unity uses it when received data, such as
        /// an image, cannot be processed.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient http = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>
        /// Here 0 gives a five-minute limit (see Send); in Unity 0 means no timeout.
        /// </summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Jumps from 0 to 1 here; Unity reports fractional progress while the body downloads.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);

        public UnityWebRequest() { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Post(string url, WWWForm form)
        {
            var r = new UnityWebRequest(url, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data) { contentType = form.contentType });
            return r;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the named header of the response.
        /// </summary>
        public string GetResponseHeader(string name) => null;

        /// <summary>
        /// A second call sends the request again here; Unity does not allow a request to be sent
        /// twice.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(() => Send()).ContinueWith(_ => PlayerLoop.Post(() =>
            {
                isDone = true;
                if (downloadHandler != null) downloadHandler.isDone = true;
                op.isDone = true;
            }));
            return op;
        }

        async Task Send()
        {
            var target = AddressMap.Resolve(url);
            if (target == null) { Fail(Result.ConnectionError, "Cannot resolve destination host"); return; }
            try
            {
                if (target.StartsWith("file://"))
                {
                    Receive(200, File.ReadAllBytes(new Uri(target).LocalPath));
                    return;
                }
                using var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target);
                if (uploadHandler != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    var ct = headers.TryGetValue("Content-Type", out var h) ? h : uploadHandler.contentType;
                    if (!string.IsNullOrEmpty(ct)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                foreach (var p in headers.Where(p => p.Key != "Content-Type")) msg.Headers.TryAddWithoutValidation(p.Key, p.Value);
                using var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromMinutes(5));
                using var resp = await http.SendAsync(msg, cts.Token);
                Receive((long)resp.StatusCode, await resp.Content.ReadAsByteArrayAsync());
            }
            catch (TaskCanceledException) { Fail(Result.ConnectionError, "Request timeout"); }
            catch (Exception e) { Fail(Result.ConnectionError, e.GetBaseException().Message); }
        }

        void Receive(long code, byte[] body)
        {
            responseCode = code;
            if (downloadHandler != null) downloadHandler.received = body;
            if (code >= 400) Fail(Result.ProtocolError, $"HTTP/1.1 {code}");
            else result = Result.Success;
        }

        void Fail(Result r, string message)
        {
            result = r;
            error = message;
        }

        /// <summary>
        /// Empty here, so the request still runs to completion, whereas Unity's Abort cancels it.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        /// <summary>
        /// nonReadable is ignored; in Unity true keeps the texture's pixels out of CPU-readable
        /// memory.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly string boundary = "----DaldeZo" + Guid.NewGuid().ToString("N");
        readonly MemoryStream body = new MemoryStream();

        /// <summary>
        /// Always multipart here, even with text fields only; Unity's WWWForm uses
        /// application/x-www-form-urlencoded unless binary data was added.
        /// </summary>
        public string contentType => "multipart/form-data; boundary=" + boundary;

        void Part(string headers, byte[] content)
        {
            var head = Encoding.UTF8.GetBytes($"--{boundary}\r\n{headers}\r\n\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
        }

        public void AddField(string fieldName, string value) => Part($"Content-Disposition: form-data; name=\"{fieldName}\"", Encoding.UTF8.GetBytes(value ?? ""));
        public void AddField(string fieldName, int value) => AddField(fieldName, value.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = "application/octet-stream") =>
            Part($"Content-Disposition: form-data; name=\"{fieldName}\"; filename=\"{fileName}\"\r\nContent-Type: {mimeType}", contents ?? Array.Empty<byte>());

        public byte[] data
        {
            get
            {
                var end = Encoding.UTF8.GetBytes($"--{boundary}--\r\n");
                return body.ToArray().Concat(end).ToArray();
            }
        }
    }
}
