/*
 * Declares the JSON model for a products reply: a request id plus a list of ProductData. Each
 * ProductData nests colors, time spans, sizes, scales, templates, groups and modifiers, and a
 * modifier nests a JsProduct. Properties have internal setters, so only code in this assembly
 * fills them. Each JsonProperty name fixes the key written to the output.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.qualaTec {

    /// <summary>Cериализуемое представление о ответе на запрос <c>products</c>.</summary>
    public class ProductsResponse : OperationInfoI {

        /// <summary>
        /// The field is private, but the attribute makes Json.NET write it under "rID". It echoes
        /// the id passed to the constructor.
        /// </summary>
        [JsonProperty("rID")]
        /// <summary>rID</summary>
        private String rId;

        /// <summary>
        /// Starts as an empty list, so a reply with no products serializes as an empty array rather
        /// than null.
        /// </summary>
        [JsonProperty("products")]
        /// <summary>products</summary>
        private List<ProductData> products = new List<ProductData>();

        /// <summary>Создает новый экземпляр класса.
        /// </summary>
        public ProductsResponse(String rId) {
            this.rId = rId;
        }

        /// <summary>
        /// Returns the same list the response serializes, not a copy, so products added through it
        /// appear in the output.
        /// </summary>
        public List<ProductData> getProducts() {
            return products;
        }
    }

    /// <summary>Описание продукта.
    /// </summary>
    public class ProductData {
	    
	    /// <summary>
	    /// The color is a nested JsColor object; under Json.NET's default settings, an unset color
	    /// is written as JSON null.
	    /// </summary>
	    [JsonProperty("backgroundColor")]
	    public JsColor BackgroundColor { get; internal set; }

	    [JsonProperty("canSetOpenPrice")]
	    public Boolean CanSetOpenPrice { get; internal set; }

	    /// <summary>
	    /// The key "class" is a C# keyword, so the property is named Class and mapped by the
	    /// attribute.
	    /// </summary>
	    [JsonProperty("class")]
	    public String Class { get; internal set; }

	    [JsonProperty("description")]
	    public String Description { get; internal set; }

	    [JsonProperty("descriptionForeign")]
	    public String DescriptionForeign { get; internal set; }

	    [JsonProperty("expirationTime")]
	    public JsTimeSpan ExpirationTime { get; internal set; }

	    [JsonProperty("fastCode")]
	    public String FastCode { get; internal set; }

	    /// <summary>
	    /// FontColor is an internal field rather than a property, but the attribute still makes
	    /// Json.NET serialize it under "fontColor".
	    /// </summary>
	    [JsonProperty("fontColor")]
	    internal JsColor FontColor;

	    [JsonProperty("foodValueCaloricity")]
	    public Decimal FoodValueCaloricity { get; internal set; }

	    [JsonProperty("foodValueCarbohydrate")]
	    public Decimal FoodValueCarbohydrate { get; internal set; }

	    [JsonProperty("foodValueFat")]
	    public Decimal FoodValueFat { get; internal set; }

	    [JsonProperty("foodValueProtein")]
	    public Decimal FoodValueProtein { get; internal set; }

	    [JsonProperty("foreignName")]
	    public String ForeignName { get; internal set; }

	    [JsonProperty("fullName")]
	    public String FullName { get; internal set; }

	    [JsonProperty("hasMenuImage")]
	    public Boolean HasMenuImage { get; internal set; }

	    [JsonProperty("id")]
	    public String Id { get; internal set; }

	    [JsonProperty("isActive")]
	    public Boolean IsActive { get; internal set; }

	    [JsonProperty("kitchenName")]
	    public String KitchenName { get; internal set; }

	    [JsonProperty("measuringUnitName")]
	    public String MeasuringUnitName { get; internal set; }

	    [JsonProperty("menuIndex")]
	    public Int32 MenuIndex { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }

	    [JsonProperty("number")]
	    public String Number { get; internal set; }

	    /// <summary>
	    /// Price and the nutrition values default to 0 when never set, which in the JSON cannot be
	    /// told apart from a real zero.
	    /// </summary>
	    [JsonProperty("price")]
	    public Decimal Price { get; internal set; }

	    internal JsRateSchedule rateSchedule;

	    /// <summary>
	    /// TaxPercent is nullable, so a product with no tax percent is written as null rather than
	    /// 0, and a receiver can tell the two apart.
	    /// </summary>
	    [JsonProperty("taxPercent")]
	    public Decimal? TaxPercent { get; internal set; }
 
	    [JsonProperty("type")]
	    public String Type { get; internal set; }

	    /// <summary>
	    /// ProductCategory carries a Guid id, which Json.NET writes as a hyphenated string.
	    /// </summary>
	    [JsonProperty("category")]
	    public ProductCategory Category { get; internal set; }
	    
	    [JsonProperty("scale")]
	    public JsProductScale Scale { get; internal set; }
	    
	    [JsonProperty("template")]
	    public JsCompoundItemTemplate Template { get; internal set; }
	    
	    [JsonProperty("parent")]
	    public JsProductGroup Parent { get; internal set; }

	    /// <summary>
	    /// Both modifier lists and the disabled sizes are internal fields kept in the output by
	    /// their attributes. An unset list is written as null, not as an empty array.
	    /// </summary>
	    [JsonProperty("disabledSizes")]
	    internal List<JsProductSize> disabledSizes;

	    [JsonProperty("groupModifiers")]
	    internal List<JsGroupModifier> groupModifiers;

	    /// <summary>
	    /// Each simple modifier wraps a JsProduct, which itself has no modifier lists, so nesting
	    /// stops one level below the product.
	    /// </summary>
	    [JsonProperty("simpleModifiers")]
	    public List<JsSimpleModifier> SimpleModifiers { get; internal set; }
    }

    /// <summary>
    /// Holds a color as separate A, R, G, B bytes (0 to 255 each), float hue, saturation and
    /// brightness, flags, a name and a packed Argb integer. The class computes none of these from
    /// the others, so whoever fills it must keep them consistent.
    /// </summary>
    public class JsColor {

	    [JsonProperty("a")]
	    public Byte A { get; internal set; }
	    
	    [JsonProperty("b")]
	    public Byte B { get; internal set; }
	    
	    [JsonProperty("g")]
	    public Byte G { get; internal set; }
	    
	    [JsonProperty("r")]
	    public Byte R { get; internal set; }
	    
	    [JsonProperty("brightness")]
	    public Single Brightness { get; internal set; }
	    
	    [JsonProperty("hue")]
	    public Single Hue { get; internal set; }
	    
	    [JsonProperty("saturation")]
	    public Single Saturation { get; internal set; }
	    
	    [JsonProperty("isEmpty")]
	    public Boolean IsEmpty { get; internal set; }
	    
	    [JsonProperty("isKnownColor")]
	    public Boolean IsKnownColor { get; internal set; }
	    
	    [JsonProperty("isNamedColor")]
	    public Boolean IsNamedColor { get; internal set; }
	    
	    [JsonProperty("isSystemColor")]
	    public Boolean IsSystemColor { get; internal set; }
	    
	    [JsonProperty("name")]
	    public String Name { get; internal set; }
	    
	    /// <summary>
	    /// Argb is a signed Int32, so an opaque color with A = 255 packs to a negative value, e.g.
	    /// 0xFFFF0000 becomes -65536.
	    /// </summary>
	    [JsonProperty("argb")]
	    public Int32 Argb { get; internal set; }
	    
	    [JsonProperty("knownColor")]
	    public String KnownColor { get; internal set; }
    }

    /// <summary>
    /// A minimal category reference with a Guid id and a name; ProductData and JsProduct both use
    /// this type.
    /// </summary>
    public class ProductCategory {

	    [JsonProperty("id")]
	    public Guid Id { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }
    }

    /// <summary>Representes a time interval
    /// </summary>
    public class JsTimeSpan {

	    /// <summary>
	    /// The Double totals can hold fractions and the Int32 fields below cannot. If filled from a
	    /// .NET TimeSpan of 90 minutes, TotalHours is 1.5 while Hours is 1 and Minutes is 30.
	    /// </summary>
	    [JsonProperty("totalDays")]
	    public Double TotalDays { get; internal set; }

	    [JsonProperty("totalHours")]
	    public Double TotalHours { get; internal set; }

	    [JsonProperty("totalMinutes")]
	    public Double TotalMinutes { get; internal set; }

	    [JsonProperty("totalSeconds")]
	    public Double TotalSeconds { get; internal set; }

	    [JsonProperty("totalMilliseconds")]
	    public Double TotalMilliseconds { get; internal set; }

	    [JsonProperty("days")]
	    public Int32 Days { get; internal set; }

	    [JsonProperty("hours")]
	    public Int32 Hours { get; internal set; }

	    [JsonProperty("minutes")]
	    public Int32 Minutes { get; internal set; }

	    [JsonProperty("seconds")]
	    public Int32 Seconds { get; internal set; }

	    [JsonProperty("milliseconds")]
	    public Int32 Milliseconds { get; internal set; }

	    /// <summary>
	    /// Ticks is Int64; a count in .NET's 100-nanosecond ticks would pass Int32.MaxValue after
	    /// about 214 seconds.
	    /// </summary>
	    [JsonProperty("ticks")]
	    public Int64 Ticks { get; internal set; }
    }

    /// <summary>
    /// A size reference with a string id. ProductConverter.ConvertProductSize builds it, and scales
    /// and disabled-size lists reuse it.
    /// </summary>
    public class JsProductSize {

	    [JsonProperty("id")]
	    public String Id { get; internal set; }

	    [JsonProperty("kitchenName")]
	    public String KitchenName { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }

	    [JsonProperty("menuIndex")]
	    public Int32 MenuIndex { get; internal set; }
    }

    /// <summary>
    /// Amount limits are plain integers. Nothing here checks that the minimum is at most the
    /// maximum or that the free amount fits between them.
    /// </summary>
    public class JsGroupModifier {

	    [JsonProperty("freeOfChargeAmount")]
	    public Int32 FreeOfChargeAmount { get; internal set; }

	    [JsonProperty("maximumAmount")]
	    public Int32 MaximumAmount { get; internal set; }

	    [JsonProperty("minimumAmount")]
	    public Int32 MinimumAmount { get; internal set; }

	    [JsonProperty("productGroup")]
	    public JsProductGroup ProductGroup { get; internal set; }
    }

    /// <summary>
    /// A group with colors and menu data. Children are given as lists of strings rather than nested
    /// groups, so serializing a group never recurses into its subtree.
    /// </summary>
    public class JsProductGroup {

	    [JsonProperty("backgroundColor")]
	    public JsColor BackgroundColor { get; internal set; }

	    [JsonProperty("fontColor")]
	    public JsColor FontColor { get; internal set; }

	    [JsonProperty("hasMenuImage")]
	    public Boolean HasMenuImage { get; internal set; }

	    [JsonProperty("id")]
	    public Guid Id { get; internal set; }

	    [JsonProperty("menuIndex")]
	    public Int32 MenuIndex { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }

	    /// <summary>
	    /// An internal field serialized through its attribute. Like the child lists, it refers to
	    /// another group by string, not by object.
	    /// </summary>
	    [JsonProperty("parentGroupId")]
	    internal String parentGroupId;

	    [JsonProperty("childGroups")]
	    public List<String> ChildGroups { get; internal set; }

	    [JsonProperty("childProducts")]
	    public List<String> ChildProducts { get; internal set; }
    }

    /// <summary>
    /// A scale with a string id and its default size; ProductConverter.ConvertScale produces it
    /// from the Front API scale.
    /// </summary>
    public class JsProductScale {

	    [JsonProperty("id")]
	    public String Id { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }

	    [JsonProperty("defaultSize")]
	    public JsProductSize DefaultSize { get; internal set; }
    }

    public class JsRateSchedule {

	    [JsonProperty("minimumDuration")]
	    public JsTimeSpan MinimumDuration { get; internal set; }

	    [JsonProperty("timingMode")]
	    public String TimingMode { get; internal set; }

	    [JsonProperty("timingStep")]
	    public JsTimeSpan TimingStep { get; internal set; }

	    [JsonProperty("items")]
	    public List<JsRateScheduleItem> Items { get; internal set; }
    }

    public class JsRateScheduleItem {

    }

    public class JsCompoundItemTemplate {

	    [JsonProperty("allowProductsCombining")]
	    public Boolean AllowProductsCombining { get; internal set; }

	    [JsonProperty("id")]
	    public String Id { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }

	    [JsonProperty("scale")]
	    public JsProductScale Scale { get; internal set; }
    }

    /// <summary>
    /// Amounts are plain integers with no checks here; Product nests a complete JsProduct.
    /// </summary>
    public class JsSimpleModifier {

	    [JsonProperty("defaultAmount")]
	    public Int32 DefaultAmount { get; internal set; }

	    [JsonProperty("freeOfChargeAmount")]
	    public Int32 FreeOfChargeAmount { get; internal set; }

	    [JsonProperty("maximumAmount")]
	    public Int32 MaximumAmount { get; internal set; }

	    [JsonProperty("minimumAmount")]
	    public Int32 MinimumAmount { get; internal set; }

	    [JsonProperty("amountIndependentOfParentAmount")]
	    public Boolean AmountIndependentOfParentAmount { get; internal set; }

	    [JsonProperty("product")]
	    public JsProduct Product { get; internal set; }
    }

    /// <summary>
    /// Describes a product nested inside a simple modifier. It shares most keys with ProductData
    /// and adds "rateSchedule". It lacks "type", "class", "groupModifiers" and "simpleModifiers",
    /// so a modifier's product cannot nest further modifiers.
    /// </summary>
    public class JsProduct {
	    
	    [JsonProperty("backgroundColor")]
	    public JsColor BackgroundColor { get; internal set; }

	    [JsonProperty("canSetOpenPrice")]
	    public Boolean CanSetOpenPrice { get; internal set; }

	    [JsonProperty("category")]
	    public ProductCategory Category { get; internal set; }

	    [JsonProperty("description")]
	    public String Description { get; internal set; }

	    [JsonProperty("descriptionForeign")]
	    public String DescriptionForeign { get; internal set; }

	    [JsonProperty("expirationTime")]
	    public JsTimeSpan ExpirationTime { get; internal set; }

	    [JsonProperty("fastCode")]
	    public String FastCode { get; internal set; }

	    [JsonProperty("fontColor")]
	    public JsColor FontColor { get; internal set; }

	    [JsonProperty("foodValueCaloricity")]
	    public Decimal FoodValueCaloricity { get; internal set; }

	    [JsonProperty("foodValueCarbohydrate")]
	    public Decimal FoodValueCarbohydrate { get; internal set; }

	    [JsonProperty("foodValueFat")]
	    public Decimal FoodValueFat { get; internal set; }

	    [JsonProperty("foodValueProtein")]
	    public Decimal FoodValueProtein { get; internal set; }

	    [JsonProperty("foreignName")]
	    public String ForeignName { get; internal set; }

	    [JsonProperty("fullName")]
	    public String FullName { get; internal set; }

	    [JsonProperty("parent")]
	    public JsProductGroup Parent { get; internal set; }

	    [JsonProperty("hasMenuImage")]
	    public Boolean HasMenuImage { get; internal set; }

	    [JsonProperty("id")]
	    public String Id { get; internal set; }

	    [JsonProperty("isActive")]
	    public Boolean IsActive { get; internal set; }

	    [JsonProperty("kitchenName")]
	    public String KitchenName { get; internal set; }

	    [JsonProperty("measuringUnitName")]
	    public String MeasuringUnitName { get; internal set; }

	    [JsonProperty("menuIndex")]
	    public Int32 MenuIndex { get; internal set; }

	    [JsonProperty("name")]
	    public String Name { get; internal set; }

	    [JsonProperty("number")]
	    public String Number { get; internal set; }

	    [JsonProperty("price")]
	    public Decimal Price { get; internal set; }

	    [JsonProperty("rateSchedule")]
	    public JsRateSchedule RateSchedule { get; internal set; }

	    [JsonProperty("taxPercent")]
	    public Decimal? TaxPercent { get; internal set; }
 
	    [JsonProperty("scale")]
	    public JsProductScale Scale { get; internal set; }

	    [JsonProperty("template")]
	    public JsCompoundItemTemplate Template { get; internal set; }

	    [JsonProperty("disabledSizes")]
	    public List<JsProductSize> DisabledSizes { get; internal set; }
    }
}
