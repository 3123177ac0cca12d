/*
 * Carries one order position as JSON, with each member written under the key given by its
 * JsonProperty attribute, and implements DishCategoryI through four setters that only assign the
 * category and tax category values. ToString hands the whole object to
 * PropertyWriter.WriteProperties.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class Dish : DishCategoryI
    {
        [JsonProperty("positionId")] public String PositionId { get; set; }

        [JsonProperty("name")] public String Name { get; set; }

        [JsonProperty("size")] public String Size { get; set; }

        [JsonProperty("count")] public Decimal? Count { get; set; }

        [JsonProperty("sum")] public Decimal? Sum { get; set; }

        [JsonProperty("categoryId")] public String CategoryId { get; set; }

        [JsonProperty("category")] public String Category { get; set; }

        [JsonProperty("taxCategory")] public String TaxCategory { get; set; }

        /// <summary>
        /// A public field rather than a property, but its JsonProperty attribute still puts it in
        /// the JSON as taxCategoryId; SetTaxCategoryId writes this field.
        /// </summary>
        [JsonProperty("taxCategoryId")] public String taxCategoryId;

        [JsonProperty("orderNumber")] public Int32 OrderNumber { get; set; }

        [JsonProperty("type")] public String Type { get; set; }

        [JsonProperty("dishId")] public String DishId { get; set; }
        
        [JsonProperty("linkedTo")] public String LinkedTo { get; set; }

        public override String ToString()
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
            this.taxCategoryId = taxCategoryId;
        }

        public void SetTaxCategory(string taxCategory)
        {
            TaxCategory = taxCategory;
        }
    }
}
