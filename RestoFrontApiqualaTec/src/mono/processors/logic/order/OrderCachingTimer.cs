/*
 * Every 5 seconds after construction, checks the caching setting, logs the result, and when
 * caching is enabled builds an order cache response and posts it through MonoConnector to the mono
 * URL in the common webhook context. System.Timers.Timer raises Elapsed on the thread pool, and
 * with AutoReset a slow tick can overlap the next one, so two responses can be built concurrently.
 */
using System.Timers;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.order { 
    public class OrderCachingTimer
    {
        /// <summary>
        /// Interval in milliseconds: 5000 means one tick every 5 seconds.
        /// </summary>
        private const long Delay = 5000;
        private readonly OrderCachingService orderCachingService;
        private readonly MonoConnector monoConnector;

        /// <summary>
        /// Kept in a field so the running timer stays referenced by this object.
        /// </summary>
        private readonly Timer scheduler;
        
        public OrderCachingTimer(OrderCachingService orderCachingService,
            MonoConnector monoConnector) {
            this.orderCachingService = orderCachingService;
            this.monoConnector = monoConnector;
            this.scheduler = CreateTimer();
        }
        
        private Timer CreateTimer() {
            Timer t = new Timer(Delay);
            t.Elapsed += (sender, args) => {
                if (orderCachingService.IsOrderCachingEnabled()) {
                    DalrarelLogger.Info("Order caching started");
                    SendOrderCacheResponse();
                }
                else {
                    DalrarelLogger.Info("Order caching is disabled");
                }
            };
            // AutoReset repeats the tick indefinitely, and setting Enabled starts it, so the first
            // tick can fire about 5 seconds after the constructor returns.
            t.AutoReset = true;
            t.Enabled = true;
            return t;
        }

        /// <summary>
        /// The queue is drained while the response is built, before sending. If the send fails,
        /// those changed orders are not resent on later ticks.
        /// </summary>
        private void SendOrderCacheResponse() {
            OrderCacheResponse orderCacheResponse = orderCachingService.GetOrderCacheResponse();
            monoConnector.PerformSend(orderCacheResponse, monoConnector.GetMonoUrl(), MonoConnector.COMMON_WEBHOOK_CONTEXT, false);
        }
    }
}
