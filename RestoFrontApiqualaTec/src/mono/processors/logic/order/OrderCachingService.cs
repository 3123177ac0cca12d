/*
 * Collects the ids of changed orders while the "orders_cache" setting parses as true, and builds a
 * snapshot of open orders on request. GetOrderCacheResponse reads all orders once and keeps those
 * in Bill or New status. It returns a short id and revision list for them, plus full cache entries
 * for the orders whose ids were queued since the previous call. Building the response drains the
 * queue. An id is therefore reported as changed in one response at most, and ids of orders that
 * are not active at that moment are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.order { 
    public class OrderCachingService {
        private const string OrdersCacheSetting = "orders_cache";
        private readonly OrderInfoLogic orderInfoLogic;
        private readonly PropertyHolder propertyHolder;

        /// <summary>
        /// Shared between the Add methods and GetChangedOrders. The concurrent queue lets callers
        /// on other threads enqueue while a timer tick drains it.
        /// </summary>
        private readonly ConcurrentQueue<Guid> queue = new ConcurrentQueue<Guid>();

        public OrderCachingService(OrderInfoLogic orderInfoLogic, PropertyHolder propertyHolder) {
            this.orderInfoLogic = orderInfoLogic;
            this.propertyHolder = propertyHolder;
        }

        /// <summary>
        /// Ids are queued only while caching is enabled, so an order changed while it is off is
        /// never reported as a changed order.
        /// </summary>
        public void AddUpdatedOrder(Guid orderId) {
            if (IsOrderCachingEnabled()) {
                queue.Enqueue(orderId);
            }
        }

        /// <summary>
        /// Each string must parse as a Guid. Guid.Parse throws on a bad one, and ids enqueued
        /// before that element stay queued. Duplicates do no harm because GetChangedOrders
        /// collapses them into a set.
        /// </summary>
        public void AddUpdateOrderCollection(ISet<string> orderIds) {
            if (IsOrderCachingEnabled()) {
                foreach (var id in orderIds){
                    queue.Enqueue(Guid.Parse(id));
                }
            }
        }

        public bool IsOrderCachingEnabled() {
            // A missing or non-boolean value makes TryParse fail, so caching counts as disabled.
            // Parsing ignores case, so both "True" and "true" enable it.
            return Boolean.TryParse(propertyHolder.GetSettingByKey(OrdersCacheSetting), out var enabled) && enabled;
        }

        public OrderCacheResponse GetOrderCacheResponse() {
            // The list is materialized once, so the actual and changed parts of the response are
            // built from the same snapshot.
            List<IOrder> activeOrders = PluginContext.Operations.GetOrders(false, false).Where(FilterBillAndNewOrders).ToList();
            return new OrderCacheResponse {
                ActualOrders = new HashSet<ShortOrderCacheInfo>(GetActualOrderInfo(activeOrders)),
                ChangedOrders = GetChangedOrders(activeOrders)
            };
        }

        private bool FilterBillAndNewOrders(IOrder order) {
            return order.Status == OrderStatus.Bill || order.Status == OrderStatus.New;
        }
        
        private List<ShortOrderCacheInfo> GetActualOrderInfo(IEnumerable<IOrder> activeOrders) { 
            // Zero-sum orders and orders carrying the dalrarelRootId external data are left out;
            // GetChangedOrders applies the same filters so both lists stay consistent.
            return activeOrders
                .Where(order => order.ResultSum > decimal.Zero)
                .Where(order => order.TryGetOrderExternalDataByKey(SplitOrderHelper.DALRAREL_ROOT_Id) == null)
                .Select(e => new ShortOrderCacheInfo {
                    OrderId = e.Id.ToString(), 
                    Revision = e.Revision.ToString()
                }).ToList();
        }
        
        private List<CacheOrderInfo> GetChangedOrders(IEnumerable<IOrder> activeOrders) {
            // The set starts as a copy of the queue's contents. The loop then empties the queue
            // and also picks up any id enqueued after the copy, with duplicates collapsing in the
            // set.
            ISet<Guid> updatedOrders = new HashSet<Guid>(queue);
            while (queue.TryDequeue(out var result)) {
                updatedOrders.Add(result);
            }

            // Changed orders get the same positive-sum and root-marker filters as the actual list,
            // so every changed entry also appears there.
            return activeOrders
                .Where(e => updatedOrders.Contains(e.Id))
                .Where(order => order.ResultSum > decimal.Zero)
                .Where(order => order.TryGetOrderExternalDataByKey(SplitOrderHelper.DALRAREL_ROOT_Id) == null)
                .Where(FilterBillAndNewOrders).Select(e => new CacheOrderInfo {
                    OrderInfo = orderInfoLogic.GetOrderForCache(e),
                    Tables = e.Tables.Select(v => v.Number).ToHashSet()
                }).ToList();
        }
    }
}
