// Stand-in host: the in-memory entities behind the host API interfaces (restaurant data read from JSON, orders).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.StandIn
{
    public class Named : IEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name + " (" + Id + ")";
        }
    }

    public class RestaurantData
    {
        /// <summary>The host program's version, written to cash-server.log when the host starts.</summary>
        public string HostVersion { get; set; }
        public Restaurant Restaurant { get; set; }
        public NamedEntity Terminal { get; set; }
        public TerminalSettings TerminalSettings { get; set; }
        public TerminalsGroup TerminalsGroup { get; set; }
        public List<NamedEntity> PointsOfSale { get; set; } = new List<NamedEntity>();
        public List<RestaurantSection> Sections { get; set; } = new List<RestaurantSection>();
        public List<NamedEntity> Categories { get; set; } = new List<NamedEntity>();
        public List<TaxCategory> TaxCategories { get; set; } = new List<TaxCategory>();
        public List<ProductGroup> Groups { get; set; } = new List<ProductGroup>();
        public List<ProductScale> Scales { get; set; } = new List<ProductScale>();
        public List<NamedEntity> CompoundItemTemplates { get; set; } = new List<NamedEntity>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<User> Users { get; set; } = new List<User>();
        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();
        public List<DiscountType> DiscountTypes { get; set; } = new List<DiscountType>();
        public List<OrderType> OrderTypes { get; set; } = new List<OrderType>();
        public Dictionary<Guid, decimal> RemainingAmounts { get; set; } = new Dictionary<Guid, decimal>();

        /// <summary>Resolves the id references of the JSON into object references.</summary>
        public void Link()
        {
            foreach (var section in Sections)
            {
                section.TerminalsGroup = TerminalsGroup;
                section.Tables.ForEach(t => t.Section = section);
            }
            TerminalsGroup.DefaultTable = Sections.SelectMany(s => s.Tables).FirstOrDefault(t => t.Id == TerminalsGroup.DefaultTableId);
            Groups.ForEach(g => g.Parent = Groups.FirstOrDefault(p => p.Id == g.ParentId));
            foreach (var p in Products)
            {
                p.Category = Categories.FirstOrDefault(c => c.Id == p.CategoryId);
                p.Group = Groups.FirstOrDefault(g => g.Id == p.GroupId);
                p.Scale = Scales.FirstOrDefault(s => s.Id == p.ScaleId);
                p.Template = CompoundItemTemplates.FirstOrDefault(t => t.Id == p.TemplateId);
                p.SimpleModifiers.ForEach(m => m.Product = Products.First(x => x.Id == m.ProductId));
                foreach (var gm in p.GroupModifiers)
                {
                    gm.ProductGroup = Groups.First(g => g.Id == gm.ProductGroupId);
                    gm.Items.ForEach(m => m.Product = Products.First(x => x.Id == m.ProductId));
                }
            }
        }
    }

    public class Restaurant : IRestaurant
    {
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; }
        public string CrmId { get; set; }
        public bool IsRoundingDownOrderSum { get; set; }

        public override string ToString()
        {
            return CompanyName + " (" + DepartmentId + ")";
        }
    }

    public class TerminalSettings : ITerminalSettings
    {
        public bool IsMainTerminal { get; set; }
        public bool AskCashierForMultiCashRegisterPayment { get; set; }
        public string DeliverySettings { get; set; }
        public bool SectionsOrderComment { get; set; }
    }

    public class TerminalsGroup : Named, ITerminalsGroup
    {
        public bool ServicePrintOnOrderExit { get; set; }
        public Guid DefaultTableId { get; set; }
        [JsonIgnore]
        public ITable DefaultTable { get; set; }
    }

    public class RestaurantSection : Named, IRestaurantSection
    {
        public List<Table> Tables { get; set; } = new List<Table>();
        [JsonIgnore]
        public ITerminalsGroup TerminalsGroup { get; set; }

        IEnumerable<ITable> IRestaurantSection.Tables => Tables;
    }

    public class Table : Named, ITable
    {
        public int Number { get; set; }
        public bool IsActive { get; set; } = true;
        public int SeatingCapacity { get; set; }
        internal RestaurantSection Section;

        // Explicit, so that no public property leads back to the section (objects stay acyclic).
        IRestaurantSection ITable.RestaurantSection => Section;
    }

    public class TaxCategory : Named, ITaxCategory
    {
        public decimal? VatPercent { get; set; }
    }

    public class ProductGroup : Named, IProductGroup
    {
        public int MenuIndex { get; set; }
        public Guid? ParentId { get; set; }
        internal ProductGroup Parent;
    }

    public class ProductScale : Named, IProductScale
    {
        public List<ProductSize> Sizes { get; set; } = new List<ProductSize>();
        public Guid? DefaultSizeId { get; set; }
        [JsonIgnore]
        public IProductSize DefaultSize => Sizes.FirstOrDefault(s => s.Id == DefaultSizeId);
    }

    public class ProductSize : Named, IProductSize
    {
        public string KitchenName { get; set; }
        public int MenuIndex { get; set; }
    }

    public class SimpleModifier : ISimpleModifier, IChildModifier
    {
        public Guid ProductId { get; set; }
        [JsonIgnore]
        public IProduct Product { get; set; }
        public int DefaultAmount { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        public int FreeOfChargeAmount { get; set; }
    }

    public class GroupModifier : IGroupModifier
    {
        public Guid ProductGroupId { get; set; }
        [JsonIgnore]
        public IProductGroup ProductGroup { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        public int FreeOfChargeAmount { get; set; }
        public List<SimpleModifier> Items { get; set; } = new List<SimpleModifier>();

        IEnumerable<IChildModifier> IGroupModifier.Items => Items;
    }

    public class Product : Named, IProduct
    {
        public string Description { get; set; }
        public string DescriptionForeign { get; set; }
        public string FastCode { get; set; }
        public string ForeignName { get; set; }
        public string FullName { get; set; }
        public string KitchenName { get; set; }
        public string MeasuringUnitName { get; set; }
        public string Number { get; set; }
        public bool CanSetOpenPrice { get; set; }
        public decimal FoodValueCaloricity { get; set; }
        public decimal FoodValueCarbohydrate { get; set; }
        public decimal FoodValueFat { get; set; }
        public decimal FoodValueProtein { get; set; }
        public bool IsActive { get; set; } = true;
        public int MenuIndex { get; set; }
        public decimal Price { get; set; }
        public decimal? TaxPercent { get; set; }
        public ProductType Type { get; set; }
        /// <summary>Items of different cash registers make an order need a split before payment.</summary>
        public int CashRegister { get; set; }
        public Guid? CategoryId { get; set; }
        [JsonIgnore]
        public IProductCategory Category { get; set; }
        public Guid? GroupId { get; set; }
        internal ProductGroup Group;
        public Guid? ScaleId { get; set; }
        [JsonIgnore]
        public IProductScale Scale { get; set; }
        public Guid? TemplateId { get; set; }
        [JsonIgnore]
        public ICompoundItemTemplate Template { get; set; }
        [JsonProperty]
        internal List<SimpleModifier> SimpleModifiers { get; set; } = new List<SimpleModifier>();
        [JsonProperty]
        internal List<GroupModifier> GroupModifiers { get; set; } = new List<GroupModifier>();
    }

    /// <summary>An entity with nothing but id and name: category, point of sale, terminal, compound item template.</summary>
    public class NamedEntity : Named, IProductCategory, IPointOfSale, ITerminal, ICompoundItemTemplate
    {
    }

    public class User : Named, IUser
    {
        public string Card { get; set; }
        public string CellPhone { get; set; }
        public bool IsSessionOpen { get; set; }
        public int Type { get; set; }
        [JsonProperty]
        internal string Pin { get; set; }
        [JsonProperty]
        internal List<string> Roles { get; set; } = new List<string>();
        [JsonProperty]
        internal List<string> Permissions { get; set; } = new List<string>();
    }

    public class UserRole : IUserRole
    {
        public string Name { get; set; }
    }

    public class Credentials : ICredentials
    {
        internal User User;
    }

    public class PaymentType : Named, IPaymentType
    {
        public PaymentTypeKind Kind { get; set; }
        public bool CanBeExternalProcessed { get; set; }
        public bool CanDisplayChange { get; set; }
        public bool IsCombinable { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsHidden { get; set; }
        public bool OpenCashDrawerOnPay { get; set; }
        public string DiscountType { get; set; }
    }

    public class DiscountType : Named, IDiscountType
    {
        public bool CanApplySelectively { get; set; }
        public bool CanApplyManually { get; set; }
        public bool DiscountByFlexibleSum { get; set; }
        public bool IsAutomatic { get; set; }
        public bool CanApplyByCardNumber { get; set; }
    }

    public class OrderType : Named, IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class Street : Named, IStreet
    {
    }

    public class Client : Named, IClientStub
    {
        public List<PhoneDto> Phones { get; set; }
        public DateTime Created { get; set; }
    }
}
