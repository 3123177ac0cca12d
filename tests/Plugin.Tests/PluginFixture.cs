using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using PaymentService;
using Resto.Front.Api.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>
    /// Starts the plugin the way the host does (stand-in host, then PluginUpdater) in a folder of
    /// its own, against an in-process payment service stand-in, and talks to it over the socket.
    /// </summary>
    public class PluginFixture : IDisposable
    {
        public const string RestoId = "resto-1";
        public const string SecretKey = "secret-key-1";
        public const string PluginFolder = "Plugins/Resto.Front.Api.qualaTec";

        public readonly string WorkDir;
        public readonly PaymentServiceServer Service;
        public readonly StandInHost Host;
        public readonly PluginUpdater.PluginUpdater Plugin;
        private readonly string previousDir = Directory.GetCurrentDirectory();
        private readonly HashSet<Received> taken = new HashSet<Received>();
        private int requestCounter;

        public PluginFixture() : this("OPEN_DB_ONLY=1")
        {
        }

        protected PluginFixture(params string[] extraProperties)
        {
            int port = FreePort();
            WorkDir = LayOut(port, extraProperties);
            Service = new PaymentServiceServer(port, RestoId, SecretKey, null);
            Service.Start();
            Host = StandInHost.Start(Path.Combine(AppContext.BaseDirectory, "restaurant.json"), Path.Combine(WorkDir, "logs"));
            Plugin = new PluginUpdater.PluginUpdater();
            // Commands are sent only once the plugin's side of the socket is open too.
            string log = Path.Combine(WorkDir, "logs", "plugin-Resto.Front.Api.qualaTec.log");
            WaitUntil(() => File.ReadAllText(log).Contains("connect to socket is sucessfull!"), 20000);
        }

        /// <summary>
        /// A new working folder holding the plugin folder as the build lays it out, with
        /// properties.txt pointing at the service on the given port; it becomes the current one.
        /// </summary>
        public static string LayOut(int port, params string[] extraProperties)
        {
            string workDir = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));
            CopyDirectory(Path.Combine(AppContext.BaseDirectory, PluginFolder), Path.Combine(workDir, PluginFolder));
            var properties = new List<string>
            {
                "SOCKET_URL=ws://127.0.0.1:" + port, "MONO_URL=http://127.0.0.1:" + port, "RESTO_ID=" + RestoId,
                "SECRET_KEY=" + SecretKey, "PLUGIN_USER=1111", "PATH_TO_LOGS=" + Path.Combine(workDir, "logs")
            };
            properties.AddRange(extraProperties);
            File.WriteAllLines(Path.Combine(workDir, PluginFolder, "properties.txt"), properties);
            Directory.CreateDirectory(Path.Combine(workDir, "logs"));
            Directory.SetCurrentDirectory(workDir);
            return workDir;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)));
            }
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "condition not met in time");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Sends a command with a new rID over the socket and returns that rID.
        /// </summary>
        public string Send(string operation, object payload = null)
        {
            var command = payload == null ? new JObject() : JObject.FromObject(payload);
            string requestId = "t-" + Interlocked.Increment(ref requestCounter);
            command["operation"] = operation;
            command["rID"] = requestId;
            Service.Send(command.ToString());
            return requestId;
        }

        /// <summary>
        /// Sends a command and returns the reply posted to /callback/&lt;operation&gt;.
        /// </summary>
        public JObject Ask(string operation, object payload = null)
        {
            string requestId = Send(operation, payload);
            Received reply = Next(r => r.Path == "/callback/" + operation && (string)JObject.Parse(r.Json)["rID"] == requestId);
            Assert.True(reply.SignatureOk);
            return JObject.Parse(reply.Json);
        }

        /// <summary>
        /// The next message received that matches and was not returned before.
        /// </summary>
        public Received Next(Func<Received, bool> match, int timeoutMs = 20000)
        {
            lock (taken)
            {
                Received received = Service.WaitFor(r => !taken.Contains(r) && match(r), timeoutMs);
                Assert.NotNull(received);
                taken.Add(received);
                return received;
            }
        }

        public virtual void Dispose()
        {
            Plugin.Dispose();
            Service.Dispose();
            Directory.SetCurrentDirectory(previousDir);
        }
    }

    [CollectionDefinition("plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
