// Stand-in for the remote payment service the plugin talks to: the WebSocket endpoint
// /restaurantEntryPoint (Basic auth RESTO_ID:SECRET_KEY), the signed gzip POSTs on /callback/...,
// and the auto-update files under /ext/api/restaurant/plugin-info.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace PaymentService
{
    public class Received
    {
        public string Kind; // "socket" | "http"
        public string Path; // request path for "http", null for "socket"
        public string Json;
        public bool SignatureOk; // "http" only
    }

    public class PaymentServiceServer : IDisposable
    {
        public const string SocketPath = "/restaurantEntryPoint";
        public const string PluginInfoPath = "/ext/api/restaurant/plugin-info";
        private const string ZipName = "Resto.Front.Api.qualaTec.zip";
        private const string Md5Name = "md5_sum";

        private readonly HttpServer server;
        private readonly string secretKey;
        private readonly string updateFolder;
        private readonly string expectedAuth;
        private readonly List<Received> received = new List<Received>();

        public PaymentServiceServer(int port, string restoId, string secretKey, string updateFolder)
        {
            this.secretKey = secretKey;
            this.updateFolder = updateFolder;
            expectedAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(restoId + ":" + secretKey));
            server = new HttpServer(IPAddress.Loopback, port);
            server.AddWebSocketService<EntryPoint>(SocketPath, b => b.Owner = this);
            server.OnPost += OnPost;
            server.OnGet += OnGet;
        }

        public bool IsConnected
        {
            get { return server.WebSocketServices[SocketPath].Sessions.Count > 0; }
        }

        public void Start()
        {
            server.Start();
        }

        public void Send(string json)
        {
            server.WebSocketServices[SocketPath].Sessions.Broadcast(json);
        }

        public Received WaitFor(Func<Received, bool> match, int timeoutMs)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (received)
            {
                while (true)
                {
                    var found = received.Find(r => match(r));
                    var left = deadline - DateTime.UtcNow;
                    if (found != null || left <= TimeSpan.Zero)
                    {
                        return found;
                    }
                    Monitor.Wait(received, left);
                }
            }
        }

        public void Dispose()
        {
            server.Stop();
        }

        private void Record(Received r)
        {
            lock (received)
            {
                received.Add(r);
                Console.WriteLine(r.Kind == "socket"
                    ? "socket message: " + r.Json
                    : "callback " + r.Path + " signature " + (r.SignatureOk ? "ok" : "BAD") + ": " + r.Json);
                Monitor.PulseAll(received);
            }
        }

        private void OnPost(object sender, HttpRequestEventArgs e)
        {
            var path = e.Request.Url.AbsolutePath;
            var body = new MemoryStream();
            using (var gzip = new GZipStream(e.Request.InputStream, CompressionMode.Decompress))
            {
                gzip.CopyTo(body);
            }
            var raw = body.ToArray();
            var signature = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)).ComputeHash(raw));
            Record(new Received
            {
                Kind = "http", Path = path, Json = Encoding.UTF8.GetString(raw),
                SignatureOk = signature == e.Request.Headers["signature"]
            });
            Reply(e.Response, 200, "application/json", Encoding.UTF8.GetBytes("{}"));
        }

        // plugin-info answers {"result": <application.json>}; the files lie beside it at
        // plugin-info/<pluginVersion>/Resto.Front.Api.qualaTec.zip and .../md5_sum.
        private void OnGet(object sender, HttpRequestEventArgs e)
        {
            var path = e.Request.Url.AbsolutePath;
            Console.WriteLine("GET " + path);
            var info = updateFolder == null ? null : File.ReadAllText(Path.Combine(updateFolder, "application.json"));
            if (path == PluginInfoPath)
            {
                Reply(e.Response, info == null ? 404 : 200, "application/json",
                    Encoding.UTF8.GetBytes("{\"result\":" + (info ?? "null") + "}"));
                return;
            }
            var parts = path.StartsWith(PluginInfoPath + "/") ? path.Substring(PluginInfoPath.Length + 1).Split('/') : new string[0];
            if (info != null && parts.Length == 2 && parts[0] == JObject.Parse(info)["pluginVersion"]?.ToString()
                && (parts[1] == ZipName || parts[1] == Md5Name))
            {
                Reply(e.Response, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(updateFolder, parts[1])));
                return;
            }
            Reply(e.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
        }

        private static void Reply(WebSocketSharp.Net.HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private class EntryPoint : WebSocketBehavior
        {
            public PaymentServiceServer Owner;

            public EntryPoint()
            {
                // Called during the handshake with Context already set; false rejects the
                // connection. Used to check Basic auth on the socket alone (callbacks are signed).
                OriginValidator = origin =>
                {
                    var ok = Context.Headers["Authorization"] == Owner.expectedAuth;
                    if (!ok)
                    {
                        Console.WriteLine("socket rejected: wrong credentials");
                    }
                    return ok;
                };
            }

            protected override void OnOpen()
            {
                Console.WriteLine("socket connected");
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Owner.Record(new Received { Kind = "socket", Json = e.Data });
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Console.WriteLine("socket closed");
            }
        }
    }
}
