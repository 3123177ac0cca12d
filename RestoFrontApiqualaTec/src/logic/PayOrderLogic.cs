/*
 * Pays restaurant orders through the front's plugin operations and returns a PayOrderInfo that
 * describes the paid state. payBill pays one root order and payBills pays a set of orders by
 * number. Both validate the input first. payBill then branches on order status: deleted orders
 * fail, closed orders are checked and reported, and New or Bill orders are pre-billed if needed,
 * split between cash registers, given an external payment item and paid one by one. Child orders
 * are found from two places: records in the local database keyed by root id, and live orders whose
 * payment carries the root id as its card number. The root-to-child mapping that CheckAndSplit
 * saves is what later calls read back, and every failure reaches the caller as a PayException with
 * a sub-status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec.mono;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;
using Resto.Front.Api.qualaTec.mono.utils;
using Resto.Front.Api.qualaTec.utils;

namespace Resto.Front.Api.qualaTec.logic
{
    /// <summary>
    /// Основная бизнес логика плагина.
    /// </summary>
    public class PayOrderLogic
    {
        //структура с предчековыми сообщениями с сервера
        private readonly HashSet<string> precheckMessages = new HashSet<string>
        {
            //ua
            "Оплата замовлення неможлива без попереднього чека. Дистанційна оплата неможлива.".ToLower(),
            //ua
            "Оплата замовлення неможлива без попереднього чека.".ToLower(),
            //ru
            "Оплата заказа невозможна без пречека. Дистанционная оплата невозможна.".ToLower(),
            //ru
            "Оплата заказа невозможна без пречека.".ToLower()
        };

        /// <summary>
        /// Local order store keyed by guid, number and root id. CheckAndSplit writes the split
        /// results into it, and it is read to resolve children, deleted state, waiter details and
        /// the root order number.
        /// </summary>
        private readonly DbManager dbManager;
        /// <summary>
        /// PIN that paySplitedOrder authenticates with on every call; those credentials attach the
        /// payment item and pay each order.
        /// </summary>
        protected string PinOfPaymentUser { get; }
        protected PropertyHolder PropertyHolder { get; }

        /// <summary>
        /// Stores the three dependencies exactly as given, with no checks.
        /// </summary>
        public PayOrderLogic(string pinOfPaymentUser, DbManager dbManager, PropertyHolder propertyHolder)
        {
            this.dbManager = dbManager;
            this.PinOfPaymentUser = pinOfPaymentUser;
            this.PropertyHolder = propertyHolder;
        }

        /// <summary>
        /// Проверка возможности оплаты.
        /// </summary>
        public virtual void CheckLogicEnabled()
        {
        }

        /// <summary>
        /// Оплатить заказ в кафе
        /// </summary>
        public PayOrderInfo payBill(string rId, string billId, decimal? sum, FiscalDataRow[] fiscalData)
        {
            // Validation runs before any order lookup, so a missing payment type, an empty bill id
            // or a null sum fails with its own sub-status before any order is touched.
            checkInputData(billId, sum);

            IOrder orderData = null;
            try
            {
                // new Guid throws FormatException for a bill id that is not a GUID; only
                // EntityNotFoundException is caught below, so a format error propagates to the
                // caller unchanged.
                var orderGuid = new Guid(billId);
                // Loaded here only to confirm the order exists and to log it;
                // performLogicByOrderStatus loads it again before acting on its status.
                orderData = PluginContext.Operations.GetOrderById(orderGuid);
                OrderLogger.DumpOrder("PayOrderLogic payBill order data: " + orderData.Id.ToString(), orderData);
            }
            catch (EntityNotFoundException)
            {
                DalrarelLogger.Info("==>>> catch EntityNotFoundException when found order.");
                //информация о рутовом заказе не найдена из-за автоматического удлаления дочерних заказов - поэтому пробуем достать рутовый ордер из дочерних заказов ордера
                var orderByChildren = tryBuildInfoByChildOrders(rId, billId, sum, true);
                if (orderByChildren == null)
                {
                    DalrarelLogger.Info("Can't found infoByChildOrders.");
                    // Throws PAY_ERROR_ORDER_DELETED when the local record marks the order as
                    // deleted, which gives a more specific error than the ORDER_NOT_FOUND thrown
                    // below.
                    checkInDeleted(billId);
                    throw new PayException(SubStatuses.ORDER_NOT_FOUND);
                }

                return orderByChildren;
            }

            // sum cannot be null at this point because checkInputData rejects null, so ?? 0 only
            // satisfies the non-nullable parameter.
            return performLogicByOrderStatus(rId, billId, sum ?? 0, fiscalData);
        }

        /// <summary>
        /// The payment type this plugin pays with; CheckAlienPay compares every existing payment
        /// against it, and a subclass can override it.
        /// </summary>
        protected virtual IPaymentType GetAvailablePaymentType() =>
            PaymentTypeProvider.getAvailablePaymentType(false);

        /// <summary>
        /// The checks run in a fixed order: the front has any payment types, the plugin's type is
        /// available, the bill id is non-empty, the sum is present. A front without the payment
        /// type therefore reports NOT_FOUND_MONO_PAYMENT_TYPE even for an empty bill id.
        /// </summary>
        private void checkInputData(string billId, decimal? sum)
        {
            if (CollectionUtils<IPaymentItem>.isEmpty(PluginContext.Operations.GetPaymentTypes()))
            {
                throw new PayException(SubStatuses.NOT_FOUND_MONO_PAYMENT_TYPE);
            }

            var paymentType = GetAvailablePaymentType();
            if (paymentType == null)
            {
                throw new PayException(SubStatuses.NOT_FOUND_MONO_PAYMENT_TYPE);
            }

            if (string.IsNullOrEmpty(billId))
            {
                throw new PayException(SubStatuses.WRONG_BILL_ID, "bill id is null or empty!");
            }

            if (sum == null)
            {
                throw new PayException(SubStatuses.NULL_REQUEST_SUM, "sum is null!");
            }
        }

        /// <summary>
        /// Runs at most two passes. Children are sorted into closed, deleted and other buckets. For
        /// example, with two closed children and one in Bill state, the first pass pays the Bill
        /// child through tryPay and calls itself with first=false. That pass sees all three closed
        /// and builds the info with ALREADY_PAID. If any child is still open on the second pass,
        /// the method throws PAY_ERROR listing it. Returns null only when no children are found.
        /// </summary>
        private PayOrderInfo tryBuildInfoByChildOrders(string rId, string billId, decimal? sum, bool first)
        {
            var childOrders = getChildOrders(billId);
            if (CollectionUtils<IOrder>.isEmpty(childOrders))
            {
                DalrarelLogger.Info("Can't found child orders!");
                return null;
            }

            // Filled only on the second pass, when unresolved children are reported.
            var sb = new StringBuilder();//используются только для error-кейса

            var orders = new List<IOrder>(childOrders.Count);
            var childOrders4Resolve = new List<IOrder>();
            var deletedChildOrders = new List<IOrder>();
            foreach (var childOrder in childOrders)
            {
                DalrarelLogger.Info($"Found childOrder: {childOrder.Number}, sum: {childOrder.ResultSum}, status: {childOrder.Status}");
                OrderLogger.DumpOrder("PayOrderLogic tryBuildInfoByChildOrders order data: " + childOrder.Id.ToString(), childOrder);
                if (OrderStatus.Closed.Equals(childOrder.Status))
                {
                    orders.Add(childOrder);
                }
                else if (OrderStatus.Deleted.Equals(childOrder.Status))
                {
                    deletedChildOrders.Add(childOrder);
                }
                else
                {
                    childOrders4Resolve.Add(childOrder);
                }
            }

            // A single deleted child aborts the whole payment, even if every other child is
            // closed. The message lists the deleted numbers, each followed by a comma.
            if (deletedChildOrders.Count > 0)
            {
                var deletedNumbersBuilder = new StringBuilder();
                foreach (var deletedChildOrder in deletedChildOrders)
                {
                    deletedNumbersBuilder.Append(deletedChildOrder.Number).Append(",");
                }

                throw new PayException(SubStatuses.PAY_ERROR, $"Необходим рукопашный разбор ситуации! Присутсвуют удаленные подзаказы [{deletedNumbersBuilder}]");
            }

            // Closed children may only carry the plugin's payment type; any other type raises
            // ALIEN_PAY before anything is paid.
            foreach (var order in orders)
            {
                CheckAlienPay(order);
            }

            if (childOrders4Resolve.Count > 0)
            {
                if (!first)
                {
                    sb.AppendLine("Не удалось оплатить один из подзаказов");
                    sb.AppendLine("Ид рутового заказа: " + billId + ", сумма: " + sum);
                    sb.AppendLine("[");
                    foreach (var unresolvedChildOrder in childOrders4Resolve)
                    {
                        sb.Append("ид заказа: " + unresolvedChildOrder.Id + ", номер заказа: " + unresolvedChildOrder.Number + ", сумма: " + unresolvedChildOrder.FullSum + ", статус: " + unresolvedChildOrder.Status);
                    }
                    sb.AppendLine("]");
                    throw new PayException(SubStatuses.PAY_ERROR, sb.ToString());//400 - бизнесовая ошибка о том что нельзя продолжить - по русски: не все гости оплатили счета! Их дочерние ордера должны быть NIP состоянии, но так же есть проблемные - оплата прервана
                }

                // tryPay returns its failure instead of throwing it. A PayException is rethrown as
                // is, and any other exception is wrapped as PAY_ERROR with the original kept as
                // inner exception.
                Exception exception = tryPay(billId, childOrders4Resolve.ConvertAll(input => input.Id.ToString()));//try перевод подзаказов в closed
                if (exception != null)
                {
                    throw exception is PayException ? exception : new PayException(SubStatuses.PAY_ERROR, exception.Message, exception);
                }

                //только теперь
                return tryBuildInfoByChildOrders(rId, billId, sum, false);
            }

            DalrarelLogger.Info("generatePayInfo 4 childOrders");
            // isNew=false sets the ALREADY_PAID sub-state, even when the first pass has just paid
            // the remaining children.
            return generatePayInfo(rId, billId, false);
        }

        /// <summary>
        /// Checks that the database is writable first, which throws PayException on failure. Then,
        /// inside one continuous front operation, it splits the given orders and pays each
        /// resulting order. It stops at the first failure and returns that exception, so later
        /// orders in the list stay unpaid. Returns null when every payment succeeded.
        /// </summary>
        private Exception tryPay(string rootBillId, List<string> notPayedChildOrders)
        {
            testAccessToDB();

            Exception result = null;

            // The logging session is captured here and continued inside the callback, so the
            // callback's log entries join the caller's session.
            var logSession = DalrarelLogger.GetLoggingSession();
            PluginContext.Operations.ExecuteContinuousOperation(operations =>
            {
                DalrarelLogger.ContinueLoggingSession(logSession);

                // The root id is stored as the card number. getChildOrders later recognises an
                // order as a child of this root by this value in its single payment.
                var cardPaymentItemAdditionalData = new CardPaymentItemAdditionalData { CardNumber = rootBillId };

                // Only orders still in New or Bill state are split. The ids travel as strings and
                // are parsed back into Guids here and again in the loop below.
                var splitedOrders = CheckAndSplit(rootBillId, notPayedChildOrders.ConvertAll(input => new Guid(input)), cardPaymentItemAdditionalData);
                foreach (var orderId in splitedOrders.Select(o => o.Id.ToString()))
                {
                    try
                    {
                        paySplitedOrder(new Guid(orderId), cardPaymentItemAdditionalData);//здесь делаем нехитрую логику - и если что сразу exception
                    }
                    catch (Exception e)
                    {
                        DalrarelLogger.Error("catch Exception when tryPay:", e);
                        // Only the first failure is kept; the break leaves the remaining split
                        // orders untouched.
                        result = e;
                        break;
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Reloads the order and dispatches on its current status. Any status other than Deleted,
        /// Closed, Bill or New throws ApplicationException rather than PayException.
        /// </summary>
        private PayOrderInfo performLogicByOrderStatus(string rId, string billId, decimal sum, FiscalDataRow[] fiscalData)
        {
            var orderInfo = PluginContext.Operations.GetOrderById(new Guid(billId));

            DalrarelLogger.Info($"order: {billId}; current status: {orderInfo.Status}");
            switch (orderInfo.Status)
            {
                //order was deleted
                case OrderStatus.Deleted:
                    // The local record only adds the update timestamp and waiter to the message;
                    // without a record both are left empty.
                    OrderData deletedOrderData = dbManager.getOrderById(orderInfo.Id.ToString());//здесь можем тоже найти Incognito с именем предыдущего официанта
                    var waiterActivatedDeleted = deletedOrderData == null ? "" : (" " + (deletedOrderData.getUpdatetmst() == null ? "" : deletedOrderData.getUpdatetmst().ToString()) + "официантом: " + deletedOrderData.getWaiter());
                    throw new PayException(SubStatuses.PAY_ERROR_ORDER_DELETED, "Заказ " + orderInfo.Number + " удален" + waiterActivatedDeleted + "!");

                // order is already closed
                case OrderStatus.Closed:
                    return processOrdersForClosedStatus(rId, billId, sum);

                // order is not closed yet (Wow!!!)
                case OrderStatus.Bill:
                // New and Bill share the same path; processOrdersForNewStatus issues the pre-bill
                // for New orders itself.
                case OrderStatus.New:

                    DalrarelLogger.Info("process order with status Bill or New");
                    DalrarelLogger.Info($"Request sum is: {sum}, order.ResultSum is: {orderInfo.ResultSum}");

                    // The request must equal ResultSum exactly; a subclass may override CheckSum.
                    CheckSum(sum, orderInfo);

                    // Payment is refused unless every cafe session on the front is open.
                    checkIsAllCafeSessionsOpen();

                    try
                    {
                        //split/pay
                        return processOrdersForNewStatus(rId, billId, sum, fiscalData);
                    }
                    catch (ChangeOrderStatusException e)
                    {
                        //переформатируемся
                        DalrarelLogger.Error("Order " + billId + "  changed status", e);
                        // ChangeOrderStatusException means the order left New/Bill before payment
                        // began. Dispatching again re-reads the status, so an order that is now
                        // closed goes down the closed path. Each further status change causes one
                        // more recursion.
                        return performLogicByOrderStatus(rId, billId, sum, fiscalData);
                    }
                default:
                    throw new ApplicationException("Unknown order status: " + orderInfo.Status);
            }
        }

        protected virtual void CheckSum(decimal payedSum, IOrder order)
        {
            // The two comparisons together mean "not equal". Decimal equality ignores scale, so a
            // request of 100.00 against a ResultSum of 100.0 passes.
            if (payedSum < order.ResultSum || payedSum > order.ResultSum)
            {
                DalrarelLogger.Info("check sum -> detect WRONG_REQUEST_SUM");
                throw new PayException(SubStatuses.WRONG_REQUEST_SUM,
                    "Different request sum and order sum (requestSum: " + payedSum + ", orderSum: " + order.ResultSum + ")!");
            }
            DalrarelLogger.Info("check sum -> all is ok!");
        }

        private void checkIsAllCafeSessionsOpen()
        {
            if (!PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                throw new PayException(SubStatuses.PAY_ERROR, "Оплатить заказ не смогли по причине отсутствия открытой кассы.");
            }
        }

        /// <summary>
        /// A closed order must hold exactly one payment, and that payment must be of the plugin's
        /// type. The request must also equal ResultSum. The info is then built with ALREADY_PAID,
        /// so a repeated request for a paid order succeeds without paying twice.
        /// </summary>
        private PayOrderInfo processOrdersForClosedStatus(string rId, string billId, decimal sum)
        {
            IOrder orderData = PluginContext.Operations.GetOrderById(new Guid(billId));
            DalrarelLogger.Info("generatePayInfo 4 Closed status");
            // A null payment list and a list of zero or two or more payments all give
            // FAIL_PAYMENTS_COUNT.
            if (orderData.Payments == null || orderData.Payments.Count != 1)
            {
                throw new PayException(SubStatuses.FAIL_PAYMENTS_COUNT);
            }
            CheckAlienPay(orderData);
            if (sum < orderData.ResultSum || sum > orderData.ResultSum)
            {
                throw new PayException(SubStatuses.WRONG_REQUEST_SUM,
                    "Different request sum and order sum (requestSum: " + sum + ", orderSum: " + orderData.ResultSum + ")!");
            }
            return generatePayInfo(rId, billId, false);
        }

        /// <summary>
        /// Throws ALIEN_PAY as soon as any payment's type differs from GetAvailablePaymentType; an
        /// order with no payments passes.
        /// </summary>
        protected virtual void CheckAlienPay(IOrder order)
        {
            DalrarelLogger.Info($"check4AlienPay: order: [{order.Id.ToString()}]");
            var currentPaymentType = GetAvailablePaymentType();
            var hasAnotherPaymentExist = order.Payments.Any(e => !currentPaymentType.Equals(e.Type));
            if (hasAnotherPaymentExist)
            {
                throw new PayException(SubStatuses.ALIEN_PAY, "Заказ " + order.Number + " содержит чужой тип оплати!");
            }
        }

        /// <summary>
        /// Each guid is reloaded, and orders no longer in New or Bill state are skipped. The front
        /// is asked whether a split is needed: if not, the order is kept as is; otherwise it is
        /// replaced by the orders splitOrder returns. For example, a root that needs splitting into
        /// two registers yields the two part orders, not the root. The list is then saved under
        /// billId, which is the mapping getChildOrders reads.
        /// </summary>
        protected virtual List<IOrder> CheckAndSplit(string billId, List<Guid> orders4Split, CardPaymentItemAdditionalData additionalData)
        {
            var splittedOrders = new List<IOrder>();
            foreach (var guid in orders4Split)
            {
                var order = PluginContext.Operations.GetOrderById(guid);

                if (order.Status != OrderStatus.New && order.Status != OrderStatus.Bill)
                {
                    DalrarelLogger.Info($"order {order.Id} skipped because it has status => {order.Status}");
                    continue;
                }

                var operationResult = PluginContext.Operations.NeedToSplitOrderBeforePayment(order);
                var needSplit = operationResult.CheckSplitRequiredResult;
                DalrarelLogger.Info($"{order.Id} Need split order: {needSplit}");

                if (needSplit == CheckSplitRequiredResult.SplitIsNotRequired)
                {
                    splittedOrders.Add(order);
                }
                else
                {
                    splittedOrders.AddRange(splitOrder(order));
                }
            }

            // Saved even when the list is empty, and before any payment is attempted.
            dbManager.saveOrdersData(billId, splittedOrders);

            return splittedOrders;
        }

        /// <summary>
        /// Оплатить заказ в кафе
        /// </summary>
        private PayOrderInfo processOrdersForNewStatus(string rId, string billId, decimal sum, FiscalDataRow[] fiscalData)
        {
            // Refuses to start when the database cannot be written, because the split mapping
            // saved by CheckAndSplit would be lost.
            testAccessToDB();

            var infoOrder = PluginContext.Operations.GetOrderById(new Guid(billId));
            if (infoOrder.Status == OrderStatus.New)
            {
                // BillOrder prints the pre-bill and returns the order reloaded afterwards, so the
                // status check inside the callback sees the new state.
                infoOrder = BillOrder(new Guid(billId));
            }

            // Carries either a PayOrderInfo or an Exception out of the callback. Exceptions caught
            // inside are stored here and rethrown only after the continuous operation has
            // finished.
            object result = null;
            var session = DalrarelLogger.GetLoggingSession();
            PluginContext.Operations.ExecuteContinuousOperation(operations =>
            {
                DalrarelLogger.ContinueLoggingSession(session);

                var cardPaymentItemAdditionalData = new CardPaymentItemAdditionalData { CardNumber = billId };
                // This check runs before the inner try, so ChangeOrderStatusException is not
                // turned into a result; it leaves the continuous operation and reaches the catch
                // in performLogicByOrderStatus.
                var state = infoOrder.Status;
                if (!OrderStatus.New.Equals(state) && !OrderStatus.Bill.Equals(state))
                {
                    throw new ChangeOrderStatusException();
                }

                // successOrders collects the numbers paid so far. problemOrder holds the number of
                // the order being paid at the moment of a failure.
                var successOrders = new List<int>();
                int? problemOrder = null;//фикция проблемного заказа
                try
                {
                    // Keyed by order number, so split results with a number already collected are
                    // not added twice.
                    var orders = new Dictionary<int, IOrder>();//набор для оплаты и сплита
                    // The root id comes first, so the root order itself also goes through
                    // splitting and payment.
                    var childUids = new List<Guid> { new Guid(billId) };

                    foreach (var order in getChildOrders(billId))
                    {
                        DalrarelLogger.PrintDumpInfo("PayOrderLogic processOrdersForNewStatus found childOrder with order data: " + order.Id.ToString(), order);
                        // Closed children are not paid again, but they are still checked for
                        // foreign payment types.
                        if (!OrderStatus.Closed.Equals(order.Status))
                        {
                            orders.Add(order.Number, order);
                            childUids.Add(order.Id);
                        }

                        CheckAlienPay(order);
                    }

                    IOrder rootOrder = PluginContext.Operations.GetOrderById(new Guid(billId));
                    CheckAlienPay(rootOrder);
                    // Splitting happens after every alien-pay check, so a foreign payment stops
                    // the process before anything is split or saved.
                    var splitedOrders = CheckAndSplit(billId, childUids, cardPaymentItemAdditionalData);//сплит и привязка
                    foreach (var splitedOrder in splitedOrders)
                    {
                        OrderLogger.DumpOrder("PayOrderLogic processOrdersForNewStatus splitedOrders order data: " + splitedOrder.Id.ToString(), splitedOrder);
                        if (!orders.ContainsKey(splitedOrder.Number))
                        {
                            orders.Add(splitedOrder.Number, splitedOrder);
                        }
                    }

                    foreach (var order in orders.Values)
                    {
                        problemOrder = order.Number;
                        // Attaches the root id and fiscal data to each order before it is paid.
                        SplitOrderHelper.AddRootId(order, billId, fiscalData);//привязка рутового id для дочерних заказов - будем добавлять если привязки нету - для безопасности
                        paySplitedOrder(order.Id, cardPaymentItemAdditionalData);
                        successOrders.Add(order.Number);
                    }

                    // Children are re-read after payment. Any child that was not among the
                    // successful ones and is still not closed turns the result into
                    // UNFINISHED_PAY_ERROR instead of pay info.
                    foreach (var order in getChildOrders(billId))
                    {
                        if (successOrders.Contains(order.Number))
                        {
                            //информация по успешно оплаченному ордеру синхронизирована - и не нуждается в обработке
                        }
                        else if (!OrderStatus.Closed.Equals(order.Status))
                        {
                            // A leftover open sub-order is reported instead of the pay info below.
                            result = new PayException(SubStatuses.UNFINISHED_PAY_ERROR, "После оплаты остались не закрытые подзаказы!");
                        }
                    }

                    // The pay info is built only when no leftover open child replaced the result;
                    // isNew=true leaves the sub-state unset.
                    result = result ?? generatePayInfo(rId, billId, true);
                }
                catch (PayException e)
                {
                    DalrarelLogger.Error("Got pay error", e);

                    // Business errors raised during payment are passed on unchanged.
                    result = e;
                }
                catch (EntityAlreadyInUseException e)
                {
                    // Wrapped as PAY_ERROR with the front's message.
                    result = new PayException(SubStatuses.PAY_ERROR, e.Message, e);
                }
                catch (Exception e)
                {
                    // In the first branch an error notice goes to the front, with the order
                    // number, first table, sum, paid sub-order numbers and the problem sub-order,
                    // and UNFINISHED_PAY_ERROR is returned. The other branch gives plain
                    // PAY_ERROR.
                    DalrarelLogger.Error("Can't pay order!", e);

                    if (successOrders.Capacity > 0)//total count successPayOrder = issued Checks
                    {
                        var updatedOrder = PluginContext.Operations.GetOrderById(new Guid(billId));
                        var message = "Возникли трудности при оплате заказа № " + infoOrder.Number +
                                      ", стол: " + infoOrder.Tables.First().Number + ", сумма: " +
                                      infoOrder.ResultSum +
                                      "(Оплаченные подзаказы: " + buildOrdersData(successOrders) +
                                      ", проблемный подзаказ: " + problemOrder + ")";

                        PluginContext.Operations.AddErrorMessage(message, PaymentTypeProvider.getSenderName4Notification());

                        result = new PayException(SubStatuses.UNFINISHED_PAY_ERROR, message + "===>>>" + e, e);
                    }
                    else
                    {
                        result = new PayException(SubStatuses.PAY_ERROR, e.Message, e);
                    }
                }
            });

            // A PayOrderInfo is returned and an Exception is rethrown. If the callback left
            // nothing, PAY_ERROR "OperationResult is null" is thrown instead.
            if (result != null)
            {
                if (result is PayOrderInfo)
                {
                    return (PayOrderInfo)result;
                }

                if (result is Exception)
                {
                    throw (Exception)result;
                }
            }

            throw new PayException(SubStatuses.PAY_ERROR, "OperationResult is null");
        }

        /// <summary>
        /// The split uses the front's current credentials, not the PIN user's.
        /// </summary>
        protected virtual IReadOnlyList<IOrder> splitOrder(IOrder o)
        {
            return PluginContext.Operations.SplitOrderBetweenCashRegisters(PluginContext.Operations.GetCredentials(), o);
        }

        protected virtual void checkRestrictionBySplit(IOrder o, CheckSplitRequiredResult needSplit)
        {
        }

        /// <summary>
        /// An order with no payments gets an external payment item for its full ResultSum.
        /// Otherwise its existing payments must all be of the plugin's type, and the first one is
        /// returned. A repeated attempt therefore reuses the earlier payment instead of adding a
        /// second one.
        /// </summary>
        protected virtual IPaymentItem prepareOrder(CardPaymentItemAdditionalData additionalData, ICredentials credentials, Guid orderId)
        {
            IOrder order = PluginContext.Operations.GetOrderById(orderId);
            DalrarelLogger.Info("Prepare order to pay: " + order.Number + ":" + order.Id);

            if (order.Payments == null || order.Payments.Count == 0)
            {
                return attachPaymentItem(order, additionalData, credentials);
            }

            CheckAlienPay(order);
            return order.Payments.First();
        }

        /// <summary>
        /// Adds the external payment for ResultSum. The additional data carries the root id as its
        /// card number, which is how getChildOrders finds the order again.
        /// </summary>
        protected virtual IPaymentItem attachPaymentItem(IOrder order, CardPaymentItemAdditionalData additionalData, ICredentials credentials)
        {
            return PluginContext.Operations.AddExternalPaymentItem(order.ResultSum, true,
                additionalData, null,
                PaymentTypeProvider.getAvailablePaymentType(false), order, credentials);
        }

        /// <summary>
        /// Joins order numbers with commas; for example, 12 and 15 become "12,15" after RemoveLast
        /// drops the trailing delimiter.
        /// </summary>
        private string buildOrdersData(List<int> orders)
        {
            var delimiter = ",";
            var sb = new StringBuilder();
            foreach (var numberOrder in orders)
            {
                sb.Append(numberOrder).Append(delimiter);
            }

            sb.RemoveLast(delimiter);
            return sb.ToString();
        }

        /// <summary>
        /// Reads the local child records of the root. When every record is in Deleted state, it
        /// first lets checkInDeleted throw the detailed deleted-order error for the first one and
        /// otherwise throws PAY_ERROR itself. Returns normally if at least one record is not
        /// deleted.
        /// </summary>
        private void CheckOnDeletion(string rootId)
        {
            var childrenOrders = dbManager.getOrdersByRootId(rootId);

            var deletedChildren = childrenOrders.Where(x => x.getState().Equals("Deleted"));
            DalrarelLogger.Info($"children.count={childrenOrders.Count()}; deletedChildren.count={deletedChildren.Count()}");

            if (childrenOrders.Count() == deletedChildren.Count())
            {
                var orderGuid = deletedChildren.First().getGuid();
                checkInDeleted(orderGuid);//здесь можем тоже найти Incognito с именем предыдущего официанта
                throw new PayException(SubStatuses.PAY_ERROR, "Найденный заказ в БД " +
                                                                              orderGuid +
                                                                              " не доступен для работы!");
            }
        }

        /// <summary>
        /// Merges two sources. The first is local records saved under this root id; the second is
        /// live orders with exactly one payment of the plugin's type whose card-number data equals
        /// billId. Guids already matched by payment are removed from the database set. Any that
        /// remain trigger CheckOnDeletion and are then fetched one by one; orders the front cannot
        /// find are only logged. The result lists payment-matched orders first, then orders found
        /// only through the database.
        /// </summary>
        private List<IOrder> getChildOrders(string billId)
        {
            DalrarelLogger.Info("getChildOrders by root id: " + billId);
            // An empty number list means only records stored under this root id are read.
            var childUids = getOrdersFromDb(billId, new List<int>()).Values.ToHashSet();
            DalrarelLogger.Info("db childUids: " + CollectionUtils<string>.makeStringFromListElements(childUids.ToList(), ","));

            var orders = PluginContext.Operations.GetOrders(false, false).ToList();
            var childByAdditionalData = orders.FindAll(o => o.Payments != null && o.Payments.Count == 1 && o.Payments.First().Type != null
                && PaymentTypeProvider.IsDalrarelType(o.Payments.First().Type)
                && o.Payments.First().AdditionalData != null
                && o.Payments.First().AdditionalData is CardPaymentItemAdditionalData
                && ((CardPaymentItemAdditionalData)o.Payments.First().AdditionalData).CardNumber == billId);
            DalrarelLogger.Info("childByAdditionalDataUids childUids: " + CollectionUtils<string>.makeStringFromListElements(childByAdditionalData.ConvertAll(input => input.Id.ToString()), ","));

            if (childUids.Count > 0)
            {
                DalrarelLogger.Info("childUids.Count>0");
                foreach (var childOrder in childByAdditionalData)
                {
                    var childUid = childOrder.Id.ToString();
                    if (childUids.Contains(childUid))
                    {
                        DalrarelLogger.Info("found childUid in childByAdditionalData");
                        DalrarelLogger.Info($"remove {childUid} from dbChildUids");
                        childUids.Remove(childUid);
                    }
                }
                DalrarelLogger.Info($"total childUids.Count: {childUids.Count}");

                //по идее здесь мы должны проследовать до конца без истерии
                if (childUids.Any())
                {
                    // Only runs when some database children were not matched by payment, so a root
                    // whose remaining children are all deleted fails here.
                    CheckOnDeletion(billId);
                }

                foreach (var orderGuid in childUids)
                {
                    try
                    {
                        DalrarelLogger.Info("try find and attach order by dbOrderGuid...");
                        var orderByDb = PluginContext.Operations.GetOrderById(new Guid(orderGuid));
                        childByAdditionalData.Add(orderByDb);
                        DalrarelLogger.Info("find and attach order by dbOrderGuid is ok!");
                    }
                    catch (EntityNotFoundException)
                    {
                        DalrarelLogger.Warn("Найденный в БД заказ $" + orderGuid + " не доступен для работы!");
                    }
                }
            }
            else
            {
                DalrarelLogger.Info("dbChildUids.Count==0");
            }

            DalrarelLogger.Info(":::===>>> childUids: " + CollectionUtils<string>.makeStringFromListElements(childByAdditionalData.ConvertAll(input => input.Id.ToString()), ","));
            return childByAdditionalData;
        }

        /// <summary>
        /// Throws PAY_ERROR_ORDER_DELETED, with number, timestamp and waiter, only when a local
        /// record exists and its state equals the Deleted status name; otherwise it returns
        /// silently.
        /// </summary>
        private void checkInDeleted(string orderGuid)
        {
            var orderData = dbManager.getOrderById(orderGuid);
            if (orderData != null && OrderStatus.Deleted.ToString().Equals(orderData.getState()))
            {
                var waiterActivatedDeleted = orderData == null ? "" : (" " + (orderData.getUpdatetmst() == null ? "" : orderData.getUpdatetmst().ToString()) + "официантом: " + orderData.getWaiter());
                throw new PayException(SubStatuses.PAY_ERROR_ORDER_DELETED, "Заказ " + orderData.getNumber() + " удален" + waiterActivatedDeleted + "!");
            }
        }

        /// <summary>
        /// Falls back to the root order itself when it has no children. The first order in the list
        /// supplies the status, the fallback number and the waiter, while guests are built from all
        /// of them. isNew=false marks the result ALREADY_PAID.
        /// </summary>
        private PayOrderInfo generatePayInfo(string rId, string billId, bool isNew)
        {
            var childOrders = getChildOrders(billId);
            foreach (var item in childOrders)
            {
                DalrarelLogger.Info($"=====>>>> child order {item.Id} status is: {item.Status}");
            }

            if (childOrders.Count == 0)
            {
                var orderGuid = new Guid(billId);
                childOrders = new List<IOrder> { PluginContext.Operations.GetOrderById(orderGuid) };
            }

            var orderData = childOrders.First();
            var payOrderInfo = new PayOrderInfo(
                rId,
                billId,
                getRootOrderNumber(billId, orderData.Number),
                orderData.Status.ToString()
            );
            if (!isNew)
            {
                payOrderInfo.SubState = SubStatuses.ALREADY_PAID;
            }

            payOrderInfo.Guests = OrderOperationSupport.BuildOrderGuestsInfo(childOrders);

            var waiterData = OrderUtils.getWaiterData(orderData);
            payOrderInfo.WaiterId = waiterData.Item1;
            payOrderInfo.Waiter = waiterData.Item2;
            payOrderInfo.BonusSum = GetBonusSum(orderData);

            return payOrderInfo;
        }

        /// <summary>
        /// No bonus in the base logic; a subclass can override this.
        /// </summary>
        protected virtual decimal GetBonusSum(IOrder order) =>
            decimal.Zero;

        /// <summary>
        /// Prefers the number stored in the local record for the root id; for example, with no
        /// record, child number 57 is reported as is.
        /// </summary>
        private int getRootOrderNumber(string billId, int number)
        {
            OrderData rootOrder = dbManager.getOrderById(billId);
            return rootOrder == null ? number : rootOrder.getNumber();
        }

        /// <summary>
        /// A failed test write posts a notice to the front telling staff to restart the computer,
        /// then throws PAY_ERROR carrying the original error.
        /// </summary>
        private void testAccessToDB()
        {
            try
            {
                dbManager.tryTestWrite();
            }
            catch (Exception e)
            {
                DalrarelLogger.Info("Не могу записать тестовые данные в бд: " + e.Message + "\n");
                PluginContext.Operations.AddErrorMessage("Системные файлы заблокированы. Необходимо перезагрузить компьютер.",
                    PaymentTypeProvider.getSenderName4Notification());
                throw new PayException(SubStatuses.PAY_ERROR, e.Message, e);
            }
        }

        /// <summary>
        /// Prints the pre-bill with the value 120 passed as given and logs the front's result. It
        /// returns the order reloaded afterwards, because pre-billing changes its state.
        /// </summary>
        protected virtual IOrder BillOrder(Guid orderId)
        {
            var preBillResult = PluginContext.Operations.BillOrder(PluginContext.Operations.GetCredentials(),
                PluginContext.Operations.GetOrderById(orderId), 120);

            DalrarelLogger.Info("Результат предварительного чека: ");
            DalrarelLogger.Info(preBillResult);

            return PluginContext.Operations.GetOrderById(orderId);
        }

        /// <summary>
        /// Tries to pay once. On PaymentActionFailedException whose message matches one of the
        /// pre-check messages, it pre-bills and pays a second time. If that retry fails, its error
        /// is only logged and the first exception is rethrown. Any other message is rethrown at
        /// once.
        /// </summary>
        protected virtual void PayOrderWithBillIfRequired(Guid orderId, ICredentials credentials)
        {
            IOrder order = PluginContext.Operations.GetOrderById(orderId);

            DalrarelLogger.Info("Пытаемся оплатить заказ: " + orderId);
            OrderLogger.DumpOrder("Данные заказа перед оплатой: " + orderId, order);
            try
            {
                PluginContext.Operations.PayOrder(credentials, order);
                OrderLogger.DumpOrder("Данные заказа после оплаты: " + orderId, PluginContext.Operations.GetOrderById(orderId));
            }
            catch (PaymentActionFailedException e)
            {
                DalrarelLogger.Error("После первой попытки оплаты ордера " + orderId +
                                      " получили ошибку: " + e.Message + "\n", e);

                // Both sides are lowercased, so the match ignores case but must cover the whole
                // message; any extra text makes it miss.
                if (precheckMessages.Contains(e.Message.ToLower()))
                {
                    DalrarelLogger.Info("Выполняем предварительный чек");

                    try
                    {
                        IOrder preBillOrder = BillOrder(orderId);
                        PluginContext.Operations.PayOrder(credentials, preBillOrder);
                    }
                    catch (Exception ex)
                    {
                        DalrarelLogger.Info("В процессе предварительного чека и попытки оплаты получили ошибку: " + ex.Message +
                                              "\n");
                        throw e;
                    }
                }
                else
                {
                    throw e;
                }
            }
            DalrarelLogger.Info("Оплата заказа:" + orderId + " прошла успешно!");
        }

        /// <summary>
        /// Authenticates by PIN on every call, ensures one plugin payment is attached, then pays
        /// with the pre-bill fallback.
        /// </summary>
        protected virtual void paySplitedOrder(Guid orderId, CardPaymentItemAdditionalData additionalData)
        {
            ICredentials paymentCredentials = PluginContext.Operations.AuthenticateByPin(PinOfPaymentUser);
            prepareOrder(additionalData, paymentCredentials, orderId);
            PayOrderWithBillIfRequired(orderId, paymentCredentials);
        }

        /// <summary>
        /// Оплатить заказ в кафе (в процессе оплаты формируется чек)
        /// </summary>
        public PayOrderInfo payBills(string rId, string billId, decimal? sum, List<int> origOrderNumbers, FiscalDataRow[] fiscalData)
        {
            // Same input checks as payBill, before any order is read.
            checkInputData(billId, sum);
            // Maps order number to guid from records under this root and records for the requested
            // numbers; a requested number stored under another root throws PAY_ERROR.
            var ordersFromDb = getOrdersFromDb(billId, origOrderNumbers); //number to uid

            // Numbers known only from the database are paid as well, alongside the requested ones.
            var allOrderNumbersToPay = origOrderNumbers.ToHashSet();
            if (ordersFromDb.Count > 0)
            {
                allOrderNumbersToPay = allOrderNumbersToPay.Union(ordersFromDb.Keys).ToHashSet();
            }

            var orders = new Dictionary<int, Guid>(allOrderNumbersToPay.Count); //payable orders
            var alreadyPayedOrders = new List<IOrder>(); //already paid orders
            // Only requested numbers count as missing. Database-only numbers that the front no
            // longer has are just marked not found.
            var notFoundOrderNumbers = origOrderNumbers.ToHashSet();
            foreach (var order in PluginContext.Operations.GetOrders(false, false))
            {
                if (allOrderNumbersToPay.Contains(order.Number))
                {
                    allOrderNumbersToPay.Remove(order.Number);
                    notFoundOrderNumbers.Remove(order.Number);
                    OrderLogger.DumpOrder("PayOrderLogic payBills order data: " + order.Id.ToString(), order);
                    // One deleted order aborts the whole request before any payment.
                    if (order.Status == OrderStatus.Deleted)
                    {
                        OrderData deletedOrderData = dbManager.getOrderById(order.Id.ToString());
                        var waiterActivatedDeleted = deletedOrderData == null ? "" : (" " + (deletedOrderData.getUpdatetmst() == null ? "" : deletedOrderData.getUpdatetmst().ToString()) + "официантом: " + deletedOrderData.getWaiter());
                        throw new PayException(SubStatuses.PAY_ERROR_ORDER_DELETED, "Заказ " + order.Number + " удален" + waiterActivatedDeleted + "!");
                    }

                    if (order.Status == OrderStatus.Closed)
                    {
                        CheckAlienPay(order);
                        alreadyPayedOrders.Add(order);
                    }
                    else
                    {
                        orders.Add(order.Number, order.Id);
                    }
                }
            }

            // Every number still unmatched is marked not found in the database, including
            // requested ones, before the throw below.
            foreach (var notFoundNumber in allOrderNumbersToPay)
            {
                dbManager.markOrderAsNotFound(billId, notFoundNumber);
            }
            if (notFoundOrderNumbers.Count > 0)
            {
                var sb = new StringBuilder();
                sb.Append("Отсутсвует данные по счетам [");
                sb.Append(CollectionUtils<int>.makeStringFromListElements(notFoundOrderNumbers.ToList(), ","));
                sb.Append("]");
                throw new PayException(SubStatuses.ORDER_NOT_FOUND, sb.ToString());
            }

            // Open and already-paid orders both count toward the total. For example, open orders
            // of 120 and a closed order of 80 match a request of 200, while a request of 190
            // fails.
            decimal total = default;
            foreach (var orderGuid in orders.Values)
            {
                total += PluginContext.Operations.GetOrderById(orderGuid).ResultSum;
            }

            foreach (var alreadyPayedOrder in alreadyPayedOrders)
            {
                total += alreadyPayedOrder.ResultSum;
            }

            if (total != sum.Value)
            {
                throw new PayException(SubStatuses.WRONG_REQUEST_SUM,
                    "Different request sum and total orders sum (requestSum: " + sum + ", ordersSum: " +
                    total + ")!");
            }

            // Each open order goes through payBill with its own ResultSum, so validation and
            // status dispatch run again per order; the returned info is discarded.
            foreach (var orderGuid in orders.Values)
            {
                var currentOrder = PluginContext.Operations.GetOrderById(orderGuid);
                payBill(rId, orderGuid.ToString(), currentOrder.ResultSum, fiscalData);
            }

            // Info comes from the first open order, reloaded after payment, or from the first
            // already-paid order when nothing was open.
            IOrder orderData = orders.Count == 0
                ? alreadyPayedOrders.First()
                : PluginContext.Operations.GetOrderById(orders.Values.First());
            var payOrderInfo = new PayOrderInfo(
                rId,
                billId,
                getRootOrderNumber(billId, orderData.Number),
                orderData.Status.ToString()
            );

            var waiterData = OrderUtils.getWaiterData(orderData);
            payOrderInfo.WaiterId = waiterData.Item1;
            payOrderInfo.Waiter = waiterData.Item2;

            // Guests come from the already-paid orders plus the live orders whose ids were paid in
            // this call.
            payOrderInfo.Guests = OrderOperationSupport.BuildOrderGuestsInfo(
                alreadyPayedOrders.Union(PluginContext.Operations.GetOrders(false, false).Where(arg => orders.Values.Contains(arg.Id))));
            return payOrderInfo;
        }

        /// <summary>
        /// Records stored under the root id are added first. Records found by number must name
        /// billId as their root, or PAY_ERROR is thrown, and they never replace a number already
        /// present.
        /// </summary>
        private Dictionary<int, string> getOrdersFromDb(string billId, List<int> orderNumbers)
        {
            var ordersByRootId = dbManager.getOrdersByRootId(billId);
            DalrarelLogger.Info("db: ordersByRootId: " + CollectionUtils<string>.makeStringFromListElements(ordersByRootId.ConvertAll(input => input.getGuid()), ","));

            var ordersByNumbers = CollectionUtils<int>.isEmpty(orderNumbers) ? new List<OrderData>() : dbManager.getOrdersByNumbers(orderNumbers);
            DalrarelLogger.Info("db: ordersByNumbers: " + CollectionUtils<string>.makeStringFromListElements(ordersByNumbers.ConvertAll(input => input.getGuid()), ","));

            var orders = new Dictionary<int, string>();
            if (!CollectionUtils<OrderData>.isEmpty(ordersByRootId))
            {
                foreach (var dbOrderData in ordersByRootId)
                {
                    orders.Add(dbOrderData.getNumber(), dbOrderData.getGuid());
                }
            }

            if (!CollectionUtils<OrderData>.isEmpty(ordersByNumbers))
            {
                foreach (var dbOrderData in ordersByNumbers)
                {
                    if (!billId.Equals(dbOrderData.getRootGuid()))
                    {
                        throw new PayException(SubStatuses.PAY_ERROR, "Заказ с номером " + dbOrderData.getNumber() + " не принадлежит рутовому заказу " + billId);
                    }

                    if (!orders.ContainsKey(dbOrderData.getNumber()))
                    {
                        orders.Add(dbOrderData.getNumber(), dbOrderData.getGuid());
                    }
                }
            }

            return orders;
        }
    }
}
