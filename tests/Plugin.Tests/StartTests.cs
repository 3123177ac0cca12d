/*
 * Tests plugin start-up and Dispose, each run in its own laid-out folder with its own
 * PaymentServiceServer and StandInHost, and with PluginUpdater constructed directly. Run keeps the
 * order: rewrite properties, start the service, start the host, construct the plugin, run the
 * checks, dispose the plugin, then run the after-dispose checks. Its finally block cleans up and
 * restores the working directory. FrameOnOpenRelay can sit between plugin and service to push a
 * text frame at the moment the socket opens. HostNotificationTests, using the injected
 * PluginFixture, check cheque printing hooks and the plugins menu popup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PaymentService;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.StandIn;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// Start-up and Dispose through PluginUpdater, each test in a folder, host and service of its own.
    /// </summary>
    [Collection("startup")]
    public class StartTests
    {
        /// <summary>Lays out and starts the plugin, runs the checks, then disposes it (which must not throw).</summary>
        private static void Run(Func<string, string> properties, Action<string, StandInHost, PaymentServiceServer> whileRunning, Action<PaymentServiceServer> afterDispose = null, string frameOnOpen = null)
        {
            // Saved so the finally block can restore the working directory for the tests that run
            // after this one.
            string previousDir = Directory.GetCurrentDirectory();
            int port = PluginFixture.FreePort();
            var service = new PaymentServiceServer(port, PluginFixture.RestoId, PluginFixture.SecretKey, null);
            // With a relay, the plugin is laid out against the relay's port, and the relay
            // forwards to the service.
            var relay = frameOnOpen == null ? null : new FrameOnOpenRelay(port, frameOnOpen);
            PluginUpdater.PluginUpdater plugin = null;
            try
            {
                string workDir = PluginFixture.LayOut(relay?.Port ?? port, "OPEN_DB_ONLY=1");
                string propertiesFile = Path.Combine(workDir, PluginFixture.PluginFolder, "properties.txt");
                // The callback gets the laid-out properties text and returns the version to write.
                // text => text keeps it unchanged.
                File.WriteAllText(propertiesFile, properties(File.ReadAllText(propertiesFile)));
                service.Start();
                var host = StandInHost.Start(Path.Combine(AppContext.BaseDirectory, "restaurant.json"), Path.Combine(workDir, "logs"));
                plugin = new PluginUpdater.PluginUpdater();
                whileRunning(workDir, host, service);
                // The field is cleared before Dispose, so an exception from Dispose fails the test
                // and the finally block does not dispose the plugin a second time.
                var running = plugin;
                plugin = null;
                running.Dispose();
                afterDispose?.Invoke(service);
            }
            finally
            {
                // Non-null only when something before the explicit Dispose threw.
                plugin?.Dispose();
                relay?.Dispose();
                service.Dispose();
                Directory.SetCurrentDirectory(previousDir);
            }
        }

        [Fact]
        public void StartUpConnectsAndSignsTheChangeEventAndDisposeClosesTheSocket()
        {
            Run(text => text, (workDir, host, service) =>
            {
                string log = Path.Combine(workDir, "logs", "plugin-Resto.Front.Api.qualaTec.log");
                Assert.Contains("AppManager build and ready to work!", File.ReadAllText(log));
                PluginFixture.WaitUntil(() => service.IsConnected, 20000);
                // The change event callback must arrive with a valid signature within 20 s.
                Assert.True(service.WaitFor(r => r.Path == "/callback/changeEvent", 20000).SignatureOk);
                // The plugin's end has finished opening too (Dispose during the connect leaves it open).
                PluginFixture.WaitUntil(() => File.ReadAllText(log).Contains("connect to socket is sucessfull!"));
            }, service => PluginFixture.WaitUntil(() => !service.IsConnected));
        }

        /// <summary>
        /// A TCP relay to the service stand-in that writes one text frame right behind the first
        /// WebSocket handshake answer, in the same write, so that it arrives while the plugin's socket opens.
        /// </summary>
        private sealed class FrameOnOpenRelay : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly int servicePort;
            private byte[] frame;

            public FrameOnOpenRelay(int servicePort, string text)
            {
                this.servicePort = servicePort;
                byte[] payload = Encoding.UTF8.GetBytes(text);
                // 0x81 marks a final text frame (RFC 6455). The second byte is an unmasked
                // one-byte length, so the text must stay under 126 bytes.
                frame = new byte[] { 0x81, (byte)payload.Length }.Concat(payload).ToArray();
                listener.Start();
                // Each accepted plugin connection gets a fresh connection to the service and a
                // pump in each direction. Only the service-to-plugin pump is marked as carrying
                // answers.
                Task.Run(() =>
                {
                    while (true)
                    {
                        TcpClient plugin = listener.AcceptTcpClient();
                        TcpClient service = new TcpClient("127.0.0.1", servicePort);
                        Pump(plugin, service, false);
                        Pump(service, plugin, true);
                    }
                });
            }

            /// <summary>
            /// The listener is bound to port 0, so this reads the port the OS assigned.
            /// </summary>
            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            private void Pump(TcpClient from, TcpClient to, bool answers)
            {
                Task.Run(() =>
                {
                    var buffer = new byte[65536];
                    try
                    {
                        int read;
                        while ((read = from.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // The service answers only its own Host; the frame goes behind the first handshake answer.
                            string text = Encoding.Latin1.GetString(buffer, 0, read).Replace("Host: 127.0.0.1:" + Port, "Host: 127.0.0.1:" + servicePort);
                            // Interlocked.Exchange hands the frame out once across all pumps, so
                            // only the first 101 answer gets it.
                            byte[] extra = answers && text.StartsWith("HTTP/1.1 101") ? Interlocked.Exchange(ref frame, null) : null;
                            byte[] chunk = Encoding.Latin1.GetBytes(text).Concat(extra ?? new byte[0]).ToArray();
                            to.GetStream().Write(chunk, 0, chunk.Length);
                        }
                    }
                    finally
                    {
                        // Closing both ends after EOF or an error also ends the opposite pump's
                        // read.
                        from.Close();
                        to.Close();
                    }
                });
            }

            public void Dispose()
            {
                // Stops taking new connections. Connections already relayed stay up until their
                // pumps close them.
                listener.Stop();
            }
        }

        [Fact]
        public void AMessageWhileTheSocketOpensLeavesTheHostRunningAndTheMonitorReconnects()
        {
            Run(text => text, (workDir, host, service) =>
            {
                string log = Path.Combine(workDir, "logs", "plugin-Resto.Front.Api.qualaTec.log");
                // The frame sent during the opening makes the first connect fail and get logged.
                // The test then expects a later successful connect, and a normal command round
                // trip afterwards.
                PluginFixture.WaitUntil(() => File.ReadAllText(log).Contains("can't connect to"), 20000);
                PluginFixture.WaitUntil(() => File.ReadAllText(log).Contains("connect to socket is sucessfull!"), 30000);
                service.Send("{\"operation\":\"paymentTypes\",\"rID\":\"r1\"}");
                Assert.NotNull(service.WaitFor(r => r.Path == "/callback/paymentTypes" && r.Json.Contains("\"r1\""), 20000));
            }, frameOnOpen: "{\"operation\":\"paymentTypes\",\"rID\":\"on-open\"}");
        }

        [Fact]
        public void EmptyPropertiesShowTheConfigErrorWithoutACrash()
        {
            // An empty properties.txt must show a host error message that starts with the given
            // text, while Run still disposes the plugin without an exception.
            Run(text => "", (workDir, host, service) =>
                Assert.Contains(host.Messages, m => m.Kind == "error" && m.Message.StartsWith("Не найден конфигурационный файл")));
        }

        /// <summary>
        /// A log folder that does not exist yet (so no cash-server.log) still lets the plugin start;
        /// a socket address without its scheme is logged and retried, and the host keeps running.
        /// </summary>
        [Theory]
        [InlineData("PATH_TO_LOGS", "missing-logs", "connect to socket is sucessfull!")]
        [InlineData("SOCKET_URL", "127.0.0.1:1", "can't init socket to")]
        public void AMissingLogFolderOrASocketUrlWithoutSchemeLeavesThePluginRunning(string key, string value, string logged)
        {
            // With RegexOptions.Multiline, ^ and $ match per line, so only the key's own line is
            // replaced.
            Run(text => Regex.Replace(text, "^" + key + "=.*$", key + "=" + value, RegexOptions.Multiline), (workDir, host, service) =>
            {
                string log = Path.Combine(workDir, "logs", "plugin-Resto.Front.Api.qualaTec.log");
                PluginFixture.WaitUntil(() => File.ReadAllText(log).Contains(logged), 20000);
            });
        }
    }

    /// <summary>
    /// The host's printing notifications and plugins menu, through the running plugin.
    /// </summary>
    [Collection("plugin")]
    public class HostNotificationTests
    {
        private readonly PluginFixture fx;

        public HostNotificationTests(PluginFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void PrecheckGetsTheQrBlockAfterSetSettings()
        {
            IOrder order = ObserverTests.OpenOrder(fx, ObserverTests.Table3, "2222");
            // The {orderId} placeholder in precheckQrUrl must come out as the order's Id inside
            // the qrcode element.
            fx.Send("setSettings", new { settings = new { }, printPrecheckQr = true, precheckQrUrl = "https://x/{orderId}", messageBeforeQr = "Scan", messageAfterQr = "Thanks" });
            string qr = "<qrcode>https://x/" + order.Id + "</qrcode>";
            // The settings apply asynchronously, so prechecks are printed until one matches.
            // Rendering the XML without formatting keeps the qrcode element on one line for the
            // substring check.
            PluginFixture.WaitUntil(() => fx.Host.PrintBillCheque(order.Number)
                .Any(c => c?.AfterFooter?.ToString(SaveOptions.DisableFormatting).Contains(qr) == true));
        }

        [Fact]
        public void CashChequeCarriesTheFiscalLinesOfThePayment()
        {
            IOrder order = ObserverTests.OpenOrder(fx, ObserverTests.Table3, "2222");
            // Pays with one fiscal pair, which the cash cheque must print as a <f0> line after the
            // cheque.
            ObserverTests.PayBill(fx, order, new[] { new { key = "Payer", value = "****1234" } });
            Assert.Contains(fx.Host.PrintCashCheque(order.Number),
                c => c?.AfterCheque?.ToString(SaveOptions.DisableFormatting).Contains("<f0>Payer: ****1234</f0>") == true);
        }

        [Fact]
        public void PluginsMenuButtonShowsTheDiagnostics()
        {
            fx.Host.PressPluginsMenuButton("Zalratec");
            // Takes the latest popup, the one the button press just opened.
            var popup = fx.Host.Popups.Last();
            Assert.Equal("Zalratec", popup.Title);
            Assert.Contains("ОСНОВНІ НАЛАШТУВАННЯ", popup.Text);
            // \s* lets the expected answer follow on the next line or after extra spaces.
            Assert.Matches("віртуального касира коректні:\\s*так", popup.Text);
        }
    }
}
