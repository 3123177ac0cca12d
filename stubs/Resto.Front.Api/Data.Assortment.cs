// Stand-in for the host's assortment data types (products, groups, modifiers, sizes).
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; }
        string DescriptionForeign { get; }
        string FastCode { get; }
        string ForeignName { get; }
        string FullName { get; }
        string KitchenName { get; }
        string MeasuringUnitName { get; }
        string Number { get; }
        bool CanSetOpenPrice { get; }
        IProductCategory Category { get; }
        decimal FoodValueCaloricity { get; }
        decimal FoodValueCarbohydrate { get; }
        decimal FoodValueFat { get; }
        decimal FoodValueProtein { get; }
        bool IsActive { get; }
        int MenuIndex { get; }
        decimal Price { get; }
        decimal? TaxPercent { get; }
        ProductType Type { get; }
        IProductScale Scale { get; }
        ICompoundItemTemplate Template { get; }
    }

    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProductGroup
    {
        Guid Id { get; }
        string Name { get; }
        int MenuIndex { get; }
    }

    public interface IGroupModifier
    {
        IProductGroup ProductGroup { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        int FreeOfChargeAmount { get; }
        IEnumerable<IChildModifier> Items { get; }
    }

    public interface IChildModifier
    {
        IProduct Product { get; }
        int DefaultAmount { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
    }

    public interface ISimpleModifier
    {
        IProduct Product { get; }
        int DefaultAmount { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        int FreeOfChargeAmount { get; }
    }

    public interface ICompoundItemTemplate
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProductScale
    {
        Guid Id { get; }
        string Name { get; }
        IProductSize DefaultSize { get; }
    }

    public interface IProductSize
    {
        Guid Id { get; }
        string Name { get; }
        string KitchenName { get; }
        int MenuIndex { get; }
    }

    public interface IFixedGroupModifier
    {
        IProductGroup ProductGroup { get; }
        IEnumerable<IFixedChildModifier> Items { get; }
    }

    public interface IFixedChildModifier
    {
        IProduct Product { get; }
    }

    public enum ProductType
    {
        Dish,
        Modifier
    }

    public enum ProductsSellingPossibility
    {
        CanBeSold,
        CanNotBeSold,
        CONFIRMATION_REQUIRED
    }
}
