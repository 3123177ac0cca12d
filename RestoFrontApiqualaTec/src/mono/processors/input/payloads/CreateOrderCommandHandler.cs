/*
 * Handles the "createOrder" command by creating an order through the plugin API and attaching an
 * external payment of the requested amount. HandleCommand casts the payload and picks the path
 * from its OrderType. A table order is submitted empty, paid for, then filled with items, printed
 * and paid through PayOrder. A delivery gets its client, address, items and comment in one edit
 * session, is submitted, receives the payment and is returned without PayOrder.
 */
using System;
using System.Collections.Generic;
using ObjectDumping;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.qualaTec.mono.processors.logic.handlers;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    public class CreateOrderCommandHandler : ICommandHandler
    {
        public string GetCommandType()
        {
            return "createOrder";
        }

        /// <summary>
        /// The cast at the top of HandleCommand assumes the payload was built as this type; any
        /// other BasePayload throws InvalidCastException.
        /// </summary>
        public Type GetPayloadType()
        {
            return typeof(CreateOrder);
        }

        public object HandleCommand(BasePayload payload)
        {
            var dto = (CreateOrder) payload;
            DalrarelLogger.Info("start creating");
            DalrarelLogger.Info("payload ==> " + PropertyWriter.WriteProperties(dto));

            // Only Common is handled as a table order; every other service type goes to
            // CreateDelivery.
            if (dto.OrderType == OrderServiceTypes.Common)
            {
                return CreateTableOrder(dto);
            }
            else
            {
                return CreateDelivery(dto);
            }
        }

        private object CreateTableOrder(CreateOrder dto)
        {
            var editSession = PluginContext.Operations.CreateEditSession();
            var credentials = PluginContext.Operations.GetCredentials();
            // The stub is resolved to the real order through the collection returned by
            // SubmitChanges, which supplies the Id that AddPayment needs.
            var orderStub = editSession.CreateOrder(null, null);
            editSession.ChangeOrderOriginName(dto.OrderName, orderStub);
            var table = PluginContext.Operations.GetTableById(new Guid(dto.TableId));
            editSession.ChangeOrderTables(orderStub, new List<ITable> {table});
            editSession.AddOrderGuest(dto.ClientName, orderStub);
            var submittedEntityCollection = PluginContext.Operations.SubmitChanges(credentials, editSession);
            var order = submittedEntityCollection.Get(orderStub);
            var orderId = order.Id;

            var method = PaymentTypeProvider.getAvailablePaymentType(false);
            DalrarelLogger.Info($"Создан заказ {orderId}, добавляем оплату {dto.PaymentAmount}" + $", тип оплаты {method.Name}");
            
            // Payment is attached before any items exist, and the re-read order it returns is the
            // one used for guests, items, printing and PayOrder.
            var orderWithPayment = AddPayment(orderId, dto.PaymentAmount, credentials, method);
            DalrarelLogger.Info("Добавляем продукты");
            var guest = orderWithPayment.Guests.First();
            var orderProductItems = new List<IOrderProductItem>();
            dto.Items.ForEach(it =>
            {
                var product = PluginContext.Operations.GetProductById(new Guid(it.Id));
                // Unlike the delivery path, items are added one by one through Operations outside
                // the edit session, each call returning the item later passed to printing.
                var productItem = PluginContext.Operations.AddOrderProductItem(it.Quantity, product,
                    orderWithPayment, guest, null, credentials);
                orderProductItems.Add(productItem);
            });
            //Печатаем бегунки для продуктов заказа
            DalrarelLogger.Info($"Печать бегунков. Size: {orderProductItems.Count}");
            PluginContext.Operations.PrintOrderItems(credentials, orderWithPayment, orderProductItems);
            DalrarelLogger.Info("Печать пречека");
            PluginContext.Operations.PrintBillCheque(credentials, orderWithPayment, PrinterSelectionMode.Default);
            DalrarelLogger.Info("Оплата заказа");
            PluginContext.Operations.PayOrder(credentials, orderWithPayment);

            // The order is read again after PayOrder, so the caller receives its state after
            // payment.
            return PluginContext.Operations.TryGetOrderById(orderWithPayment.Id);
        }

        private object CreateDelivery(CreateOrder dto)
        {
            var editSession = PluginContext.Operations.CreateEditSession();
            var credentials = PluginContext.Operations.GetCredentials();
            var user = PluginContext.Operations.GetUser(credentials);
            var orderType = FindOrderType(dto.OrderType);
            var client = FindOrCreateClient(dto.ClientPhone, dto.ClientName, editSession, credentials);
            // Delivery time is fixed at one hour after now: an order created at 12:15 is due at
            // 13:15.
            var deliveryDateTime = DateTime.Now.AddMinutes(60);
            // An address is built only for DeliveryByCourier; pickup passes null.
            var address = dto.OrderType == OrderServiceTypes.DeliveryByCourier ? Convert(dto.Address) : null;
            var order = editSession.CreateDeliveryOrder(null, DateTime.Now, dto.ClientPhone, address, deliveryDateTime,
                orderType, client, user);
            var guestItem = editSession.AddOrderGuest(dto.ClientName, order);
            // Items are added inside the session before submit, so order, guest, items and comment
            // are committed in a single SubmitChanges call.
            dto.Items.ForEach(it =>
            {
                var product = PluginContext.Operations.GetProductById(new Guid(it.Id));
                editSession.AddOrderProductItem(it.Quantity, product, order, guestItem);
            });
            // A null comment leaves the delivery comment untouched; an empty string is still
            // applied.
            if (dto.Comment != null)
            {
                editSession.ChangeDeliveryComment(dto.Comment, order);
            }

            var submittedEntityCollection = PluginContext.Operations.SubmitChanges(credentials, editSession);
            var deliveryOrder = submittedEntityCollection.Get(order);
            // Payment comes after submit because AddPayment looks the order up by id, taken here
            // from the submitted order.
            var orderWithPayment = AddPayment(deliveryOrder.Id, dto.PaymentAmount, credentials, PaymentTypeProvider.getAvailablePaymentType(true));
            PluginContext.Log.Info("delivery order ==> $" + PropertyWriter.WriteProperties(orderWithPayment));
            return orderWithPayment;
        }

        // конвертация в доменный объект
        private Data.Brd.AddressDto Convert(AddressDto address)
        {
            // The street is matched by exact name or created, and the region is left as
            // Guid.Empty.
            var street = FindOrCreateStreet(address.StreetName);
            return new Data.Brd.AddressDto
            {
                StreetId = street.Id,
                RegionId = Guid.Empty,
                House = address.House,
                Building = address.Building,
                Flat = address.Flat
            };
        }

        private IClientStub FindOrCreateClient(string phone, string name, IEditSession editSession,
            ICredentials credentials)
        {
            // The client is looked up by phone; only when none is found is a new one created in
            // the session with a fresh Guid and that phone as main.
            var client = PluginContext.Operations.TryGetClientByPhone(credentials, phone);
            if (client == null)
            {
                var phoneDto = new PhoneDto
                {
                    PhoneValue = phone,
                    IsMain = true
                };

                client = editSession.CreateClient(Guid.NewGuid(), name, new List<PhoneDto> {phoneDto}, null,
                    DateTime.Now);
            }

            return client;
        }

        private IOrderType FindOrderType(OrderServiceTypes orderServiceType)
        {
            // First throws InvalidOperationException when no order type has the requested service
            // type; with several matches the first wins.
            return PluginContext.Operations.GetOrderTypes().First(type => type.OrderServiceType == orderServiceType);
        }

        private IOrder AddPayment(Guid orderId, decimal paymentAmount, ICredentials credentials,
            IPaymentType paymentType)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            // The order id string is stored as the card number in the payment's additional data.
            var paymentAdditionalData = new CardPaymentItemAdditionalData {CardNumber = orderId.ToString()};
            // The returned object is a second read made after the payment call, not the instance
            // the payment was added to.
            PluginContext.Operations.AddExternalPaymentItem(paymentAmount, true, paymentAdditionalData, null,
                paymentType, order, credentials);
            return PluginContext.Operations.GetOrderById(orderId);
        }

        private IStreet FindOrCreateStreet(string name)
        {
            var streets =
                PluginContext.Operations.SearchStreets(name, SearchType.Equals, StreetFields.Name, null);
            DalrarelLogger.Info($"search street {name}; found {streets.Count}");
            // With several exact matches the last one is used; with none a street is created under
            // the current credentials.
            if (streets.Count > 0)
            {
                return streets.Last();
            }

            return PluginContext.Operations.CreateStreet(name, PluginContext.Operations.GetCredentials());
        }
    }
}
