// Stand-in host: the log, notification and integration services behind PluginContext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.StandIn
{
    /// <summary>Appends lines to plugin-Resto.Front.Api.qualaTec.log in the logs folder.</summary>
    public class FileLog : ILogService
    {
        private readonly object sync = new object();

        public FileLog(string logsFolder)
        {
            Directory.CreateDirectory(logsFolder);
            FilePath = Path.Combine(logsFolder, "plugin-Resto.Front.Api.qualaTec.log");
        }

        public string FilePath { get; }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message + Environment.NewLine + exception);
        }

        private void Write(string level, string message)
        {
            lock (sync)
            {
                File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
            }
        }
    }

    public class Subscription : IDisposable
    {
        private readonly Action unsubscribe;

        public Subscription(Action unsubscribe)
        {
            this.unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            unsubscribe();
        }
    }

    public class Notification<TArg, TResult> : INotification<TArg, TResult>
    {
        private readonly List<Func<TArg, TResult>> handlers = new List<Func<TArg, TResult>>();

        public IDisposable Subscribe(Func<TArg, TResult> handler)
        {
            lock (handlers)
            {
                handlers.Add(handler);
            }
            return new Subscription(() => { lock (handlers) handlers.Remove(handler); });
        }

        /// <summary>Calls every handler and returns what they returned.</summary>
        public List<TResult> Raise(TArg arg)
        {
            Func<TArg, TResult>[] current;
            lock (handlers)
            {
                current = handlers.ToArray();
            }
            return current.Select(h => h(arg)).ToList();
        }
    }

    public class EventNotification<TArg> : IEventNotification<TArg>
    {
        private readonly Notification<TArg, bool> inner = new Notification<TArg, bool>();

        public IDisposable Subscribe(Action<TArg> handler)
        {
            return inner.Subscribe(arg => { handler(arg); return true; });
        }

        public void Raise(TArg arg)
        {
            inner.Raise(arg);
        }
    }

    public class Notifications : INotificationService
    {
        public Notification<Guid, BillCheque> Bill { get; } = new Notification<Guid, BillCheque>();
        public Notification<Guid, CashCheque> Cash { get; } = new Notification<Guid, CashCheque>();
        public EventNotification<IReadOnlyDictionary<IProduct, decimal>> StopList { get; } = new EventNotification<IReadOnlyDictionary<IProduct, decimal>>();
        public EventNotification<IOrder> Order { get; } = new EventNotification<IOrder>();

        public INotification<Guid, BillCheque> BillChequePrinting => Bill;
        public INotification<Guid, CashCheque> CashChequePrinting => Cash;
        public IEventNotification<IReadOnlyDictionary<IProduct, decimal>> StopListChanged => StopList;
        public IEventNotification<IOrder> OrderChanged => Order;
    }

    public class Integration : IIntegrationService
    {
        /// <summary>
        /// Fixed values: includeObsolete is ignored, and neither version comes from a running host
        /// application.
        /// </summary>
        public IEnumerable<string> GetSupportedApiVersions(bool includeObsolete)
        {
            return new[] { "7.0" };
        }

        public string GetApplicationVersion()
        {
            return "stand-in 1.0";
        }
    }

    /// <summary>The view manager handed to a plugins-menu button: popups go to the console and to the host's list.</summary>
    public class ConsoleViewManager : IViewManager
    {
        private readonly List<(string Title, string Text)> popups;

        public ConsoleViewManager(List<(string Title, string Text)> popups)
        {
            this.popups = popups;
        }

        /// <summary>
        /// Nothing is shown and nobody is waited for: the popup is only recorded and printed, and
        /// the call returns at once, where the host shows a dialog until it is closed.
        /// </summary>
        public void ShowOkPopup(string title, string text)
        {
            lock (popups)
            {
                popups.Add((title, text));
            }
            Console.WriteLine("[popup] " + title + Environment.NewLine + text);
        }
    }
}
