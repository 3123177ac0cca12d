/*
 * Flattens one or more front-office orders into a per-guest list of Dish rows. The rows cover
 * plain items, combos with their members, compound items with their primary and secondary
 * components, and the modifiers attached to each. BuildOrderGuestsInfo passes two shared
 * dictionaries keyed by guest id through ProcessOrder for every order. ProcessOrder registers each
 * guest's name and list, then sends each item to the matching builder. Parent rows (combo,
 * compound) are added before their children, and children point to the parent through LinkedTo.
 */
using Resto.Front.Api.qualaTec.mono.processors.logic;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.qualaTec.mono.utils;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.qualaTec.logic 
{
	internal class OrderOperationSupport
	{
		/// <summary>
		/// Prefix for an unnamed guest. ProcessOrder appends the number of guests already named
		/// across all orders, so an unnamed guest registered third gets the prefix plus 2.
		/// </summary>
		const string DEFAULT_GUEST_NAME_PREFIX = "Гість ";
		/// <summary>
		/// Type values written to Dish.Type. Children of a combo or compound item keep the dish
		/// type and are told apart by LinkedTo.
		/// </summary>
		const string TYPE_OF_DISH = "dish";
		const string TYPE_OF_MODIFIER = "modifier";
		const string TYPE_OF_COMPOUND = "compound";
		const string TYPE_OF_COMBO = "combo";

		/// <summary>
		/// Both dictionaries are shared by all orders, so a guest id seen in several orders gets
		/// one name and one combined dish list. Guests come out in the dictionary's enumeration
		/// order, and a guest whose list stayed empty is dropped.
		/// </summary>
		public static List<Guest> BuildOrderGuestsInfo(IEnumerable<IOrder> orders) {
			Dictionary<Guid, List<Dish>> guestDishes = new Dictionary<Guid, List<Dish>>();
			Dictionary<Guid, string> guestsNames = new Dictionary<Guid, string>();
			foreach (IOrder order in orders) {

				ProcessOrder(order, guestDishes, guestsNames);

			}
			List<Guest> result = new List<Guest>(guestDishes.Count);

			foreach (Guid keyGuid in guestDishes.Keys) {
				List<Dish> dishes;

				if (guestDishes.TryGetValue(keyGuid, out dishes) && dishes.Count > 0) {
					Guest guest = new Guest();
					guest.Name = guestsNames[keyGuid];
					guest.Dishes = dishes;

					result.Add(guest);
				}
			}
			return result;
		}

		static void ProcessOrder(IOrder order, Dictionary<Guid, List<Dish>> guestDishes, Dictionary<Guid, string> guestsNames) {
			// Maps each item id that belongs to a combo to that combo. Dictionary.Add throws if
			// one item id is listed twice, so an item may belong to only one combo group.
			Dictionary<Guid, IOrderCombo> comboGroupItems = new Dictionary<Guid, IOrderCombo>();
			// Combo ids already emitted for this order, so a combo with three members yields one
			// parent row, not three.
			HashSet<Guid> processedCombos = new HashSet<Guid>();
			// Only product items are indexed; AddCombo looks combo members up here.
			Dictionary<Guid, IOrderProductItem> productItems = order.Items.OfType<IOrderProductItem>().ToDictionary(i => i.Id, i => i);
			foreach (IOrderCombo combo in order.Combos) {
				foreach (Guid itemId in combo.OrderRootItemsByGroups.Values) {
					comboGroupItems.Add(itemId, combo);
				}
			}

			foreach (IOrderRootItem orderItem in order.Items) {

				DalrarelLogger.Info("Found order item: " + orderItem.GetType());

				// The guest is registered before dispatch because the builders add rows through
				// FirstOrDefault(...).Value, which is null for a guest id that has no list yet.
				if (!guestsNames.ContainsKey(orderItem.Guest.Id)) {
					string guestName = orderItem.Guest.Name;

					if (string.IsNullOrEmpty(guestName)) {
						guestName = DEFAULT_GUEST_NAME_PREFIX + guestsNames.Keys.Count;
					}
					DalrarelLogger.Info(string.Format("Add guest {0} {1}", orderItem.Guest.Id, guestName));
					guestsNames.Add(orderItem.Guest.Id, guestName);
				}
				if (!guestDishes.ContainsKey(orderItem.Guest.Id)) {
					guestDishes.Add(orderItem.Guest.Id, new List<Dish>());
				}
				

				var compoundOrderItem = orderItem as IOrderCompoundItem;
				if (compoundOrderItem != null) {
					// процессинг составного блюда
					FillForProductCompoundItems(order.Number, guestDishes, compoundOrderItem);
				} else {
					// An item that is neither compound nor product only registers its guest and
					// adds no row.
					var productItem = orderItem as IOrderProductItem;
					if (productItem != null) {
						// The first member of a combo met in this loop emits the whole combo, and
						// the parent row goes to that member's guest. Later members are skipped
						// because AddCombo has already added them.
						if (comboGroupItems.ContainsKey(productItem.Id)) {
							IOrderCombo combo;
							comboGroupItems.TryGetValue(productItem.Id, out combo);
							if (!processedCombos.Contains(combo.Id)) {
								processedCombos.Add(combo.Id);
								AddCombo(order.Number, combo, productItems, guestDishes, orderItem.Guest.Id);
							}
						} else {
							//Обычное блюдо
							FillForProductItems(order.Number, guestDishes, productItem, null);
						}
					}
				}
			}
		}



		/// <summary>
		/// Adds a combo parent row with zero sum, since the members carry the prices. Then adds
		/// each member as a dish linked to the combo id, in its own guest's list, which may differ
		/// from guestId.
		/// </summary>
		static void AddCombo(int orderNumber, IOrderCombo combo, 
			Dictionary<Guid, IOrderProductItem> productItems, 
			Dictionary<Guid, List<Dish>> guestDishes,
			Guid guestId) {
			Dish parentDish = new Dish {
				PositionId = combo.Id.ToString(),
				Name = combo.Name,
				Sum = 0,
				Count = combo.Amount,
				OrderNumber = orderNumber,
				Type = TYPE_OF_COMBO,
				DishId = null,
				Category = DishCategoryHelper.DEFAULT_CATEGORY,
				CategoryId = DishCategoryHelper.DEFAULT_CATEGORY_ID // идентификатор категории (устанавливаем в -1)
			};

			DalrarelLogger.Info(string.Format("step1: {0} => {1}", guestId, string.Join(",", guestDishes.Keys)));
			guestDishes.FirstOrDefault(x => x.Key == guestId).Value.Add(parentDish);
			DalrarelLogger.Info("step2");
			foreach (Guid itemId in combo.OrderRootItemsByGroups.Values) {
				DalrarelLogger.Info("step3: " + itemId.ToString());
				IOrderProductItem productItem;
				// An item id that is not among this order's product items, such as a half-and-half
				// dish, is skipped here; ProcessOrder adds it as a dish of its own.
				if (productItems.TryGetValue(itemId, out productItem))
					FillForProductItems(orderNumber, guestDishes, productItem, parentDish.PositionId);
			}

		}

		/// <summary>
		/// A deleted item is dropped together with its modifiers. parentId is null for a plain dish
		/// and the combo id for a combo member.
		/// </summary>
		static void FillForProductItems(int orderNumber, Dictionary<Guid, List<Dish>> guestDishes, IOrderProductItem productItem, string parentId) {
			if (productItem.Deleted) return;
			//Обычное блюдо
			Dish dish = new Dish {
				PositionId = productItem.Id.ToString(),
				Name = productItem.Product.Name,
				Sum = productItem.ResultSum,
				Count = productItem.Amount,
				OrderNumber = orderNumber,
				Type = TYPE_OF_DISH,
				DishId = productItem.Product.Id.ToString(),
				LinkedTo = parentId
			};
			DishCategoryHelper.FillDishCategory(dish, productItem.Product);
			DishCategoryHelper.FillDishTaxCategory(dish, productItem.Product);
			// A combo member of another guest may come before that guest's first item, so its list
			// is created here when ProcessOrder has not done it yet.
			if (!guestDishes.ContainsKey(productItem.Guest.Id)) {
				guestDishes.Add(productItem.Guest.Id, new List<Dish>());
			}
			guestDishes.FirstOrDefault(x => x.Key == productItem.Guest.Id).Value.Add(dish);

			// Modifiers go to the same guest and are linked to this item's id.
			AddModifiersData(orderNumber, guestDishes, productItem.AssignedModifiers, productItem.Guest.Id, productItem.Id);
		}

		/// <summary>
		/// A null or empty list adds nothing, and deleted modifiers are logged but skipped. Each
		/// row gets no PositionId, only the id of its owning item in LinkedTo.
		/// </summary>
		static void AddModifiersData(int orderNumber, Dictionary<Guid, List<Dish>> guestDishes, IReadOnlyList<IOrderModifierItem> assignedModifiers, Guid guestGuid, Guid linkedTo) {
			if ((assignedModifiers != null) && (assignedModifiers.Count > 0)) {
				foreach (IOrderModifierItem modifierItem in assignedModifiers) {
					DalrarelLogger.Info("modifier data: " + modifierItem.Product.Name + ", " + modifierItem.ResultSum + ", " + modifierItem.Amount);
					if (modifierItem.Deleted) continue;
					Dish dish = new Dish {
						DishId = modifierItem.Product.Id.ToString(),
						Name = modifierItem.Product.Name,
						Sum = modifierItem.ResultSum,
						Count = modifierItem.Amount,
						OrderNumber = orderNumber,
						Type = TYPE_OF_MODIFIER,
						LinkedTo = linkedTo.ToString()
					};
					DishCategoryHelper.FillDishCategory(dish, modifierItem.Product);
					DishCategoryHelper.FillDishTaxCategory(dish, modifierItem.Product);
					guestDishes.FirstOrDefault(x => x.Key == guestGuid).Value.Add(dish);
				}
			}
		}

		/// <summary>
		/// Emits a zero-sum header, then the primary and secondary component rows, then the common
		/// modifiers, all in the item's guest list and linked to the compound item's id. A deleted
		/// compound item adds nothing.
		/// </summary>
		static void FillForProductCompoundItems(int orderNumber, Dictionary<Guid, List<Dish>> guestDishes, IOrderCompoundItem productItem) {
			DalrarelLogger.Info("fillForProductCompoundItems productItem.Id: " + productItem.Id);

			if (productItem.Deleted) 
				return;
			Dish dish = new Dish {
				Name = productItem.Template.Name,
				Sum = 0,
				Count = productItem.Amount,
				OrderNumber = orderNumber,
				Type = TYPE_OF_COMPOUND,
				PositionId = productItem.Id.ToString(),
				Category = DishCategoryHelper.DEFAULT_CATEGORY,
				CategoryId = DishCategoryHelper.DEFAULT_CATEGORY_ID // идентификатор категории (устанавливаем в -1)
			};
			guestDishes.FirstOrDefault(x => x.Key == productItem.Guest.Id).Value.Add(dish);

			AddDish4Component(orderNumber, guestDishes,
				productItem, productItem.PrimaryComponent);

			AddDish4Component(orderNumber, guestDishes,
				productItem, productItem.SecondaryComponent);

			// The available common group modifiers are only logged; no rows come from them.
			if (!CollectionUtils<IFixedGroupModifier>.isEmpty(productItem.AvailableCommonGroupModifiers)) {
				foreach (IFixedGroupModifier fixedGroupModifier in productItem.AvailableCommonGroupModifiers) {
					DalrarelLogger.Info("Found IOrderCompoundItem AvailableCommonGroupModifiers: " + fixedGroupModifier.ProductGroup.Name);
					if (!CollectionUtils<IFixedChildModifier>.isEmpty(fixedGroupModifier.Items)) {
						foreach (IFixedChildModifier childModifier in fixedGroupModifier.Items) {
							DalrarelLogger.Info("Found IOrderCompoundItem ChildModifier of group: " + childModifier.Product.Name );
						}
					}
				}
			}

			AddModifiersData(orderNumber, guestDishes, productItem.CommonModifiers, productItem.Guest.Id, productItem.Id);
		}

		/// <summary>
		/// A missing component, such as an absent secondary one, is skipped. Each component gets a
		/// count of 0.5 and its own result sum. Its modifiers are linked to the compound item's id,
		/// not to the component's.
		/// </summary>
		static void AddDish4Component(int orderNumber, Dictionary<Guid, List<Dish>> guestDishes, IOrderCompoundItem productItem, IOrderCompoundItemComponent component) {
			if (component == null) return;
			DalrarelLogger.Info("addDish4Component component.Id: " + component.Id.ToString());
			Dish dish = new Dish {
				Name = component.Product.Name,
				Sum = component.ResultSum,
				Count = 0.5m,
				OrderNumber = orderNumber,
				Type = TYPE_OF_DISH,
				DishId = component.Product.Id.ToString(),
				PositionId = component.Id.ToString(),
				LinkedTo = productItem.Id.ToString()
			};
			DishCategoryHelper.FillDishCategory(dish, component.Product);
			DishCategoryHelper.FillDishTaxCategory(dish, component.Product);
			guestDishes.FirstOrDefault(x => x.Key == productItem.Guest.Id).Value.Add(dish);

			AddModifiersData(orderNumber, guestDishes, component.Modifiers, productItem.Guest.Id, productItem.Id);
		}
	}
}
