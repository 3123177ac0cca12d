// Stand-in for the host's order data types (orders, items, guests, discounts, statuses).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder : IOrderStub
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        decimal ResultSum { get; }
        decimal FullSum { get; }
        IUser Waiter { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IOrderCombo> Combos { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<IOrderGuest> Guests { get; }
        DateTime OpenTime { get; }
        DateTime? BillTime { get; }
        DateTime? CloseTime { get; }
        DateTime? PricingTime { get; }
        bool IsBanquetOrder { get; }
        string OriginName { get; }
        string Comment { get; }
        IOrderType OrderType { get; }
        int Revision { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        bool WasPrepaid { get; }
        IUser Courier { get; }
    }

    public interface IOrderGuest
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IOrderRootItem
    {
        IOrderGuest Guest { get; }
        bool Deleted { get; }
        DateTime? PrintTime { get; }
        IUser Waiter { get; }
    }

    public interface IOrderCookingItem : IOrderRootItem
    {
        Guid Id { get; }
        decimal Amount { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem, IOrderProductItemStub
    {
        IProduct Product { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderCookingItem
    {
        ICompoundItemTemplate Template { get; }
        IProductSize Size { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IEnumerable<IFixedGroupModifier> AvailableCommonGroupModifiers { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
        decimal ResultSum { get; }
        decimal Amount { get; }
        bool Deleted { get; }
    }

    public interface IOrderCombo
    {
        Guid Id { get; }
        string Name { get; }
        int Amount { get; }
        IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }
        decimal DiscountSum { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
        bool IsSelectivelyApplied { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool CanApplySelectively { get; }
        bool CanApplyManually { get; }
        bool DiscountByFlexibleSum { get; }
        bool IsAutomatic { get; }
        bool CanApplyByCardNumber { get; }
    }

    public interface IOrderType
    {
        Guid Id { get; }
        string Name { get; }
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum CheckSplitRequiredResult
    {
        SplitIsNotRequired,
        NotSplitByCooking
    }
}
