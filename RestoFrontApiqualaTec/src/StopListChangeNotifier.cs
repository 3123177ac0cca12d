/*
 * Subscribes to the host's stop-list notifications when constructed and passes each batch of
 * changes to the observer as one string. The subscription lasts until Dispose releases it.
 */
using System;
using System.Linq;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Tells the observer about every change of the stop list's remaining amounts, until Dispose
    /// ends the subscription.
    /// </summary>
    internal sealed class StopListChangeNotifier : IDisposable
    {
        private readonly IDisposable subscription;

        internal StopListChangeNotifier(Observer<string> observer)
        {
            subscription = PluginContext.Notifications.StopListChanged.Subscribe(changes =>
            {
                // An exception while formatting or inside the observer is logged instead of
                // escaping the notification handler.
                try
                {
                    // Changes are joined as "name (id): amount", so two changes give "A (1): 0, B
                    // (2): 5".
                    observer.Update(string.Join(", ", changes.Select(change => change.Key.Name + " (" + change.Key.Id + "): " + change.Value)));
                }
                catch (Exception e)
                {
                    DalrarelLogger.Error("Notify stopList change got exception", e);
                }
            });
        }

        public void Dispose()
        {
            subscription.Dispose();
        }
    }
}
