/*
 * Moves chosen positions of a New order into a new order on the same tables and waiter, and
 * returns both orders in response form. SplitOrder first requires that the order exists, is New,
 * still matches the client's control sum and has no combos or discounts. SplitPositions then
 * splits over-sized positions in its own submitted session, and the order is re-read. A second
 * session creates the target order with one guest, moves the positions and is submitted. The
 * ConvertToString overloads only build log and error text.
 */
using System;
using System.Linq;

using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.exceptions;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.order {
	public class SplitService {

		private readonly ICredentials credentials;
		private readonly OrderInfoLogic orderInfoLogic;
		private readonly IOperationService operations = PluginContext.Operations;

		public SplitService(ICredentials credentials, OrderInfoLogic orderInfoLogic) {
			this.credentials = credentials;
			this.orderInfoLogic = orderInfoLogic;
		}

		/// <summary>
		/// Keys are item ids in default Guid text form (lowercase, hyphenated), so payload ids must
		/// use that exact spelling; ToDictionary throws if two items share an id.
		/// </summary>
		private Dictionary<string, IOrderRootItem> GetOrderItemsMap(IOrder order) {
			return order.Items.ToDictionary(v => ((IEntity)v).Id.ToString(), v => v);
		}

		/// <summary>
		/// Every payload id must be in the map; unlike SplitPositions, a missing id here aborts
		/// with a plain Exception before anything in this session is submitted.
		/// </summary>
		private void MovePositions(SplitOrderPayload p, Dictionary<string, IOrderRootItem> orderItems, IOrder sourceOrder, IEditSession editSession, INewOrderGuestItemStub guest, INewOrderStub targetOrderStub) {
			foreach (string itemId in p.Positions.Select(p1 => p1.Id)) {
				orderItems.TryGetValue(itemId, out IOrderRootItem item);
				if (item == null) {
					throw new Exception("Can't find position id " + itemId);
				}
				editSession.MoveOrderItemToAnotherOrder(item, sourceOrder, guest, targetOrderStub);
			}
		}

		public object SplitOrder(SplitOrderPayload p) {
			IOrder sourceOrder = operations.GetOrderById(Guid.Parse(p.BillId));
			if (sourceOrder == null) {
				throw new DalrarelLogicException(ErrorCode.ORDER_NOT_FOUND, "Can't find source order " + p.BillId);
			}
			if (sourceOrder.Status != OrderStatus.New) {
				throw new DalrarelLogicException(ErrorCode.ORDER_IS_NOT_NEW, "Can't split source order " + p.BillId + ", because it's status isn't new");
			}
			// The control sum catches orders changed since the client read them: any difference
			// from ResultSum stops the split before any edit.
			if (sourceOrder.ResultSum != p.ControllSum) {
				throw new DalrarelLogicException(ErrorCode.ORDER_HAS_BEEN_CHANGED, "Sum is not correct");
			}
			if (sourceOrder.Combos.Any()) {
				throw new DalrarelLogicException(ErrorCode.ORDER_IS_NOT_SPLITTABLE, "Can't split order because it has combo");
			}
			if (sourceOrder.AppliedDiscounts.Any()) {
				throw new DalrarelLogicException(ErrorCode.ORDER_IS_NOT_SPLITTABLE, "Can't split order because it has discounts");
			}
			// The splits are committed first and the order is read again, so the item map built
			// below reflects the reduced amounts.
			SplitPositions(sourceOrder, p.Positions);
			sourceOrder = operations.GetOrderById(Guid.Parse(p.BillId));

			IEditSession editSession = operations.CreateEditSession();
			// The new order copies the source's tables and waiter, and its order type when one is
			// set.
			INewOrderStub targetOrderStub = editSession.CreateOrder(sourceOrder.Tables, sourceOrder.Waiter);
			if (sourceOrder.OrderType != null) {
				editSession.SetOrderType(sourceOrder.OrderType, targetOrderStub);
			}
			// Moved items must belong to a guest of the new order, so one guest receives all of
			// them.
			INewOrderGuestItemStub guest = editSession.AddOrderGuest("Гiсть", targetOrderStub);
			Dictionary<string, IOrderRootItem> originalOrderItems = GetOrderItemsMap(sourceOrder);
			DalrarelLogger.Info("originalOrderItems ==> " + string.Join(",", originalOrderItems.Keys));
			DalrarelLogger.Info("keys ==> " + string.Join(",", sourceOrder.Items.Select(i => ((IEntity)i).Id.ToString())));
			MovePositions(p, originalOrderItems, sourceOrder, editSession, guest, targetOrderStub);
			// The new order, its guest and every move are submitted together; the resulting order
			// is then looked up by its stub.
			ISubmittedEntities submittedEntities = PluginContext.Operations.SubmitChanges(credentials, editSession);
			IOrder newOrder = submittedEntities.Get(targetOrderStub);
			// Read again so the response shows the source without the moved positions.
			sourceOrder = operations.GetOrderById(sourceOrder.Id);
			OrderLogger.DumpOrder("source order ==> ", sourceOrder);
			OrderLogger.DumpOrder("destination order ==> ", newOrder);
			DalrarelLogger.Info(string.Format("original positions ids {0}", string.Join(",", p.Positions.Select(p1 => p1.Id))));
			DalrarelLogger.Info(string.Format("New positions ids {0}", string.Join(",", newOrder.Items.Select(i => ((IEntity)i).Id.ToString()))));
			// The response lists the source first and the new order second, with the new order's
			// first table number.
			return orderInfoLogic.ConvertOrdersToOrderResponseWithRequestId(p.RequestId, newOrder.Tables.First().Number, new List<IOrder> { sourceOrder, newOrder });

		}

		/// <summary>
		/// Queues a split for each payload position found among product or compound items and
		/// submits only when something changed; ids not found are skipped here and left to
		/// MovePositions to reject.
		/// </summary>
		private List<IOrderCookingItem> SplitPositions(IOrder order, List<PositionForMoving> positions) {
			Dictionary<string, IOrderRootItem> orderItems = GetOrderItemsMap(order);
			List<IOrderCookingItem> items = new List<IOrderCookingItem>();
			IEditSession editSession = operations.CreateEditSession();
			foreach (PositionForMoving item in positions) {
				if (orderItems.ContainsKey(item.Id)) {
					orderItems.TryGetValue(item.Id, out IOrderRootItem orderItem);
					IOrderProductItem orderProdItem = orderItem as IOrderProductItem;
					if (orderProdItem != null) {
						SplitProductItem(orderProdItem, item, order, editSession);
					} else {
						IOrderCompoundItem orderCompoundItem = orderItem as IOrderCompoundItem;
						if (orderCompoundItem != null) {
							SplitCompoundItem(orderCompoundItem, item, order, editSession);
						}
					}
				}
			}
			if (editSession.HasChanges) {
				operations.SubmitChanges(credentials, editSession);
			}
			return items;
		}

		/// <summary>
		/// Example: amount 5 and quantity 2 splits off 5 - 2 = 3 units, and the original item keeps
		/// the id that MovePositions uses; equal amounts need no split, and a larger quantity
		/// throws ArgumentException.
		/// </summary>
		private void SplitProductItem(IOrderCookingItem orderItem, PositionForMoving item, IOrder order, IEditSession editSession) {
			if (orderItem.Amount < item.Quantity) {
				throw new ArgumentException("Quantity is too high for position "
					+ ConvertToString(orderItem) + ". "
					+ string.Format("Quantity for splitting {0}, but original quantity - {1}", item.Quantity, orderItem.Amount));
			} else if (orderItem.Amount > item.Quantity) {
				DalrarelLogger.Info("Splitting position " + ConvertToString(orderItem) + ". "
					+ string.Format("Old quantity = {0}, new quantity {1}", orderItem.Amount, item.Quantity));
				editSession.SplitOrderCookingItem(orderItem.Amount - item.Quantity, order, orderItem);
			}
		}

		/// <summary>
		/// Follows the same quantity rule as SplitProductItem, with an error text that includes
		/// size and components.
		/// </summary>
		private void SplitCompoundItem(IOrderCompoundItem orderCompoundItem, PositionForMoving item, IOrder order, IEditSession editSession) {
			if (orderCompoundItem.Amount < item.Quantity) {
				throw new ArgumentException("Quantity is too high for position "
					+ ConvertToString(orderCompoundItem) + ". "
					+ string.Format("Quantity for splitting {0}, ", item.Quantity)
					+ string.Format("but original quantity - {0}", orderCompoundItem.Amount));
			} else if (orderCompoundItem.Amount > item.Quantity) {
				DalrarelLogger.Info("Splitting position " + ConvertToString(orderCompoundItem) + ". "
					+ string.Format("Old quantity = {0}, new quantity {1}", orderCompoundItem.Amount, item.Quantity));
				editSession.SplitOrderCookingItem(orderCompoundItem.Amount - item.Quantity, order, orderCompoundItem);
			}
		}

		/// <summary>
		/// Builds "id - template size primary/secondary", leaving out the size or the secondary
		/// component when it is null.
		/// </summary>
		private string ConvertToString(IOrderCompoundItem item) {
			string sizeName = item.Size?.Name;
			sizeName = sizeName == null ? "" : " " + sizeName;
			string secondaryComponent = item.SecondaryComponent?.Product?.Name;
			secondaryComponent = secondaryComponent == null ? "" : "/" + secondaryComponent;
			return string.Format("{0} - {1}{2} ", item.Id, item.Template.Name, sizeName) + item.PrimaryComponent.Product.Name + secondaryComponent;
		}

		private string ConvertToString(IOrderProductItem item) {
			return string.Format("{0} - {1}", item.Id, item.Product.Name);
		}

		/// <summary>
		/// Picks the product or compound formatter and falls back to the id and runtime type name
		/// for any other cooking item.
		/// </summary>
		private string ConvertToString(IOrderCookingItem item) {
			IOrderProductItem orderProdItem = item as IOrderProductItem;
			if (orderProdItem != null) {
				return ConvertToString(orderProdItem);
			} else {
				IOrderCompoundItem orderCompoundItem = item as IOrderCompoundItem;
				if (orderCompoundItem != null) {
					return ConvertToString(orderCompoundItem);
				} else {
					return string.Format("{0}-{1}", item.Id, item.GetType().Name);
				}
			}
		}

	}
}
