// Stand-in of the app's backend server: the HTTP side on 127.0.0.1, the file store and the request log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Stubs.Backend
{
    public sealed partial class BackendServer : IDisposable
    {
        /// <summary>One API request and the answer it got.</summary>
        public sealed class Call
        {
            public string Cmd;
            public string Token;
            public JsonNode Request;
            public JsonNode Response;
        }

        private sealed class Refusal : Exception
        {
            public readonly int Code;

            public Refusal(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        private sealed class Req
        {
            public JsonObject Header;
            public JsonObject Body;
            public string Token;
        }

        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        private readonly object gate = new object();
        private readonly List<Call> calls = new List<Call>();
        private HttpListener listener;
        private string dataDirectory;

        public int Port { get; private set; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>A copy of every API call answered so far, oldest first.</summary>
        public List<Call> Calls
        {
            get
            {
                lock (gate)
                {
                    return new List<Call>(calls);
                }
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 (port 0 picks a free one). Data (courses.json, files/) is read from
        /// dataDirectory, by default the folder of Backend.dll, where the build copies it. With a stateFile the
        /// server's state is read from it at start and written to it after every command.
        /// </summary>
        public static BackendServer Start(int port = 0, string dataDirectory = null, string stateFile = null)
        {
            var server = new BackendServer();
            string assemblyDirectory = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
            server.dataDirectory = dataDirectory ?? (string.IsNullOrEmpty(assemblyDirectory) ? AppContext.BaseDirectory : assemblyDirectory);
            server.LoadData(Path.Combine(server.dataDirectory, "courses.json"));
            server.stateFile = stateFile;
            server.LoadState();
            for (int attempt = 0; ; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"http://127.0.0.1:{chosen}/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    candidate.Close();
                    continue;
                }
                server.listener = candidate;
                server.Port = chosen;
                break;
            }
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            if (listener != null && listener.IsListening)
            {
                listener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
                bool read = request.HttpMethod == "GET" || request.HttpMethod == "HEAD";
                if (path.StartsWith("api/v1/") && request.HttpMethod == "POST")
                {
                    string json;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        json = reader.ReadToEnd();
                    }
                    string answer = Handle(path.Substring("api/v1/".Length), request.Headers["VelsaTec-Token"], json);
                    Reply(response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer), false);
                }
                else if (path.StartsWith("files/") && read)
                {
                    string root = Path.GetFullPath(Path.Combine(dataDirectory, "files"));
                    string file = Path.GetFullPath(Path.Combine(root, path.Substring("files/".Length)));
                    if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file))
                    {
                        Reply(response, 200, ContentType(file), File.ReadAllBytes(file), request.HttpMethod == "HEAD");
                    }
                    else
                    {
                        Reply(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"), false);
                    }
                }
                else
                {
                    Reply(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"), false);
                }
            }
            catch (Exception e)
            {
                try
                {
                    Reply(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message), false);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string type, byte[] data, bool headOnly)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = data.Length;
            if (!headOnly)
            {
                response.OutputStream.Write(data, 0, data.Length);
            }
            response.Close();
        }

        private static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".json": return "application/json";
                case ".txt": return "text/plain";
                case ".ogg": return "audio/ogg";
                case ".mp4": return "video/mp4";
                default: return "application/octet-stream";
            }
        }

        /// <summary>Answers one command the way the HTTP side does; the JSON envelope in, the JSON envelope out.</summary>
        public string Handle(string cmd, string token, string json)
        {
            JsonNode request = null;
            JsonObject answer;
            try
            {
                request = JsonNode.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json, null, ReadOptions);
                var req = new Req
                {
                    Header = request?["header"] as JsonObject ?? new JsonObject(),
                    Body = request?["body"] as JsonObject ?? new JsonObject(),
                    Token = string.IsNullOrEmpty(token) ? null : token
                };
                lock (gate)
                {
                    answer = Envelope(0, "", Dispatch(cmd, req));
                    SaveState();
                }
            }
            catch (Refusal refusal)
            {
                answer = Envelope(refusal.Code, refusal.Message, null);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                answer = Envelope(400, "请求格式错误: " + e.Message, null);
            }
            lock (gate)
            {
                calls.Add(new Call { Cmd = cmd, Token = token, Request = request?.DeepClone(), Response = answer.DeepClone() });
            }
            return answer.ToJsonString(WriteOptions);
        }

        private static JsonObject Envelope(int code, string message, JsonNode data)
        {
            return new JsonObject { ["code"] = code, ["message"] = message, ["data"] = data };
        }

        private static long Long(JsonNode node, string key)
        {
            if (node is JsonObject obj && obj[key] is JsonValue value)
            {
                switch (value.GetValueKind())
                {
                    case JsonValueKind.Number:
                        return value.TryGetValue(out long whole) ? whole : (long)value.GetValue<double>();
                    case JsonValueKind.String:
                        return double.TryParse(value.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? (long)parsed : 0;
                    case JsonValueKind.True:
                        return 1;
                }
            }
            return 0;
        }

        private static int Int(JsonNode node, string key)
        {
            return (int)Long(node, key);
        }

        private static string Str(JsonNode node, string key)
        {
            if (node is JsonObject obj && obj[key] is JsonValue value)
            {
                return value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
            }
            return null;
        }

        /// <summary>The array under key, created empty when it is missing.</summary>
        private static JsonArray Children(JsonObject parent, string key)
        {
            if (!(parent[key] is JsonArray array))
            {
                array = new JsonArray();
                parent[key] = array;
            }
            return array;
        }
    }
}
