/*
 * Adapts the base order payment flow to delivery orders. The payable amount is the order sum minus
 * the bonus sum from BonusService, and payment goes through prepayment. paySplitedOrder either
 * checks an already prepaid order for foreign payment types, or attaches a preliminary payment
 * item through prepareOrder and attachPaymentItem and calls ProcessPrepay; after either branch it
 * hands over to the bill step. Splitting is tolerated rather than enforced: splitOrder falls back
 * to the unsplit order when the API refuses to split a delivery order. When any order needs a
 * split by cooking place, CheckAndSplit attaches payment items to it and then fails with
 * NEED_SPLIT_DELIVERY_ORDER.
 */
using ObjectDumping;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.pay {
    public class PayDeliveryOrderLogic : PayOrderLogic {
        private readonly BonusService bonusService;
        private readonly DeliveryHelper deliveryHelper;
        /// <summary>
        /// Lower-cased Ukrainian and Russian messages saying the order must be split by cooking
        /// place before payment, in some variants adding that remote payment is impossible.
        /// PayOrderWithBillIfRequired matches the lower-cased exception message exactly, so any
        /// difference in wording or punctuation stops the match.
        /// </summary>
        private readonly HashSet<string> splitMessages = new HashSet<string>()
        {
            "Необхідно розділити замовлення за місцями приготування до оплати. Дистанційна оплата неможлива.".ToLower(),
            "Необхідно розділити замовлення за місцями приготування до оплати.".ToLower(),
            "Необходимо разделить заказ по местам приготовления до оплаты. Дистанционная оплата невозможна.".ToLower(),
            "Необходимо разделить заказ по местам приготовления до оплаты.".ToLower()
        };

        internal PayDeliveryOrderLogic(string pinOfPaymentUser, DbManager dbManager, DeliveryHelper deliveryHelper,
            PropertyHolder propertyHolder, BonusService bonusService) : base(pinOfPaymentUser, dbManager,
            propertyHolder) {
            this.deliveryHelper = deliveryHelper;
            this.bonusService = bonusService;
        }

        protected override decimal GetBonusSum(IOrder order) {
            return bonusService.GetBonusSum(order);
        }

        /// <summary>
        /// The paid amount must equal ResultSum minus bonuses exactly. For example, with ResultSum
        /// 500 and bonus 50 only 450 passes; 449.99 or 500 throws WRONG_REQUEST_SUM.
        /// </summary>
        protected override void CheckSum(decimal payedSum, IOrder order) {
            decimal resultSum = order.ResultSum - GetBonusSum(order);
            if (payedSum != resultSum) {
                DalrarelLogger.Info("check delivery sum -> detect WRONG_REQUEST_SUM");
                throw new PayException(SubStatuses.WRONG_REQUEST_SUM,
                    $"Different request sum and order sum (requestSum: {payedSum}, orderSum: {resultSum})!");
            }
            DalrarelLogger.Info("Check sum is ok");
        }

        /// <summary>
        /// Fails early with NOT_FOUND_DELIVERY_PAYMENT_TYPE when the helper reports that no
        /// delivery payment type was found.
        /// </summary>
        public override void CheckLogicEnabled() {
            if (!deliveryHelper.isFoundDeliveryPaymentType()) {
                throw new PayException(SubStatuses.NOT_FOUND_DELIVERY_PAYMENT_TYPE,
                    $" foundDeliveryPaymentType: {deliveryHelper.isFoundDeliveryPaymentType()}");
            }
        }

        /// <summary>
        /// Uses the same provider call with true as attachPaymentItem, so CheckAlienPay and
        /// prepareOrder compare against the type that gets attached.
        /// </summary>
        protected override IPaymentType GetAvailablePaymentType() {
            return PaymentTypeProvider.getAvailablePaymentType(true);
        }

        /// <summary>
        /// Left empty, so delivery orders are not rejected here because of a split requirement;
        /// CheckAndSplit deals with NotSplitByCooking instead.
        /// </summary>
        protected override void checkRestrictionBySplit(IOrder o, CheckSplitRequiredResult needSplit) {
        }

        protected override void CheckAlienPay(IOrder order) {
            DalrarelLogger.Info($"checkAlienPay: delivery order: {order.Id}");
            var currentPaymentType = GetAvailablePaymentType();
            ISet<string> bonusTypes = PropertyHolder.GetBonusPaymentTypes();
            // A payment is foreign only when its type differs from the available type and its type
            // id is not among the configured bonus types. An order holding the delivery type plus
            // bonus payments passes; any other type throws ALIEN_PAY.
            bool foundAlienPayment = order.Payments.Where(e =>
                !currentPaymentType.Equals(e.Type)).Any(e=> !bonusTypes.Contains(e.Type.Id.ToString()));
            if (foundAlienPayment) {
                throw new PayException(SubStatuses.ALIEN_PAY, "Заказ " + order.Number + " содержит чужой тип оплати!");
            }
        }

        protected override IOrder BillOrder(Guid orderId) {
            // Returns the current order by id without any billing call.
            return PluginContext.Operations.GetOrderById(orderId);
        }

        protected override void paySplitedOrder(Guid orderId, CardPaymentItemAdditionalData additionalData) {
            var credentials = PluginContext.Operations.AuthenticateByPin(PinOfPaymentUser);
            IDeliveryOrder deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(orderId);

            // A prepaid order gets no second prepayment. It is only checked for foreign payment
            // types before moving on to the bill step.
            if (deliveryOrder.WasPrepaid) {
                DalrarelLogger.Info("Заказ:" + orderId + " ранее был предоплачен!");
                CheckAlienPay(deliveryOrder);
            }
            else
            {
                // ProcessPrepay is given a freshly read order, so it sees the preliminary item
                // that prepareOrder may have just added; the dumps around it also re-read the
                // current state.
                IPaymentItem paymentItem = prepareOrder(additionalData, credentials, orderId);
                OrderLogger.DumpOrder("Данные заказа доставки перед предоплатой: " + orderId,
                    PluginContext.Operations.GetDeliveryOrderById(orderId));
                PluginContext.Operations.ProcessPrepay(credentials, PluginContext.Operations.GetDeliveryOrderById(orderId),
                    paymentItem);
                OrderLogger.DumpOrder("Данные заказа доставки после предоплаты: " + orderId,
                    PluginContext.Operations.GetDeliveryOrderById(orderId));
                DalrarelLogger.Info("Добавление преодплаты заказа доставки: " + orderId + " прошло успешно!");
            }

            // Runs after both branches, so a prepaid order still reaches the bill step.
            PayOrderWithBillIfRequired(orderId, credentials);
        }

        protected override IPaymentItem prepareOrder(
            CardPaymentItemAdditionalData additionalData,
            ICredentials credentials, 
            Guid orderId) {

            IDeliveryOrder o = PluginContext.Operations.GetDeliveryOrderById(orderId);
            DalrarelLogger.Info("Prepare delivery order to pay: " + o.Number + ":" + o.Id);
            // Null Payments is treated as empty, and bonus payment items are ignored, so an order
            // holding only bonus payments still gets a new payment item.
            IEnumerable<IPaymentItem> payments = (o.Payments ?? (IReadOnlyCollection<IPaymentItem>)ImmutableList<IPaymentItem>.Empty)
                .Where(e => !PropertyHolder.GetBonusPaymentTypes().Contains(e.Type.Id.ToString()));

            if (!payments.Any())
            {
                return attachPaymentItem(o, additionalData, credentials);
            }
            // Past the alien check, every non-bonus payment has the available type, so First finds
            // an existing item and reuses it instead of adding a second one.
            CheckAlienPay(o);
            IPaymentType paymentType = GetAvailablePaymentType();
            return o.Payments.Where(p => p.Type.Equals(paymentType)).First();
        }

        protected override IPaymentItem attachPaymentItem(IOrder order, CardPaymentItemAdditionalData additionalData, ICredentials credentials) {
            decimal bonus = GetBonusSum(order);
            // The same amount CheckSum demands, for example 500 minus 50 bonus gives 450.
            decimal resultSum = order.ResultSum - bonus;
            IPaymentType paymentType = PaymentTypeProvider.getAvailablePaymentType(true);
            DalrarelLogger.Info($"Order {order.Id} bonus sum is {bonus}");
            var preliminaryPaymentItem = PluginContext.Operations.AddPreliminaryPaymentItem(resultSum,
                additionalData,
                paymentType,
                order as IDeliveryOrder,
                credentials);
            DalrarelLogger.Info("Added paymentItem " + ObjectDumper.Dump(preliminaryPaymentItem));

            return preliminaryPaymentItem;
        }

        protected override IReadOnlyList<IOrder> splitOrder(IOrder o) {
            try {
                return (IReadOnlyList<IOrder>)PluginContext.Operations.SplitOrderBetweenCashRegisters(PluginContext.Operations.GetCredentials(),
                    PluginContext.Operations.GetOrderById(o.Id));
            }
            catch (ConstraintViolationException ex) {
                DalrarelLogger.Error("1. Have problem with split delivery order: " + ex.Message, ex);
                // The refusal text is compared ignoring case. In that case the unsplit order is
                // re-read and returned as a one-item list, so payment continues with it; other
                // constraint violations are rethrown.
                if (string.Compare("Cannot split delivery order.", ex.Message, StringComparison.OrdinalIgnoreCase) == 0) {
                    return CollectionUtils<IOrder>.singleList(PluginContext.Operations.GetOrderById(o.Id));
                }
                throw;
            }
            catch (System.Exception ex) {
                DalrarelLogger.Info("2. Have problem with split delivery order: " + ex.Message);
                throw;
            }
        }
        
        protected override List<IOrder> CheckAndSplit(String billId, List<Guid> orders4Split, CardPaymentItemAdditionalData additionalData) {
            List<IOrder> responseOrders = new List<IOrder>();
            List<IOrder> ordersWithSplitConstraint = new List<IOrder>();

            foreach (Guid orderId in orders4Split) {
                IOrder order = PluginContext.Operations.GetOrderById(orderId);
                
                var needSplit = PluginContext.Operations.NeedToSplitOrderBeforePayment(order).CheckSplitRequiredResult;
                DalrarelLogger.Info($"{order.Id} Need split order: {needSplit}");
                // Only NotSplitByCooking holds an order back; any other result, including no split
                // needed, passes it through unchanged.
                if (needSplit == CheckSplitRequiredResult.NotSplitByCooking) {
                    ordersWithSplitConstraint.Add(order);
                } else {
                    responseOrders.Add(order);
                }
            }
            
            // All orders are classified first. Each constrained order then gets a payment item
            // through prepareOrder, which reuses an existing matching item, before the whole
            // request fails. Unconstrained orders in the same request are not returned either, and
            // an ALIEN_PAY from prepareOrder stops the loop early.
            if (ordersWithSplitConstraint.Any()) {
                ICredentials credentials = PluginContext.Operations.AuthenticateByPin(PinOfPaymentUser);
                ordersWithSplitConstraint.ForEach(o => prepareOrder(additionalData, credentials, o.Id));
                throw new PayException(SubStatuses.NEED_SPLIT_DELIVERY_ORDER);
            }
            return responseOrders;
        }

        protected override void PayOrderWithBillIfRequired(Guid orderId, ICredentials credentials) {
            try {
                base.PayOrderWithBillIfRequired(orderId, credentials);
            } catch (Exception ex) {
                // The lower-cased message must match one of splitMessages exactly to become
                // NEED_SPLIT_DELIVERY_ORDER, with the original exception kept as inner; anything
                // else is rethrown unchanged.
                if (splitMessages.Contains(ex.Message.ToLower())) {
                    throw new PayException(SubStatuses.NEED_SPLIT_DELIVERY_ORDER, ex.Message, ex);
                }
                throw;
            }
        }
    }
}
