/*
 * Answers bill-info requests by finding orders by table id, table number, order number or bill id,
 * and turns them into an OrderResponse. GetBillInfo chooses the lookup through GetOrdersList and
 * filters the result. ConvertOrdersToOrderResponseWithRequestId rejects an empty result, and
 * ConvertOrdersToBaseOrderInfo resolves one table for all orders and maps each order through
 * BuildOrderInfo, adding details from its first payment. GetOrderForCache reuses BuildOrderInfo
 * without a table id. Orders are read from PluginContext.Operations on every call; the only held
 * state is the bonus service used for bonus sums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec;
using Resto.Front.Api.qualaTec.mono;
using Resto.Front.Api.qualaTec.mono.utils;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;


namespace Resto.Front.Api.qualaTec.logic
{
    public class OrderInfoLogic
    {

        /// <summary>
        /// Queried once per mapped order in BuildOrderInfo to fill BonusSum.
        /// </summary>
        private readonly BonusService bonusService;

        public OrderInfoLogic(BonusService bonusService)
        {
            this.bonusService = bonusService;
        }

        /// <summary>
        /// rId is not used for the lookup; it is only copied into the response.
        /// </summary>
        public OrderResponse GetBillInfo(string rId, int? tableNumber, string tableId, int? orderNumber, string billId)

        {
            // At least one of tableId, tableNumber, orderNumber or billId must be set.
            if (string.IsNullOrEmpty(tableId) && !tableNumber.HasValue && !orderNumber.HasValue && billId == null)
            {
                throw new PayException(SubStatuses.TABLE_NOT_FOUND, "tableNumber and orderNumber and orderId contains null values!");
            }

            // The lookup follows a fixed precedence: tableId, then tableNumber, then orderNumber,
            // then billId. Only the first identifier that is set is used, and the others are
            // ignored.
            var orderList = GetOrdersList(tableNumber, tableId, orderNumber, billId);

            // Zero-sum orders and orders carrying the "dalrarelRootId" external data are dropped
            // before the empty check, so a table holding only such orders yields ORDER_NOT_FOUND
            // rather than an empty response.
            return ConvertOrdersToOrderResponseWithRequestId(rId, tableNumber,
                orderList.Where(order => order.ResultSum > 0).
                Where(order => order.TryGetOrderExternalDataByKey(SplitOrderHelper.DALRAREL_ROOT_Id) == null));
        }


        /// <summary>
        /// Table-based lookups only see orders in New or Bill status, while the number and id
        /// lookups return an order in any status.
        /// </summary>
        private IEnumerable<IOrder> GetOrdersList(int? tableNumber, string tableId, int? orderNumber, string billId)
        {
            if (!string.IsNullOrEmpty(tableId))
            {
                return findByTableId(tableId);
            }
            if (tableNumber.HasValue)
            {
                return findOrdersByTable((int) tableNumber);
            }
            else
            {
                return orderNumber.HasValue
                    ? findOrderByNumber((int)orderNumber)
                    : findOrderByBillId(billId);
            }
        }

        private IEnumerable<IOrder> findByTableId(string tableId)
        {
            DalrarelLogger.Info("getBillInfo by tableId: " + tableId);
            // A tableId that is not a valid Guid string makes the constructor throw
            // FormatException, which is not caught here and reaches the caller.
            Guid tableGuid = new Guid(tableId);
            return selectByTables(delegate(ITable table) { return table.Id.Equals(tableGuid);});
        }
   
        private IEnumerable<IOrder> findOrdersByTable(int tableNumber)
        {

            DalrarelLogger.Info("getBillInfo by findOrdersByTable: " + tableNumber);

            return selectByTables(delegate (ITable table) { return table.Number == tableNumber;});
        }


        /// <summary>
        /// Scans every table of every accessible order and keeps the order when the selector
        /// accepts that table, so an order joined across several tables is found through any of
        /// them.
        /// </summary>
        private IEnumerable<IOrder> selectByTables(TableSelectorI<ITable> selector) {

            var orders = new List<IOrder>();
            foreach (IOrder order in getOrdersWithAccessibleStatus())
            {
                foreach (ITable table in order.Tables)
                {
                    if (selector(table))
                    {
                        orders.Add(order);
                    }
                }
            }
            return orders;
        }

        private IEnumerable<IOrder> getOrdersWithAccessibleStatus()
        {
            // Only orders still open for payment, New or Bill, pass the filter. Closed or deleted
            // orders never match a table lookup.
            return PluginContext.Operations.GetOrders(false, false).Where(e => OrderStatus.Bill.Equals(e.Status) || OrderStatus.New.Equals(e.Status));
        }


        private List<IOrder> findOrderByNumber(int orderNumber)
        {

            DalrarelLogger.Info("getBillInfo by findOrderByNumber: " + orderNumber);

            var orders = new List<IOrder>();

            // Stops at the first order with the number, so the result holds zero or one order.
            foreach (IOrder order in PluginContext.Operations.GetOrders(false, false))
            {
                if (order.Number == orderNumber)
                {
                    orders.Add(order);
                    break;
                }
            }
            return orders;
        }

        private List<IOrder> findOrderByBillId(string billId)
        {
            DalrarelLogger.Info("getBillInfo by findOrderByBillId: " + billId);
            var orders = new List<IOrder>();
            try
            {
                // A missing order throws EntityNotFoundException, which is logged and turned into
                // an empty list. The caller then reports ORDER_NOT_FOUND rather than failing with
                // the entity error.
                IOrder order = PluginContext.Operations.GetOrderById(new Guid(billId));
                orders.Add(order);
                return orders;
            }
            catch (EntityNotFoundException ex)
            {
                DalrarelLogger.Error("Can't found order by Id: " + billId, ex);
                return orders;
            }
        }

        public OrderResponse ConvertOrdersToOrderResponseWithRequestId(string rID, int? tableNumber, IEnumerable<IOrder> orders)
        {
            // The orders argument may be the lazy filter built in GetBillInfo. Its predicates run
            // again on each later enumeration, here and in GetOrderTable and the Select below.
            int count = orders.Count();
            if (count==0) {
                throw new PayException(SubStatuses.ORDER_NOT_FOUND);
            }
            DalrarelLogger.Info("Found "+ count + " order(s).");

            BaseOrderInfo baseOrderInfo = ConvertOrdersToBaseOrderInfo(tableNumber, orders);
            // The response takes its table number from the resolved table, not from the requested
            // tableNumber. When no table is resolved the value is 0.
            return new OrderResponse(rID, baseOrderInfo.TableNumber, baseOrderInfo.Orders);
        }


        private ITable GetOrderTable(int? tableNumber, IEnumerable<IOrder> orders)
        {
            // When a table number is given, the table is taken from any of the orders; First
            // throws if none of them has that number, for example when the lookup went by tableId
            // and the number disagrees. An order without a table, such as a delivery, gives null.
            return tableNumber != null
                ? orders.SelectMany(e => e.Tables).First(e => e.Number == (int) tableNumber)
                : orders.First().Tables.FirstOrDefault();
        }
    
        private BaseOrderInfo ConvertOrdersToBaseOrderInfo(int? tableNumber, IEnumerable<IOrder> orders)
            {
                ITable table = GetOrderTable(tableNumber, orders);
                // An order without a table leaves the table id empty and the table number 0.
                string tableId = table != null ? table.Id.ToString() : null;
                // Each order is logged and mapped on its own; the ToList call forces the mapping
                // here so that logging and bonus queries happen once per order.
                var ordersInfo = orders.Select(order =>
                    {
                        OrderLogger.DumpOrder("OrderInfoLogic order data: ", order);
                        var orderInfo = BuildOrderInfo(order, tableId);
                        // An order with no payments keeps PaymentType and RootBillId unset.
                        if (CollectionUtils<IPaymentItem>.isEmpty(order.Payments))
                        {
                            DalrarelLogger.Info("order.Payments is empty!");
                            return orderInfo;
                        }
                        // Only the first payment is inspected, even if the order has several.
                        var payment = order.Payments.First();
                        //update info about Payment
                        orderInfo.PaymentType = payment.Type.Name;
                        DalrarelLogger.Info("payment status: " + payment.Status);
                        DalrarelLogger.Info("payment type: " + payment.Type.Name);
                        // For payments of the Dalrarel type, card additional data supplies
                        // RootBillId from its CardNumber. Any other additional data type is only
                        // logged.
                        if (PaymentTypeProvider.IsDalrarelType(payment.Type) && payment.AdditionalData != null)
                        {
                            Object additionalData = payment.AdditionalData;
                            if (typeof(CardPaymentItemAdditionalData).IsInstanceOfType(additionalData))
                            {
                                CardPaymentItemAdditionalData data = (CardPaymentItemAdditionalData) additionalData;
                                orderInfo.RootBillId = data.CardNumber;
                            }
                            else
                            {
                                DalrarelLogger.Info("AdditionalData has type: " + additionalData.GetType());
                            }
                        }
                        else
                        {
                            DalrarelLogger.Info("Consts.PAYMENT_SYSTEM_NAME == p.Type.Name && p.AdditionalData != null ---->>>> is false");
                        }
                        return orderInfo;
                    })
                    .ToList();

                if (ordersInfo.Count == 0)
                {
                    throw new PayException(SubStatuses.ORDER_NOT_FOUND,
                        "For table [" + tableNumber + "] found " + orders.Count() + " orders with ZERO sum!");
                }

                // An order set without a table yields TableNumber 0, matching the null tableId set
                // earlier.
                return new BaseOrderInfo() {Orders = ordersInfo, TableNumber = table?.Number ?? 0};
            }


        /// <summary>
        /// Used for caching, so the table id is left null regardless of the order's tables.
        /// </summary>
        public OrderInfo GetOrderForCache(IOrder order)
        {
            return BuildOrderInfo(order, null);
        }

        private OrderInfo BuildOrderInfo(IOrder order, string tableId)
        {
            // The tuple's first item fills WaiterId and its second fills Waiter.
            var waiterData = OrderUtils.getWaiterData(order);
            OrderInfo orderInfo = new OrderInfo
            {
                BillId = order.Id.ToString(),
                OrderNumber = order.Number,
                State = order.Status.ToString(),
                TotalSum = order.ResultSum,
                RawSum = order.FullSum,
                WaiterId = waiterData.Item1,
                Waiter = waiterData.Item2
            };
            // The guest helper takes a collection, so the single order is wrapped in a one-element
            // list.
            orderInfo.Guests = OrderOperationSupport.BuildOrderGuestsInfo(new List<IOrder> {order});
            orderInfo.TableId = tableId;
            // Uses the same Consts.TMST_FORMAT as PricingTime below, so both timestamps share one
            // text format.
            orderInfo.Created = DateTimeConvertHelper.toString(Consts.TMST_FORMAT, order.OpenTime);
            orderInfo.BonusSum = bonusService.GetBonusSum(order);
            orderInfo.Discounts = new DiscountsDto(
                order.AppliedDiscounts
                    .Select(a => new DiscountDto(a))
                    .ToList()
            );
            // Splitting is offered only for a New order with no combos and no applied discounts.
            // For example, a New order with one discount gives false, and so does a Bill order
            // with none.
            orderInfo.SplitAvailable = order.Status == OrderStatus.New && !order.Combos.Any() && !order.AppliedDiscounts.Any();
            orderInfo.IsDelivery = OrderUtils.IsDeliveryOrder(order);
            orderInfo.IsBanquetOrder = order.IsBanquetOrder;
            // PricingTime is filled only for banquet orders that carry a pricing time; every other
            // order gets null.
            orderInfo.PricingTime = order.IsBanquetOrder && order.PricingTime.HasValue ? DateTimeConvertHelper.toString(Consts.TMST_FORMAT, order.PricingTime) : null;
            return orderInfo;
        }
    }
}
