// Stand-in host: order operations (edit sessions, payments, bills, splits) and the cheque notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.StandIn
{
    public partial class StandInHost
    {
        public IEditSession CreateEditSession()
        {
            return new EditSession(clients);
        }

        /// <summary>
        /// Credentials are not checked, and the returned SubmittedEntities is empty; an order that
        /// is new here gets its number, New status, open time and default table only at this point.
        /// </summary>
        public ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession session)
        {
            var s = (EditSession)session;
            lock (sync)
            {
                s.Changes.ForEach(change => change());
                foreach (var order in s.Touched.Where(o => !orders.Contains(o)))
                {
                    order.Number = ++lastNumber;
                    order.Status = OrderStatus.New;
                    order.OpenTime = DateTime.Now;
                    // A new table order without tables gets the default table; a delivery order has none.
                    if (order.Tables.Count == 0 && !(order is DeliveryOrder) && data.TerminalsGroup.DefaultTable != null)
                    {
                        order.Tables = new[] { data.TerminalsGroup.DefaultTable };
                    }
                    orders.Add(order);
                }
                s.Touched.ForEach(o => o.Recalculate());
            }
            s.Touched.ForEach(Notifications.Order.Raise);
            return new SubmittedEntities();
        }

        /// <summary>
        /// Both flags are ignored, so every order is returned, deleted and closed ones included,
        /// where the host API leaves those out unless the flags ask for them.
        /// </summary>
        public IReadOnlyList<IOrder> GetOrders(bool includeDeletedOrders = false, bool includeClosedOrders = false)
        {
            lock (sync)
            {
                return orders.ToList();
            }
        }

        public IOrder TryGetOrderById(Guid id)
        {
            lock (sync)
            {
                return orders.FirstOrDefault(o => o.Id == id);
            }
        }

        public IOrder GetOrderById(Guid id)
        {
            return TryGetOrderById(id) ?? throw new EntityNotFoundException("Order " + id + " not found");
        }

        public IDeliveryOrder GetDeliveryOrderById(Guid id)
        {
            return GetOrderById(id) as IDeliveryOrder;
        }

        /// <summary>Applies a change to the live order (resolved by id), recomputes it and raises OrderChanged.</summary>
        private Order Change(Guid orderId, Action<Order> change)
        {
            Order order;
            lock (sync)
            {
                order = (Order)GetOrderById(orderId);
                change(order);
                order.Recalculate();
            }
            Notifications.Order.Raise(order);
            return order;
        }

        private Order ByNumber(int number)
        {
            lock (sync)
            {
                return orders.FirstOrDefault(o => o.Number == number) ?? throw new EntityNotFoundException("Order #" + number + " not found");
            }
        }

        public IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, object additionalData, object details, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            var payment = new PaymentItem { Type = paymentType, Sum = sum, AdditionalData = additionalData, Status = isProcessed ? "Processed" : "Added" };
            Change(order.Id, o => o.Payments = EditSession.With(o.Payments, payment));
            return payment;
        }

        public IPaymentItem AddPreliminaryPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IDeliveryOrder order, ICredentials credentials)
        {
            return AddExternalPaymentItem(sum, false, additionalData, null, paymentType, order, credentials);
        }

        public void ProcessPrepay(ICredentials credentials, IDeliveryOrder order, IPaymentItem paymentItem)
        {
            Change(order.Id, o => { ((PaymentItem)paymentItem).Status = "Processed"; ((DeliveryOrder)o).WasPrepaid = true; });
        }

        /// <summary>
        /// The size argument is ignored, so the item is priced at the product's own price whatever
        /// size is given.
        /// </summary>
        public IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuest guest, IProductSize size, ICredentials credentials)
        {
            var item = new ProductItem { Amount = amount, Product = product, Guest = guest };
            Change(order.Id, o => { item.Waiter = o.Waiter; o.Items = EditSession.With(o.Items, item); });
            return item;
        }

        /// <summary>
        /// Nothing is sent to a kitchen printer here: the product items passed in just get the
        /// current time as PrintTime, and other item kinds are skipped.
        /// </summary>
        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            var printed = items.OfType<ProductItem>().ToList();
            Change(order.Id, o => printed.ForEach(i => i.PrintTime = DateTime.Now));
        }

        /// <summary>
        /// The timeout is ignored and no device prints anything; the bill cheque only goes through
        /// the BillChequePrinting handlers to the console.
        /// </summary>
        public string BillOrder(ICredentials credentials, IOrder order, int timeoutSeconds)
        {
            var billed = Change(order.Id, o =>
            {
                if (o.Status == OrderStatus.New)
                {
                    o.Status = OrderStatus.Bill;
                    o.BillTime = DateTime.Now;
                }
            });
            PrintBillCheque(billed.Number);
            return "Bill of order #" + billed.Number + " printed";
        }

        public void CancelBill(ICredentials credentials, IOrder order)
        {
            Change(order.Id, o =>
            {
                if (o.Status == OrderStatus.Bill)
                {
                    o.Status = OrderStatus.New;
                    o.BillTime = null;
                }
            });
        }

        public void PayOrder(ICredentials credentials, IOrder order)
        {
            var error = NextPayOrderError;
            NextPayOrderError = null;
            if (error != null)
            {
                throw error;
            }
            var paid = Change(order.Id, o =>
            {
                if (o.Status != OrderStatus.New && o.Status != OrderStatus.Bill)
                {
                    throw new PaymentActionFailedException("Order #" + o.Number + " is " + o.Status);
                }
                o.Status = OrderStatus.Closed;
                o.CloseTime = DateTime.Now;
                o.Payments.Cast<PaymentItem>().ToList().ForEach(p => p.Status = "Processed");
            });
            PrintCashCheque(paid.Number);
        }

        public void PrintBillCheque(ICredentials credentials, IOrder order, PrinterSelectionMode mode)
        {
            PrintBillCheque(order.Number);
        }

        /// <summary>Fires BillChequePrinting for the order and writes what the handlers added to the console.</summary>
        public List<BillCheque> PrintBillCheque(int orderNumber)
        {
            var order = ByNumber(orderNumber);
            var cheques = Notifications.Bill.Raise(order.Id);
            cheques.ForEach(c => Console.WriteLine("[bill cheque #" + orderNumber + "] " + c?.AfterFooter));
            return cheques;
        }

        /// <summary>Fires CashChequePrinting for the order and writes what the handlers added to the console.</summary>
        public List<CashCheque> PrintCashCheque(int orderNumber)
        {
            var order = ByNumber(orderNumber);
            var cheques = Notifications.Cash.Raise(order.Id);
            cheques.ForEach(c => Console.WriteLine("[cash cheque #" + orderNumber + "] " + c?.AfterCheque));
            return cheques;
        }

        /// <summary>A change made at the host: the order is deleted.</summary>
        public void DeleteOrder(int orderNumber)
        {
            Change(ByNumber(orderNumber).Id, o => o.Status = OrderStatus.Deleted);
        }

        /// <summary>Items of different cash registers (Product.CashRegister) call for a split.</summary>
        private static List<IGrouping<int, ProductItem>> ByCashRegister(IOrder order)
        {
            return order.Items.OfType<ProductItem>().Where(i => !i.Deleted).GroupBy(i => ((Product)i.Product).CashRegister).ToList();
        }

        public ISplitCheckResult NeedToSplitOrderBeforePayment(IOrder order)
        {
            lock (sync)
            {
                var split = ByCashRegister(GetOrderById(order.Id)).Count > 1;
                return new SplitCheckResult { CheckSplitRequiredResult = split ? CheckSplitRequiredResult.NotSplitByCooking : CheckSplitRequiredResult.SplitIsNotRequired };
            }
        }

        /// <summary>Returns the order followed by one new order per further cash register.</summary>
        public IReadOnlyList<IOrder> SplitOrderBetweenCashRegisters(ICredentials credentials, IOrder order)
        {
            var result = new List<Order>();
            lock (sync)
            {
                var source = (Order)GetOrderById(order.Id);
                result.Add(source);
                var groups = ByCashRegister(source);
                if (groups.Count > 1 && source is DeliveryOrder)
                {
                    throw new ConstraintViolationException("Cannot split delivery order.");
                }
                foreach (var group in groups.Skip(1))
                {
                    var part = new Order
                    {
                        Number = ++lastNumber, Status = source.Status, OpenTime = DateTime.Now, Tables = source.Tables,
                        Waiter = source.Waiter, OrderType = source.OrderType, Guests = source.Guests, Items = group.ToList(),
                        OriginName = source.OriginName, Comment = source.Comment
                    };
                    source.Items = source.Items.Except(group).ToList();
                    orders.Add(part);
                    result.Add(part);
                }
                result.ForEach(o => o.Recalculate());
            }
            if (result.Count > 1)
            {
                result.ForEach(Notifications.Order.Raise);
            }
            return result;
        }
    }
}
