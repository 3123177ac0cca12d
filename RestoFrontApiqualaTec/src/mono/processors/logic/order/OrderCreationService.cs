/*
 * Creates a table order once per origin name and external id pair, prints its unprinted kitchen
 * items and pays it, reporting the outcome as an OrderCreationResult. CreateAndPayOrder searches
 * open orders by that pair, and only when none exist does it check product restrictions and build
 * a new order in an edit session. It then searches again for printing, and again for payment of
 * the root order among New and Bill orders. Root order data comes from DbManager when a root guid
 * is recorded, otherwise from the first found order. Creation, printing and payment failures
 * become results tagged with the stage reached.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;
using Resto.Front.Api.Data.Organization.Sections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.order;

public class OrderCreationService
{
	private readonly IOperationService operations;
	private readonly ICredentials credentials;
	private readonly ProductCheckerService productCheckerService;
	private readonly PayOrderLogic payOrderLogic;
    private readonly DbManager dbManager;

    public OrderCreationService(IOperationService operations,
		ICredentials credentials,
		ProductCheckerService productCheckerService,
		PayOrderLogic payOrderLogic,
        DbManager dbManager)
	{
		// Every dependency passes through Check, so a null argument fails construction instead of
		// failing later mid-order.
		this.operations = Check(operations);
		this.credentials = Check(credentials);
		this.productCheckerService = Check(productCheckerService);
		this.payOrderLogic = Check(payOrderLogic);
        this.dbManager = Check(dbManager);
    }

	/// <summary>
	/// Returns the argument unchanged; the ArgumentNullException carries no parameter name.
	/// </summary>
	public static T Check<T>(T obj)
	{
		if (obj == null)
		{
			throw new ArgumentNullException();
		}
		return obj;
	}



	private IReadOnlyList<IOrder> SearchOrders(string originName, string externalId)
	{
		// Only open, non-deleted orders are considered, and a null result from GetOrders is
		// treated as no orders.
		IEnumerable<IOrder> source = operations.GetOrders(includeClosedOrders: false, includeDeletedOrders: false) ?? Enumerable.Empty<IOrder>();

		// Matches OriginName and the order Comment, which is where CreateOrder stores ExternalId;
		// both arguments must be non-null for the filter to run.
		source = source.Where((IOrder o) => (o != null) && originName.Equals(o.OriginName) && externalId.Equals(o.Comment)).ToList();


        DalrarelLogger.Info($"Ищем заказы по originName: {originName} и externalId: {externalId} Найдено заказов: {source.Count()}");


        return source.ToList();
	}

	public OrderCreationResult CreateAndPayOrder(CreateOrderOnTablePayload dto)
	{
        DalrarelLogger.Info("Проверяем, не был ли создан заказ с такими параметрами");

		// An existing match means an earlier call already created the order, so a retry with the
		// same pair skips creation and goes straight on to printing and payment.
		IEnumerable<IOrder> orders = SearchOrders(dto.OriginName, dto.ExternalId);
        

        if (!orders.Any())
        {
            DalrarelLogger.Info("Создаем новый заказ");

            DalrarelLogger.Info("Проверяем доступность продуктов");

            var checkingResult = productCheckerService.CheckRestrictions(dto);
            DalrarelLogger.Info($"Результат проверки {checkingResult}");
            // Only a CONFIRMATION_REQUIRED result, compared by its string name, stops creation;
            // any other result lets the order be built.
            if (checkingResult.CheckResult.Equals(ProductsSellingPossibility.CONFIRMATION_REQUIRED.ToString()))
            {
				return new OrderCreationResult
				{
					Success = false,
					ErrorMessage = "Ошибка при проверке доступности продуктов",
					Stage = CreationStage.STARTED.ToString()
				};
            }
			try
			{
				// The returned order is not kept; the following steps find it again through
				// SearchOrders.
				CreateOrder(dto);
			}
			catch (Exception ex)
			{
				DalrarelLogger.Error("Ошибка при создании заказа", ex);
                return new OrderCreationResult
                {
					Success = false,
					ErrorMessage = "Ошибка при создании: " + ex.Message,
					Stage = CreationStage.CHECKED.ToString()
				};
            }

		}
        else
		{
            DalrarelLogger.Info($"Найдены ранее созданные заказы в количестве {orders.Count()}");
            orders.ToList().ForEach(o =>
            {
                DalrarelLogger.Info($"id: {o.Id}, number: {o.Number}, ResultSum: {o.ResultSum}, Status: {o.Status}");
            });
        }

        try
		{
			// Searched again so a just-created order is included; only orders still in New status
			// get their items printed, and any failure is reported at stage CREATED.
			SearchOrders(dto.OriginName, dto.ExternalId).Where((IOrder o) => o.Status == OrderStatus.New).ToList().ForEach(Print);
        }
		catch (Exception ex)
		{
			return ConvertException(dto.OriginName, dto.ExternalId, ex, CreationStage.CREATED);
		}


        // Bill status is included so an order left billed but unpaid by an earlier call can still
        // be paid.
        orders = SearchOrders(dto.OriginName, dto.ExternalId).Where((IOrder o) => o.Status == OrderStatus.New || o.Status == OrderStatus.Bill);

		try
		{
			if(orders.Any())
			{
                DalrarelLogger.Info("Оплата заказа");
                OrderResult rootOrderInfo = ExtractRootOrderInfo(orders.ToList());
                DalrarelLogger.Info($"payerInfo =>> {dto.FiscalData}");
                // The root order's id and sum are what get paid, together with the request id and
                // fiscal data from the payload.
                payOrderLogic.payBill(dto.RequestId, rootOrderInfo.OrderId.ToString(), rootOrderInfo.ResultSum, dto.FiscalData);
            }
		}
		catch (Exception ex)
		{
			return ConvertException(dto.OriginName, dto.ExternalId, ex, CreationStage.PRINTED);
		}

		return PrepareSuccess(dto.OriginName, dto.ExternalId);
    }

	/// <summary>
	/// Reads the first order's record from DbManager and returns its root guid, or null when no
	/// record or root exists. Null is accepted only for a single order: for example, two matching
	/// orders whose first has no stored record give rootGuid null and count 2, so an exception is
	/// thrown. An empty list throws ArgumentException.
	/// </summary>
	private string ExtractRootOrderId(IReadOnlyList<IOrder> orders)
	{
        if (orders.Any())
        {
			string guid = orders.First().Id.ToString();
            OrderData orderData = dbManager.getOrderById(guid);
	        string rootGuid = orderData?.getRootGuid();


			if (null == rootGuid && orders.Count() > 1)
            {
                throw new Exception("Найдено больше одного заказа, но нет рутового ид");
            }


            return rootGuid;
        }
        else
        {
            throw new ArgumentException("Order collection is empty");
        }
    }


    /// <summary>
    /// Without a root guid the first order is converted directly. With one, id, number, state and
    /// sum come from the stored root record, while table and waiter come from the first live order,
    /// and CloseTime stays unset.
    /// </summary>
    private OrderResult ExtractRootOrderInfo(IReadOnlyList<IOrder> orders)
    {
        string rootGuid = ExtractRootOrderId(orders);

        if (null == rootGuid)
        {
            return Convert(orders.First());
        }
        else
        {
            OrderData rootOrderData = dbManager.getOrderById(rootGuid);
            return new OrderResult
            {
                OrderId = Guid.Parse(rootOrderData.getGuid()),
                OrderNumber = rootOrderData.getNumber(),
                OrderStatus = rootOrderData.getState(),
                ResultSum = rootOrderData.getSum(),
                TableNumber = ExtractTable(orders.FirstOrDefault()),
                WaiterId = ExtractWaiterId(orders),
                Waiter = ExtractWaiterName(orders)
			};
        }

    }

    /// <summary>
    /// Uses only the first order's waiter; an empty list or an order without a waiter yields null,
    /// which the id and name helpers pass on.
    /// </summary>
    private IUser ExtractWaiter(IReadOnlyList<IOrder> orders) {
		return orders.FirstOrDefault()?.Waiter;
	}

	private string ExtractWaiterId(IReadOnlyList<IOrder> orders)
	{
		IUser waiter = ExtractWaiter(orders);
        return waiter?.Id.ToString();
    }

	private string ExtractWaiterName(IReadOnlyList<IOrder> orders)
	{
		IUser waiter = ExtractWaiter(orders);
        return waiter?.Name;
    }
    private void DebugOrder(IOrder order)
	{
		// Logs the fiscal data stored on the order under the SplitOrderHelper.FISCAL_DATA key.
		DalrarelLogger.Info($"Данные для фискального чека по заказу {order.Number} ({order.Id}): "+order.TryGetOrderExternalDataByKey(SplitOrderHelper.FISCAL_DATA));
	}
	/// <summary>
	/// Wraps the single order in a one-element list so the list-based waiter helpers can be reused.
	/// </summary>
	private OrderResult Convert(IOrder order)
	{
        return new OrderResult
        {
            OrderId = order.Id,
            OrderNumber = order.Number,
            OrderStatus = order.Status.ToString(),
            ResultSum = order.ResultSum,
            TableNumber = ExtractTable(order),
            CloseTime = DateTimeConvertHelper.toString(Consts.TMST_FORMAT, order.CloseTime),
            WaiterId = ExtractWaiterId(new List<IOrder> { order }),
            Waiter = ExtractWaiterName(new List<IOrder> { order })
        };
    }




    /// <summary>
    /// Gives the first table's number, or null when the order or its table list is missing.
    /// </summary>
    private int? ExtractTable(IOrder order)
	{
		return order?.Tables?.FirstOrDefault()?.Number;
	}

	/// <summary>
	/// Reached only after payment did not throw; Stage is PAYED even when no New or Bill order was
	/// found and payBill was not called.
	/// </summary>
	private OrderCreationResult PrepareSuccess(string originName, string externalId)
	{

var orders = SearchOrders(originName, externalId);
		orders.ToList().ForEach(DebugOrder);
		var rootOrderInfo = ExtractRootOrderInfo(orders);
		return new OrderCreationResult
		{
			Success = true,
			Stage = CreationStage.PAYED.ToString(),
			RootOrder = rootOrderInfo,
			OrdersSummary = orders.Select(Convert).ToList(),
			Guests = OrderOperationSupport.BuildOrderGuestsInfo(orders.AsEnumerable())
		};
	}



	/// <summary>
	/// Builds the failure result from a fresh search so the caller still learns the root order and
	/// guests; an empty search makes ExtractRootOrderInfo throw, and that exception escapes this
	/// method.
	/// </summary>
	private OrderCreationResult ConvertException(string originName, string externalId, Exception ex, CreationStage stage)
	{
		DalrarelLogger.Error("CreationError on stage: " + stage.ToString(), ex);
		var orders = SearchOrders(originName, externalId);
		OrderResult rootOrder = ExtractRootOrderInfo(orders);

		return new OrderCreationResult
		{
			Success = false,
			ErrorMessage = "Ошибка: " + ExtractExceptionMessage(ex),
			PaySubstate = (ex as PayException)?.getSubState(),
			Stage = stage.ToString(),
			RootOrder = rootOrder,
			Guests = OrderOperationSupport.BuildOrderGuestsInfo(orders.AsEnumerable())
		};
	}

	/// <summary>
	/// Falls back to the inner exception when the outer message is empty: an Exception with message
	/// "" wrapping InvalidOperationException("x") gives "Exception : InvalidOperationException :
	/// x".
	/// </summary>
	private string ExtractExceptionMessage(Exception ex)
	{
		string msg = ex.Message;

		if ((ex.Message == null || ex.Message.Length == 0) && ex.InnerException != null)
		{
			var inner = ex.InnerException;
			msg = inner.GetType().Name + " : " + inner.Message;
		}

		return ex.GetType().Name + " : " + msg;
	}

	private void Print(IOrder order)
	{
		// Picks items that are neither deleted nor printed yet, so repeated calls skip items with
		// a PrintTime; the cast assumes each such root item is a cooking item.
		List<IOrderCookingItem> newItems = (from x in order.Items.Where((IOrderRootItem x) => !x.Deleted).Where((IOrderRootItem x) => !x.PrintTime.HasValue)
			select (IOrderCookingItem)x).ToList();

		if (newItems.Any())
		{
			DalrarelLogger.Info($"Печатаю бегунки для заказа {order.Number} ({order.Id}) {newItems.Count()} штук");
			operations.PrintOrderItems(credentials, order, newItems);
        }
        else
        {
            DalrarelLogger.Info($"Бегунки для заказа {order.Number} ({order.Id}) уже были распечатаны");
        }

    }

    private IOrder CreateOrder(CreateOrderOnTablePayload dto)
	{
        // Every change below is only staged in the edit session and nothing is stored until
        // SubmitChanges at the end.
        IEditSession editSession = PluginContext.Operations.CreateEditSession();
        DalrarelLogger.Info("Пытаемся создать заказ");
        INewOrderStub newOrder = editSession.CreateOrder();
		// Origin name and the external id in the comment are the keys SearchOrders later matches
		// on.
		editSession.ChangeOrderOriginName(dto.OriginName, newOrder);
		editSession.ChangeOrderComment(dto.ExternalId, newOrder);

        
        DalrarelLogger.Info($"Пытаемся найти стол по id {dto.TableId}");
		ITable orderTable = operations.GetTableById(dto.TableId);
        ITable defaultTable = operations.GetHostTerminalsGroup().DefaultTable;
		// An order on the host group's default table is left without an explicit table assignment.
		bool isDefaultTable = defaultTable != null && defaultTable.Equals(orderTable);

        // Expects TableId to resolve to a table, since its properties are read here.
        DalrarelLogger.Info($"Найден стол # {orderTable.Number}; name: {orderTable.Name}; active: {orderTable.IsActive}; " +
                        $"section: {orderTable.RestaurantSection.Name}, isDefault: {isDefaultTable}");

		if (isDefaultTable == false)
        {
            editSession.ChangeOrderTables(newOrder, new List<ITable> { orderTable });
        }

        if (dto.WaiterId.HasValue)
        {
            IUser waiter = operations.GetUserById(dto.WaiterId.Value);
			editSession.ChangeOrderWaiter(newOrder, waiter);
        }

        // A single guest is created and every product item is attached to it.
        INewOrderGuestItemStub guest = editSession.AddOrderGuest("Гiсть", newOrder);

        DalrarelLogger.Info($"Добавляем позиции в заказ. Всего {dto.Items.Length} шт.");
        foreach (ItemInfo currentItem in dto.Items)
		{
			// Each unit becomes its own product item of amount one: Quantity 3 adds three items,
			// and each receives its own copy of the modifiers.
			for (int i = 0; i < currentItem.Quantity; i++)
			{

                DalrarelLogger.Info($"Ищем продукт по id {currentItem.Id}");
                var product = operations.GetProductById(currentItem.Id);
                DalrarelLogger.Info("Нашли продукт  " + product.Name + ". Добавляем в заказ");
				INewOrderProductItemStub productItem = editSession.AddOrderProductItem(decimal.One, product, newOrder, guest);

					 if (currentItem.Modifiers != null && currentItem.Modifiers.Any())
				{
                    DalrarelLogger.Info($"Добавляем модификаторы в позицию. Всего {currentItem.Modifiers.Length} шт.");

                    foreach (var modifier in currentItem.Modifiers)
                    {
						IProductGroup groupToAdd = null;

                        // The group is found by comparing the string form of each group-modifier
                        // id of the product; with no GroupId or no match the modifier is added
                        // with a null group.
                        if (null != modifier.GroupId)
                        {
                            var groups = OperationArgumentExtensions.GetGroupModifiers(product, null)
                                    .Select(g => g.ProductGroup)
                                    .Where((IProductGroup g) => g.Id.ToString().Equals(modifier.GroupId));

                            groupToAdd = groups.Any() ? groups.First() : null;
                        }

						var modifierProduct = operations.GetProductById(modifier.Id);

						DalrarelLogger.Info("Добавляем модификатор " + modifierProduct.Name + ", группа " + (groupToAdd == null ? "no" : groupToAdd.Name) + ". Добавляем в заказ");

					    editSession.AddOrderModifierItem(modifier.Quantity, modifierProduct, groupToAdd, newOrder, productItem);
					}

				}
			}
		}
        // Commits the whole session at once and resolves the stub to the created order.
        IOrder order = PluginContext.Operations.SubmitChanges(credentials, editSession).Get(newOrder);

        DalrarelLogger.Info($"Заказ создан Id: {order.Id}, Number: {order.Number}");

        return order;
	}
}

/// <summary>
/// Response payload whose JSON names come from the attributes; Stage holds a CreationStage name,
/// and RootOrder, OrdersSummary and Guests are filled only when a search found orders.
/// </summary>
public class OrderCreationResult
{
	[JsonProperty("success")]
	public bool Success { get; set; }

	[JsonProperty("stage")]
	public string Stage { get; set; }

	[JsonProperty("errorMessage")]
	public string ErrorMessage { get; set; }

	[JsonProperty("paySubstate")]
	public string PaySubstate { get; set; }

	[JsonProperty("rootOrder")]
	public OrderResult RootOrder { get; set; }


	[JsonProperty("ordersSummary")]
	public List<OrderResult> OrdersSummary { get; set; }

	[JsonProperty("guests")]
	public List<Guest> Guests { get; set; }
}

/// <summary>
/// Summary of one order; CloseTime is a string in Consts.TMST_FORMAT and is filled only by Convert,
/// not by the root-record path.
/// </summary>
public class OrderResult
{
	[JsonProperty("orderId")]
	public Guid OrderId { get; set; }

	[JsonProperty("orderNumber")]
	public int? OrderNumber { get; set; }

	[JsonProperty("resultSum")]
	public decimal? ResultSum { get; set; }

	[JsonProperty("orderStatus")]
	public string OrderStatus { get; set; }

	[JsonProperty("closed")]
	public string CloseTime { get; set; }

    [JsonProperty("tableNumber")]
    public int? TableNumber { get; set; }

    [JsonProperty("waiterId")]
    public string WaiterId { get; set; }

    [JsonProperty("waiter")]
    public string Waiter { get; set; }
}
