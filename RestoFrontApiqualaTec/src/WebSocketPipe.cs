/*
 * Keeps one WebSocket connection to uri alive and passes incoming messages to
 * SocketRequestsHandler. A background thread started by the constructor loops every 15 seconds:
 * when not connected it builds or reuses the socket and connects under a lock, and when connected
 * it pings and closes the socket once no pong has arrived for over 120 seconds. readyToSend,
 * shared by that thread, the socket's event handlers and Send, is set after a live connection and
 * cleared on close, ping timeout or Dispose. Text messages are handled on thread-pool threads, and
 * replies come back through Send, which the constructor installs as the handler's SocketSender.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.qualaTec.mono;
using Resto.Front.Api.qualaTec.mono.utils;
using WebSocketSharp;

namespace Resto.Front.Api.qualaTec
{
    public class WebSocketPipe : IDisposable, ISocketSender
    {
        /// <summary>
        /// Lock taken around reconnects; its hash code is also sent as the pluginInstanceId cookie,
        /// so that value stays the same across reconnects of this pipe.
        /// </summary>
        private readonly object locker = new object();
        private readonly string uri;
        private readonly string user;
        private readonly string password;
        private readonly string clientVersion;
        private readonly SocketRequestsHandler requestsHandler;
        /// <summary>
        /// Marked volatile because the monitor thread, the event handlers and Send read and replace
        /// these values from different threads.
        /// </summary>
        private volatile WebSocket socket;
        private volatile Boolean readyToSend = false;
        private readonly Thread socketMonitorThread;
        /// <summary>
        /// Only toLog and errorToLog honour this flag; direct DalrarelLogger calls log regardless.
        /// </summary>
        private Boolean enableLogMessages = true;
        private DynamicalyCookiesBuilder dynamicalyCookiesBuilder;
        /// <summary>
        /// Captured once when the pipe is created and sent as a cookie on every connection, so
        /// reconnects report the same start time.
        /// </summary>
        private readonly String pluginStartTime = DateTime.Now.ToString("yyyyMMddHHmmss");
        /// <summary>
        /// Time of the last successful connect or pong; SendPing measures the 120-second limit from
        /// it.
        /// </summary>
        private DateTime lastPong;
        private volatile bool disposed;

        public WebSocketPipe(
            string uri,
            SocketRequestsHandler commandHandler,
            string user,
            string password,
            string clientVersion, DynamicalyCookiesBuilder dynamicalyCookiesBuilder)
        {

            this.uri = uri;
            this.requestsHandler = commandHandler;
            this.user = user;
            this.password = password;
            this.clientVersion = clientVersion;
            this.dynamicalyCookiesBuilder = dynamicalyCookiesBuilder;
            // A background thread, so it does not keep the process alive on exit.
            socketMonitorThread = new Thread(MonitorSocketState) {Name = "socket_monitor", IsBackground = true};
            socketMonitorThread.Start();
            commandHandler.SocketSender = this;
            // Only logged; these limits matter because each incoming message is queued on the
            // thread pool.
            ThreadPool.GetMaxThreads(out var workerThreads, out var completionPortThreads);
            DalrarelLogger.Info($"workerThreads: {workerThreads}, " +
                               $"completionPortThreads: {completionPortThreads}");
        }

        public void setEnableLogMessages(Boolean enableLogMessages)
        {
            this.enableLogMessages = enableLogMessages;
        }

        public void Send(string message)
        {
            // When the connection is down, callers get SendMessageException rather than a silent
            // drop, so they must catch it.
            if (!readyToSend || socket == null)
            {
                throw new SendMessageException("Not ready to send data: " + readyToSend + socket);
            }

            if (message == null) throw new ArgumentNullException(nameof(message));
            try
            {
                DalrarelLogger.Info($"Send ws message {message}");
                socket.Send(message);
            }
            catch (Exception e)
            {
                throw new SendMessageException("Can't send message in socket!", e);
            }
        }

        private void MonitorSocketState()
        {
            while (!disposed)
            {
                if (!readyToSend)
                {
                    lock (locker)
                    {
                        // readyToSend is read again under the lock so a reconnect is not started
                        // once the state has already turned ready.
                        if (!readyToSend)
                        {
                            errorToLog("Not ready...", null);
                            Reconnect();
                        }
                    }
                }
                else
                {
                    SendPing();
                }

                DiagnosticPluginHelper.GetInstance().setHasConnectToServer(readyToSend);
                // Sets the cycle of one reconnect attempt or ping every 15 seconds; Dispose is
                // noticed only at the next wake-up, up to 15 seconds later.
                Thread.Sleep(15000);
            }
        }

        /// <summary>
        /// Reuses an existing socket object and builds a new one only when socket is null. Failures
        /// at either stage leave readyToSend false so the next cycle retries; if Connect returns
        /// but the socket is not alive, the socket is kept and Connect is called on it again next
        /// cycle.
        /// </summary>
        private void Reconnect()
        {
            try
            {
                if (socket == null)
                {
                    initSocket();
                }
            }
            catch (Exception ex)
            {
                errorToLog("can't init socket to " + uri, ex);
                socket = null;
                return;
            }
            toLog("try connect to socket");
            try
            {
                socket.Connect();
            }
            catch (Exception ex)
            {
                errorToLog("can't connect to " + uri, ex);
                socket.Close();
                socket = null;
                return;
            }

            if (socket.IsAlive)
            {
                toLog("connect to socket is sucessfull!");
                readyToSend = true;
                // Resetting lastPong here stops the 120-second check from closing a fresh
                // connection because of an old timestamp.
                lastPong = DateTime.Now;
                DiagnosticPluginHelper.GetInstance().setHasConnectToServer(readyToSend);
            }
        }

        private void SendPing()
        {
            try
            {
                if (readyToSend)
                {
                    var pong = socket.Ping();
                    if (pong)
                    {
                        lastPong = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                DalrarelLogger.Error("PING_ERROR", ex);
            }

            // Checked even when the ping threw: with a pong last seen at time 0 and pings failing
            // every 15 seconds, the check near 135 seconds is the first above 120 and closes the
            // socket. The socket object is kept, so the next cycle's Reconnect calls Connect on it
            // again.
            if (DateTime.Now.Subtract(lastPong).TotalSeconds > 120)
            {
                DalrarelLogger.Warn("Закрытие сокета по причине отсутствия понга с " + lastPong);
                socket.Close();
                readyToSend = false;
                DiagnosticPluginHelper.GetInstance().setHasConnectToServer(readyToSend);
            }
        }

        private void initSocket()
        {
            socket = new WebSocket(uri);
            socket.Log.Level = LogLevel.Debug;
            // Cookies are set before Connect so they go out with the handshake.
            socket.SetCookie(new WebSocketSharp.Net.Cookie("pluginInstanceId", locker.GetHashCode().ToString()));
            foreach (var pair in dynamicalyCookiesBuilder.build())
            {
                // Pairs with a blank key or value are skipped rather than sent as empty cookies.
                if (string.IsNullOrWhiteSpace(pair.Key) || string.IsNullOrWhiteSpace(pair.Value))
                    continue;
                toLog("header key ==> " + pair.Key);
                socket.SetCookie(new WebSocketSharp.Net.Cookie(pair.Key, pair.Value));
            }
            socket.SetCookie(new WebSocketSharp.Net.Cookie("Plugin-Start-Time",pluginStartTime));
            if (uri.StartsWith("wss", StringComparison.OrdinalIgnoreCase))
            {
                socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            }
            if (user != null && password != null)
            {
                // Credentials are used only when both user and password are non-null; the true
                // argument sends them with the first handshake request rather than waiting for a
                // challenge.
                socket.SetCredentials(user, password, true);
            }

            socket.OnOpen += (sender, e) => { toLog("Open connection with uri: " + uri + " is sucessfull"); };
            // Marks the pipe not ready so the monitor thread reconnects on its next cycle, reusing
            // the same socket object.
            socket.OnClose += (sender, e) =>
            {
                readyToSend = false;
                DiagnosticPluginHelper.GetInstance().setHasConnectToServer(readyToSend);
                DalrarelLogger.Warn($"OnClose event. Code: {e.Code}, reason: {e.Reason}");
            };
            socket.OnError += (sender, e) => { DalrarelLogger.Error("OnError event, message " + e.Message, e.Exception); };
            socket.OnMessage += (sender, e) =>
            {
                // Pings only refresh the diagnostic connection flag and are not passed to the
                // handler.
                if (e.IsPing)
                {
                    toLog("Received ping from server");
                    DiagnosticPluginHelper.GetInstance().setHasConnectToServer(readyToSend);
                    return;
                }
                // Queued to the thread pool so a slow command does not block the socket's receive
                // loop; replies can therefore go out in a different order than the requests
                // arrived.
                ThreadPool.QueueUserWorkItem(_ => requestsHandler.Handle(e));
            };
        }

        private void toLog(String message)
        {
            if (enableLogMessages)
            {
                DalrarelLogger.Info(message);
            }
        }

        private void errorToLog(String message, Exception ex)
        {
            if (enableLogMessages)
            {
                DalrarelLogger.Error(message, ex);
            }
        }

        /// <summary>
        /// Closes and drops the socket only when it is alive; readyToSend is cleared either way,
        /// and the monitor thread exits at its next wake-up.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            if (socket != null && socket.IsAlive)
            {
                socket.Close();
                socket = null;
            }

            readyToSend = false;
        }
    }
}
