/*
 * Defines the JSON shapes, via Newtonsoft attributes, for a menu response and its parts. Those
 * parts are groups, dishes, modifiers, and the links from a dish to single modifiers and to
 * modifier groups. MenuResponse collects these lists under a request id. ModifierLink and
 * GroupModifierLink compare by Id alone, so list and hash lookups treat links with the same Id and
 * exact type as one. Every ToString delegates to PropertyWriter for a property dump.
 */
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo;
using Resto.Front.Api.qualaTec.mono.utils;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec
{
    public class MenuResponse : OperationInfoI
    {
        /// <summary>
        /// Unlike the other lists, TerminalsGroups has no initializer, so it serializes as null
        /// until assigned.
        /// </summary>
        [JsonProperty("terminalsGroups")]
        public List<TerminalsGroupDto> TerminalsGroups;

        /// <summary>
        /// Private but still written to JSON as "rID" because of the attribute; it is set only
        /// through the constructor.
        /// </summary>
        [JsonProperty("rID")]
        private string rId;

        [JsonProperty("hostTerminalsGroup")]
        public TerminalsGroupDto HostTerminalsGroup { get; set; }

        /// <summary>
        /// Groups, Dishes, Modifiers and GroupModifiers start as empty lists, so callers can Add
        /// without a null check.
        /// </summary>
        [JsonProperty("groups")]
        public List<GroupInfo> Groups { get; set; } = new List<GroupInfo>();

        [JsonProperty("dishes")]
        public List<DishInfo> Dishes { get; set; } = new List<DishInfo>();

        [JsonProperty("modifiers")]
        public List<ModifierInfo> Modifiers { get; set; } = new List<ModifierInfo>();

        [JsonProperty("groupModifiers")]
        public List<GroupModifierDto> GroupModifiers { get; set; } = new List<GroupModifierDto>();

        /// <summary>
        /// MenuSections has no initializer and serializes as null unless assigned.
        /// </summary>
        [JsonProperty("menuSections")]
        public List<MenuSectionDto> MenuSections { get; set; }

        public MenuResponse(string rId)
        {
            this.rId = rId;
        }

        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }
    }

    public class GroupInfo
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("parentId")]
        public string ParentId;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("menuIndex")]
        public int MenuIndex;

        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }
    }

    public class ModifierInfo : DishCategoryI
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Scale can only be assigned from inside this assembly; the same holds in DishInfo.
        /// </summary>
        [JsonProperty("scale")]
        public JsProductScale Scale { get; internal set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("taxCategoryId")]
        public string TaxCategoryId { get; set; }

        [JsonProperty("taxCategory")]
        public string TaxCategory { get; set; }

        [JsonProperty("vendorCode")]
        public string VendorCode { get; set; }

        /// <summary>
        /// The constructor leaves Scale, VendorCode and the four category fields unset; those are
        /// filled later through the setters or properties.
        /// </summary>
        public ModifierInfo(string id, string groupId, string name, string description, string unit, decimal price,
                            bool isActive)
        {
            Id = id;
            GroupId = groupId;
            Name = name;
            Description = description;
            Unit = unit;
            Price = price;
            IsActive = isActive;
        }

        public ModifierInfo()
        {
        }

        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }

        /// <summary>
        /// These Set methods do the same as assigning the public properties directly.
        /// </summary>
        public void SetCategoryId(string categoryId)
        {
            CategoryId = categoryId;
        }

        public void SetCategory(string category)
        {
            Category = category;
        }

        public void SetTaxCategoryId(string taxCategoryId)
        {
            TaxCategoryId = taxCategoryId;
        }

        public void SetTaxCategory(string taxCategory)
        {
            TaxCategory = taxCategory;
        }
    }

    public class DishInfo : DishCategoryI
    {
        /// <summary>
        /// A public field rather than a property, still serialized as "modifierSchemeId".
        /// </summary>
        [JsonProperty("modifierSchemeId")]
        public string ModifierSchemeId;

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// A set, so a dish lists each menu section id at most once; it is null until assigned.
        /// </summary>
        [JsonProperty("menuSections")]
        public HashSet<string> MenuSections { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("scale")]
        public JsProductScale Scale { get; internal set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("taxCategoryId")]
        public string TaxCategoryId { get; set; }

        [JsonProperty("taxCategory")]
        public string TaxCategory { get; set; }

        [JsonProperty("vendorCode")]
        public string VendorCode { get; set; }

        /// <summary>
        /// Links to individual modifiers; entries are expected to refer to ids among
        /// MenuResponse.Modifiers.
        /// </summary>
        [JsonProperty("modifiers")]
        public List<ModifierLink> Modifiers { get; set; } = new List<ModifierLink>();

        [JsonProperty("groupModifiers")]
        public List<GroupModifierLink> GroupModifiers { get; set; } = new List<GroupModifierLink>();

        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }

        public void SetCategoryId(string categoryId)
        {
            CategoryId = categoryId;
        }

        public void SetCategory(string category)
        {
            Category = category;
        }

        public void SetTaxCategoryId(string taxCategoryId)
        {
            TaxCategoryId = taxCategoryId;
        }

        public void SetTaxCategory(string taxCategory)
        {
            TaxCategory = taxCategory;
        }
    }

    public class ModifierLink
    {
        [JsonProperty("id")]
        public string Id;

        /// <summary>
        /// Nullable so that an absent default serializes as null rather than zero; FreeAmount is
        /// never set by the constructor and stays null unless assigned.
        /// </summary>
        [JsonProperty("defaultAmount")]
        public int? DefaultAmount;

        [JsonProperty("minAmount")]
        public int MinAmount;

        [JsonProperty("maxAmount")]
        public int MaxAmount;

        [JsonProperty("required")]
        public bool Required;

        [JsonProperty("freeAmount")]
        public int? FreeAmount;

        public ModifierLink(string id, int? defaultAmount, int minAmount, int maxAmount)
        {
            Id = id;
            DefaultAmount = defaultAmount;
            MinAmount = minAmount;
            MaxAmount = maxAmount;
            // Required is derived once from the minimum: minAmount 1 gives true and minAmount 0
            // gives false. Changing MinAmount later does not update it.
            Required = minAmount > 0;
        }

        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }

        /// <summary>
        /// Identity is the Id only; amounts and Required are ignored, so two links with the same Id
        /// but different limits are equal.
        /// </summary>
        private bool Equals(ModifierLink other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact runtime type check, so a ModifierLink and a GroupModifierLink with the same
            // Id are never equal.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((ModifierLink)obj);
        }

        public override int GetHashCode()
        {
            // Hash uses the same Id as Equals, keeping the two consistent; a null Id hashes to 0,
            // and two null-Id links of the same type are equal.
            return Id != null ? Id.GetHashCode() : 0;
        }
    }

    public class GroupModifierLink : ModifierLink
    {
        /// <summary>
        /// Whether the child modifiers carry their own min/max limits, in addition to the group's.
        /// </summary>
        [JsonProperty("childModifiersHaveMinMaxRestrictions")]
        public bool ChildModifiersHaveMinMaxRestrictions { get; set; }
        [JsonProperty("childModifiers")]
        public List<ModifierLink> ChildModifiers { get; set; } = new List<ModifierLink>();

        /// <summary>
        /// The base receives minAmount both as the default and as the minimum. With min 2 and max
        /// 5, the link gets DefaultAmount 2, MinAmount 2, MaxAmount 5 and Required true.
        /// </summary>
        public GroupModifierLink(string id, int minAmount, int maxAmount) : base(id, minAmount, minAmount, maxAmount)
        {
        }

        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }
    }

}
