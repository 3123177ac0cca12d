// Stand-in host: in-memory orders, their items, guests, payments and discounts.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.StandIn
{
    public class Order : IOrder, INewOrderStub
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public decimal ResultSum { get; set; }
        public decimal FullSum { get; set; }
        public IUser Waiter { get; set; }
        public IReadOnlyList<ITable> Tables { get; set; } = new List<ITable>();
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new List<IPaymentItem>();
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public IReadOnlyList<IOrderCombo> Combos { get; set; } = new List<IOrderCombo>();
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; set; } = new List<IAppliedDiscountItem>();
        public IReadOnlyList<IOrderGuest> Guests { get; set; } = new List<IOrderGuest>();
        public DateTime OpenTime { get; set; }
        public DateTime? BillTime { get; set; }
        public DateTime? CloseTime { get; set; }
        public DateTime? PricingTime { get; set; }
        public bool IsBanquetOrder { get; set; }
        public string OriginName { get; set; }
        public string Comment { get; set; }
        public IOrderType OrderType { get; set; }
        public int Revision { get; set; }
        public IReadOnlyDictionary<string, string> ExternalData { get; set; } = new Dictionary<string, string>();

        /// <summary>Sums: price x amount of the items plus their modifiers, less the discounts.</summary>
        internal void Recalculate()
        {
            var items = Items.OfType<ProductItem>().Where(i => !i.Deleted).ToList();
            FullSum = items.Sum(i => i.FullSum);
            foreach (AppliedDiscount d in AppliedDiscounts)
            {
                // Each discount here takes the whole full sum of its selected items, whatever the
                // discount type, unlike the host, which works the sum out from the discount.
                d.DiscountSumByOrderItemId = items.Where(i => d.SelectedItems.Contains(i)).ToDictionary(i => i.Id, i => i.FullSum);
                d.DiscountSum = d.DiscountSumByOrderItemId.Values.Sum();
            }
            ResultSum = FullSum - AppliedDiscounts.Sum(d => d.DiscountSum);
            Revision++;
        }

        public override string ToString()
        {
            return "Order #" + Number + " " + Status + " " + ResultSum + " (" + Id + ")";
        }
    }

    public class DeliveryOrder : Order, IDeliveryOrder, IDeliveryOrderStub
    {
        public bool WasPrepaid { get; set; }
        public IUser Courier { get; set; }
        public DateTime Created { get; set; }
        public string Phone { get; set; }
        public AddressDto Address { get; set; }
        public DateTime ExpectedDeliverTime { get; set; }
        public Client Client { get; set; }
        public string DeliveryComment { get; set; }
    }

    public class OrderGuest : IOrderGuest, INewOrderGuestItemStub
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class ProductItem : IOrderProductItem, INewOrderProductItemStub, INewOrderCookingItemStub, IEntity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public IProduct Product { get; set; }
        public IOrderGuest Guest { get; set; }
        public bool Deleted { get; set; }
        public DateTime? PrintTime { get; set; }
        public IUser Waiter { get; set; }
        public decimal ResultSum => Product.Price * Amount;
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();

        internal decimal FullSum => ResultSum + AssignedModifiers.Where(m => !m.Deleted).Sum(m => m.ResultSum);
    }

    public class ModifierItem : IOrderModifierItem
    {
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
        public decimal ResultSum => Product.Price * Amount;
    }

    public class PaymentItem : IPaymentItem
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public string Status { get; set; }
        public object AdditionalData { get; set; }
    }

    public class DiscountItem : IDiscountItem
    {
        public IDiscountType DiscountType { get; set; }
        public bool IsSelectivelyApplied { get; set; }
    }

    public class AppliedDiscount : IAppliedDiscountItem
    {
        public IDiscountItem Discount { get; set; }
        public decimal DiscountSum { get; set; }
        public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; set; } = new Dictionary<Guid, decimal>();
        internal List<IOrderProductItemStub> SelectedItems = new List<IOrderProductItemStub>();
    }
}
