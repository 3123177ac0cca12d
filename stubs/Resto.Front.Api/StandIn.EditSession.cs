// Stand-in host: the edit session, which records changes that SubmitChanges applies all at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.StandIn
{
    public class EditSession : IEditSession
    {
        internal readonly List<Action> Changes = new List<Action>();
        internal readonly List<Order> Touched = new List<Order>();
        private readonly List<Client> clients;

        internal EditSession(List<Client> clients)
        {
            this.clients = clients;
        }

        public bool HasChanges => Changes.Count > 0;

        internal static IReadOnlyList<T> With<T>(IReadOnlyList<T> list, T item)
        {
            return list.Append(item).ToList();
        }

        private T Record<T>(T result, Action change, params IOrderStub[] orders)
        {
            Changes.Add(change);
            foreach (Order order in orders)
            {
                if (!Touched.Contains(order))
                {
                    Touched.Add(order);
                }
            }
            return result;
        }

        public INewOrderStub CreateOrder(IEnumerable<ITable> tables = null, IUser waiter = null)
        {
            var order = new Order();
            return Record(order, () => { order.Tables = (tables ?? new ITable[0]).ToList(); order.Waiter = waiter; }, order);
        }

        public IDeliveryOrderStub CreateDeliveryOrder(Guid? id, DateTime created, string phone, AddressDto address, DateTime expectedDeliverTime, IOrderType orderType, IClientStub client, IUser user)
        {
            var order = new DeliveryOrder { Id = id ?? Guid.NewGuid() };
            return Record(order, () =>
            {
                order.Created = created;
                order.Phone = phone;
                order.Address = address;
                order.ExpectedDeliverTime = expectedDeliverTime;
                order.OrderType = orderType;
                order.Client = (Client)client;
                order.Waiter = user;
            }, order);
        }

        public IClientStub CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, object email, DateTime created)
        {
            var client = new Client { Id = id, Name = name, Phones = phones.ToList(), Created = created };
            return Record(client, () => clients.Add(client));
        }

        public INewOrderGuestItemStub AddOrderGuest(string name, IOrderStub order)
        {
            var o = (Order)order;
            var guest = new OrderGuest { Name = name };
            return Record(guest, () => o.Guests = With(o.Guests, guest), o);
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, INewOrderGuestItemStub guest)
        {
            var o = (Order)order;
            var item = new ProductItem { Amount = amount, Product = product, Guest = (OrderGuest)guest };
            return Record(item, () => { item.Waiter = o.Waiter; o.Items = With(o.Items, item); }, o);
        }

        public void AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup, IOrderStub order, INewOrderProductItemStub productItem)
        {
            var item = (ProductItem)productItem;
            var modifier = new ModifierItem { Product = product, Amount = amount };
            Record(0, () => item.AssignedModifiers = With(item.AssignedModifiers, modifier), order);
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order)
        {
            var o = (Order)order;
            Record(0, () =>
            {
                var data = o.ExternalData.ToDictionary(kv => kv.Key, kv => kv.Value);
                data[key] = value;
                o.ExternalData = data;
            }, o);
        }

        public void AddDiscount(IDiscountType discountType, IOrderStub order)
        {
            var o = (Order)order;
            var discount = new AppliedDiscount { Discount = new DiscountItem { DiscountType = discountType } };
            Record(0, () => o.AppliedDiscounts = With(o.AppliedDiscounts, discount), o);
        }

        public void ChangeSelectiveDiscount(IOrderStub order, IDiscountType discountType, IEnumerable<IOrderProductItemStub> items, object a, object b)
        {
            var o = (Order)order;
            var selected = items.ToList();
            Record(0, () =>
            {
                var discount = o.AppliedDiscounts.Cast<AppliedDiscount>().First(d => d.Discount.DiscountType.Equals(discountType));
                ((DiscountItem)discount.Discount).IsSelectivelyApplied = true;
                discount.SelectedItems = selected;
            }, o);
        }

        public void ChangeOrderOriginName(string originName, IOrderStub order)
        {
            var o = (Order)order;
            Record(0, () => o.OriginName = originName, o);
        }

        public void ChangeOrderComment(string comment, IOrderStub order)
        {
            var o = (Order)order;
            Record(0, () => o.Comment = comment, o);
        }

        public void ChangeOrderTables(IOrderStub order, IEnumerable<ITable> tables)
        {
            var o = (Order)order;
            var list = tables.ToList();
            Record(0, () => o.Tables = list, o);
        }

        public void ChangeOrderWaiter(IOrderStub order, IUser waiter)
        {
            var o = (Order)order;
            Record(0, () => o.Waiter = waiter, o);
        }

        public void ChangeDeliveryComment(string comment, IDeliveryOrderStub order)
        {
            var o = (DeliveryOrder)order;
            Record(0, () => o.DeliveryComment = comment, o);
        }

        public void SetOrderType(IOrderType orderType, IOrderStub order)
        {
            var o = (Order)order;
            Record(0, () => o.OrderType = orderType, o);
        }

        public void MoveOrderItemToAnotherOrder(IOrderRootItem item, IOrder source, INewOrderGuestItemStub guest, IOrderStub target)
        {
            var it = (ProductItem)item;
            var from = (Order)source;
            var to = (Order)target;
            Record(0, () =>
            {
                from.Items = from.Items.Where(i => i != it).ToList();
                it.Guest = (OrderGuest)guest;
                to.Items = With(to.Items, it);
            }, from, to);
        }

        public INewOrderCookingItemStub SplitOrderCookingItem(decimal amount, IOrder order, IOrderCookingItem item)
        {
            var o = (Order)order;
            var it = (ProductItem)item;
            var part = new ProductItem { Amount = amount, Product = it.Product, Guest = it.Guest, Waiter = it.Waiter, PrintTime = it.PrintTime };
            return Record(part, () => { it.Amount -= amount; o.Items = With(o.Items, part); }, o);
        }
    }

    public class SubmittedEntities : ISubmittedEntities
    {
        /// <summary>
        /// This stub returns the object that the edit session created, cast to the order interface.
        /// The host instead returns the order entity that was created for the stub when the session
        /// was submitted.
        /// </summary>
        public IOrder Get(INewOrderStub stub)
        {
            return (IOrder)stub;
        }

        public IDeliveryOrder Get(IDeliveryOrderStub stub)
        {
            return (IDeliveryOrder)stub;
        }
    }
}
