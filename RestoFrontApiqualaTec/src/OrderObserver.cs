/*
 * Reacts to each order change the host reports by writing the order to the local store under
 * dbPath, queuing its id for the order cache and, when the order is closed, sending a BILL_CLOSED
 * webhook as JSON over the WebSocket pipe. Call generateOrderObservers to subscribe, keep the
 * returned subscription, and dispose it to stop. A failure while handling one change is logged and
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.qualaTec.db;
using Resto.Front.Api.qualaTec.mono.net.dto;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Follows the host's order changes: keeps the orders table up to date, queues the order for
    /// the order cache and sends a BILL_CLOSED webhook through the socket when an order closes.
    /// </summary>
    public class OrderObserver
    {
        /// <summary>
        /// dbManager is read only to look up the webhook's ParentId; the order itself is saved
        /// through BillContext with dbPath.
        /// </summary>
        private readonly DbManager dbManager;
        private readonly string dbPath;
        private readonly WebSocketPipe webSocketPipe;
        private readonly OrderCachingService orderCachingService;

        public OrderObserver(DbManager dbManager, string dbPath, WebSocketPipe webSocketPipe, OrderCachingService orderCachingService)
        {
            this.dbManager = dbManager;
            this.dbPath = dbPath;
            this.webSocketPipe = webSocketPipe;
            this.orderCachingService = orderCachingService;
        }

        public IEnumerable<IDisposable> generateOrderObservers()
        {
            // This subscribes only to OrderChanged, and disposing the one returned item ends the
            // subscription.
            return new List<IDisposable> { PluginContext.Notifications.OrderChanged.Subscribe(OnOrderChanged) };
        }

        private void OnOrderChanged(IOrder order)
        {
            try
            {
                // The store is written before caching and the webhook, so if SaveOrUpdate throws,
                // the order is neither queued nor reported as closed.
                BillContext.SaveOrUpdate(order, dbPath);
                orderCachingService.AddUpdatedOrder(order.Id);
                // Every change seen while the status is Closed sends a webhook, so a closed order
                // that changes again is reported again.
                if (order.Status == OrderStatus.Closed)
                {
                    SendBillClosed(order);
                }
            }
            catch (Exception e)
            {
                // This catches any failure from saving, caching or building the webhook, so a bad
                // order only leaves a log entry.
                DalrarelLogger.Error("Handle change of order " + order.Id + " got exception", e);
            }
        }

        private void SendBillClosed(IOrder order)
        {
            // Only the first table is reported; an order with no tables gets TableId Guid.Empty
            // and TableNumber 0.
            var table = order.Tables?.FirstOrDefault();
            // ParentId is null when the local store has no row for the order; the three timestamps
            // are formatted with Consts.TMST_FORMAT.
            var webhook = new BillCloseWebhookDto
            {
                ParentId = dbManager.getOrderById(order.Id.ToString())?.getRootGuid(),
                OrderId = order.Id,
                OrderNumber = order.Number,
                OpenTime = DateTimeConvertHelper.toString(Consts.TMST_FORMAT, order.OpenTime),
                BillTime = DateTimeConvertHelper.toString(Consts.TMST_FORMAT, order.BillTime),
                CloseTime = DateTimeConvertHelper.toString(Consts.TMST_FORMAT, order.CloseTime),
                OrderType = order.OrderType?.OrderServiceType.ToString(),
                Payments = order.Payments?.Select(payment => new OrderPayment
                {
                    PaymentTypeName = payment.Type?.Name,
                    Sum = payment.Sum,
                    PaymentTypeKind = payment.Type?.Kind.ToString()
                }).ToList(),
                TableId = table?.Id ?? Guid.Empty,
                TableNumber = table?.Number ?? 0,
                OrderStatus = order.Status.ToString(),
                ResultSum = order.ResultSum,
                WaiterId = order.Waiter?.Id.ToString()
            };
            // The socket is checked only after the webhook is built, so without one the webhook is
            // dropped with a warning, not queued.
            if (webSocketPipe == null)
            {
                DalrarelLogger.Warn("No socket to send BILL_CLOSED of order " + order.Id);
                return;
            }
            try
            {
                // Only SendMessageException is caught here; any other error goes up to the catch
                // in OnOrderChanged.
                webSocketPipe.Send(JsonConvert.SerializeObject(webhook));
            }
            catch (SendMessageException e)
            {
                DalrarelLogger.Error("Send BILL_CLOSED of order " + order.Id + " got exception", e);
            }
        }
    }
}
