/*
 * Applies the discount type named "DALRAREL Gift" to chosen product positions of an order and
 * returns the re-read order in response form. HandleCommand validates the payload, finds the
 * discount type and reopens a Bill order by cancelling the bill. It rejects orders that are not
 * New or that already carry this discount. It then adds the discount in one edit session, where
 * CollectForProductItems also splits positions that hold more units than requested, narrows the
 * discount to those items and submits everything together.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.exceptions;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers {
    /// <summary>
    /// Handles "applyGifts": applies the discount type named "DALRAREL Gift" selectively to the
    /// chosen product positions.
    /// </summary>
    internal class ApplyGiftsHandler : ICommandHandler {

        private readonly ICredentials credentials;
        private readonly OrderInfoLogic orderInfoLogic;
        /// <summary>
        /// Taken from the plugin context when the handler is constructed; every order read and edit
        /// goes through it.
        /// </summary>
        private readonly IOperationService ops = PluginContext.Operations;

        public ApplyGiftsHandler(ICredentials credentials, OrderInfoLogic orderInfoLogic) {
            this.credentials = credentials;
            this.orderInfoLogic = orderInfoLogic;
        }

        public string GetCommandType() {
            return "applyGifts";
        }

        public Type GetPayloadType() {
            return typeof(ApplyGiftsPayload);
        }

        public object HandleCommand(BasePayload payload) {
            ApplyGiftsPayload p = (ApplyGiftsPayload)payload;
            if (p.Positions == null || !p.Positions.Any()) {
                throw new DalrarelLogicException(ErrorCode.ILLEGAL_ARGUMENT, "There is no positions");
            }
            // Each count must be above zero, since it is the number of units of the position that
            // get the gift.
            if (p.Positions.Where(px => px.Count <= 0).Any()) {
                throw new DalrarelLogicException(ErrorCode.ILLEGAL_ARGUMENT, "There is positions with 0 count");
            }
            IDiscountType discountType = FindDiscount();
            IOrder order = ops.GetOrderById(p.OrderId);
            DalrarelLogger.Info(string.Format("Order status {0}", order.Status));
            // A bill-printed order is reopened by cancelling the bill and is then fetched again,
            // so the status check below sees the state after the cancel.
            if (order.Status == OrderStatus.Bill) {
                DalrarelLogger.Info("Order has status Bill. Trying to cancel it");
                ops.CancelBill(credentials, order);
                order = ops.GetOrderById(p.OrderId);
            }
            if (order.Status != OrderStatus.New) {
                throw new DalrarelLogicException(ErrorCode.ORDER_IS_NOT_NEW, string.Format("Order has status {0}", order.Status));
            }
            // This discount type may appear only once per order, so a repeated applyGifts on the
            // same order fails as a duplicate.
            List<IAppliedDiscountItem> appliedDiscounts = order.AppliedDiscounts.Where(a => a.Discount.DiscountType.Equals(discountType)).ToList();
            if (appliedDiscounts.Any()) {
                throw new DalrarelLogicException(ErrorCode.DUPLICATION, "Such discount already added to order " + appliedDiscounts.First().Discount.DiscountType.Name);
            }
            IEditSession editSession = ops.CreateEditSession();
            decimal discountSum = p.Positions.Select(v => v.DiscountAmount).Sum();
            DalrarelLogger.Info(String.Format("discount total sum {0}", discountSum));
            // Adding the discount, splitting positions and choosing items all happen in one
            // session, so these edits reach the order together on SubmitChanges.
            editSession.AddDiscount(discountType, order);
            List<IOrderProductItemStub> items = CollectForProductItems(editSession, order, p);
            editSession.ChangeSelectiveDiscount(order, discountType, items, null, null);
            ops.SubmitChanges(credentials, editSession);
            // The order is fetched again after submit so the response shows the discount and any
            // split positions; the table number is taken from the order's first table.
            return orderInfoLogic.ConvertOrdersToOrderResponseWithRequestId(p.RequestId, 
                order.Tables.First().Number, 
                new List<IOrder> { ops.GetOrderById(order.Id) });
        }

        private List<IOrderProductItemStub> CollectForProductItems(IEditSession editSession, IOrder order, ApplyGiftsPayload p) {
            List<IOrderProductItemStub> result = new List<IOrderProductItemStub>();
            // Only product items are indexed, so a position id that points at a compound item is
            // reported as not found.
            Dictionary<Guid, IOrderProductItem> orderItems = order.Items.OfType<IOrderProductItem>().ToDictionary(i => i.Id, i => i);
            foreach (PositionGiftInfo position in p.Positions) {
                orderItems.TryGetValue(position.PositionId, out IOrderProductItem orderItem);
                if (orderItem == null) {
                    throw new DalrarelLogicException(ErrorCode.POSITION_NOT_FOUND, String.Format("Position not found {0}", position.PositionId));
                }
                if (orderItem.Amount < position.Count) {
                    throw new DalrarelLogicException(ErrorCode.ILLEGAL_ARGUMENT,
                        String.Format("Input count greater than count in order for position {0}", position.PositionId));
                }
                // Example: amount 3 and count 1 splits off 3 - 1 = 2 units, and the original item,
                // added below, is the one that gets the discount; equal amounts need no split.
                if (orderItem.Amount > position.Count) {
                    DalrarelLogger.Info(String.Format("Count in order {0} greater than input count {1} ", 
                        orderItem.Amount, position.Count) 
                        + String.Format("for position {0} {1}. Splitting...", orderItem.Id, orderItem.Product.Name));
                    editSession.SplitOrderCookingItem(orderItem.Amount - position.Count, order, orderItem);
                }
                DalrarelLogger.Info(string.Format("add item to discount {0} {1}", orderItem.Id, orderItem.Product.Name));
                result.Add(orderItem);
            }
            return result;
        }

        /// <summary>
        /// Matches the exact, case-sensitive name across all discount types; the first match wins
        /// if several share it, and no match throws DISCOUNT_NOT_FOUND.
        /// </summary>
        private IDiscountType FindDiscount() {
            string discountName = "DALRAREL Gift";
            IDiscountType discountType = ops.GetDiscountTypes().FirstOrDefault(
                    d => d.Name.Equals(discountName));
            if (discountType == null) {
                throw new DalrarelLogicException(ErrorCode.DISCOUNT_NOT_FOUND, "Can't find discount " + discountName);
            }
            return discountType;
        }

    }
}
