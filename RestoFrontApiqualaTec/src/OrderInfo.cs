/*
 * Data objects describing an order for JSON output. OrderInfo carries bill and order ids, sums,
 * waiter, guests, state, table, payment type and flags. Its discounts come as a DiscountsDto
 * wrapping a list of DiscountDto, each copied from a host applied-discount item. OrderInfo's
 * ToString delegates to PropertyWriter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class OrderInfo
    {
        [JsonProperty("billId")]
        public string BillId { get; set; }

        [JsonProperty("orderNumber")]
        public int OrderNumber { get; set; }

        [JsonProperty("totalSum")]
        public decimal TotalSum { get; set; }

        [JsonProperty("rawSum")]
        public decimal RawSum { get; set; }

        /// <summary>
        /// May be null. Newtonsoft.Json writes null as a JSON null unless the serializer settings
        /// omit nulls, as MonoConnector's do.
        /// </summary>
        [JsonProperty("discounts")]
        public DiscountsDto Discounts { get; set; }

        [JsonProperty("waiterId")]
        public string WaiterId { get; set; }

        [JsonProperty("waiter")]
        public string Waiter { get; set; }

        [JsonProperty("guests")]
        public List<Guest> Guests { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("tableId")]
        public string TableId { get; set; }

        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty("rootBillId")]
        public string RootBillId { get; set; }

        [JsonProperty("isBanquetOrder")]
        public bool IsBanquetOrder { get; set; }

        [JsonProperty("isDelivery")]
        public bool IsDelivery { get; set; }

        [JsonProperty("pricingTime")]
        public string PricingTime { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("bonusSum")]
        public decimal BonusSum { get; set; }

        [JsonProperty("splitAvailable")]
        public bool SplitAvailable { get; set; }


        public override string ToString()
        {
            return PropertyWriter.WriteProperties(this);
        }

        /// <summary>
        /// Null Guests gives an empty string. Otherwise each guest's text is followed by a comma,
        /// including the last.
        /// </summary>
        protected string buildGuestsInfo()
        {
            if (Guests == null)
            {
                return "";
            }

            var sb = new StringBuilder();

            foreach (Guest guest in Guests)
            {
                sb.Append(guest.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Wraps the list so the JSON reads {"list":[...]} instead of a bare array.
    /// </summary>
    public class DiscountsDto
    {
        public DiscountsDto(List<DiscountDto> List)
        {
            this.List = List;
        }

        [JsonProperty("list")]
        public List<DiscountDto> List { get; set; }
    }

    public class DiscountDto
    {
        /// <summary>
        /// Reads from three levels of the host object. The sum and per-item sums come from the
        /// applied discount itself, IsSelectivelyApplied comes from its Discount, and the id, name
        /// and capability flags come from the discount's type. appliedDiscount, its Discount and
        /// its DiscountType must all be non-null.
        /// </summary>
        public DiscountDto(IAppliedDiscountItem appliedDiscount)
        {
            var discountItem = appliedDiscount.Discount;
            var discountType = discountItem.DiscountType;
            // The id is stored as text, so the JSON carries a string whatever the host type is.
            Id = discountType.Id.ToString();
            Name = discountType.Name;
            Sum = appliedDiscount.DiscountSum;
            IsSelectivelyApplied = discountItem.IsSelectivelyApplied;
            CanApplySelectively = discountType.CanApplySelectively; 
            CanApplyManually = discountType.CanApplyManually;
            DiscountByFlexibleSum = discountType.DiscountByFlexibleSum;
            IsAutomatic = discountType.IsAutomatic;
            CanApplyByCardNumber = discountType.CanApplyByCardNumber;
            // The host's map is referenced, not copied.
            DiscountSumByOrderItemId = appliedDiscount.DiscountSumByOrderItemId;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        [JsonProperty("isSelectivelyApplied")]
        public bool IsSelectivelyApplied { get; set; }

        [JsonProperty("canApplySelectively")]
        public bool CanApplySelectively { get; set; }

        [JsonProperty("canApplyManually")]
        public bool CanApplyManually { get; set; }

        [JsonProperty("discountByFlexibleSum")]
        public bool DiscountByFlexibleSum { get; set; }

        [JsonProperty("isAutomatic")]
        public bool IsAutomatic { get; set; }

        [JsonProperty("canApplyByCardNumber")]
        public bool CanApplyByCardNumber { get; set; }

        /// <summary>
        /// This key keeps its capital first letter, unlike the other camelCase keys. Guid keys are
        /// written as their string form, for example {"&lt;guid&gt;": 12.5}.
        /// </summary>
        [JsonProperty("DiscountSumByOrderItemId")]
        public IReadOnlyDictionary<System.Guid, decimal> DiscountSumByOrderItemId { get; set; }
   }
}
