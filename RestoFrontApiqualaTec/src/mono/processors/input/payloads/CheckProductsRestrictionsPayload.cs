/*
 * Request body listing menu items by Guid, each with a decimal quantity and optional modifiers;
 * CreateOrderOnTablePayload inherits this list.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    public class CheckProductsRestrictionsPayload : BasePayload
    {
        [JsonProperty("items")]
        public ItemInfo[] Items { get; set; }
    }

    public class ItemInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Modifier quantities are whole numbers, while item quantities are decimal.
        /// </summary>
        [JsonProperty("modifiers")]
        public ModifierInfo[] Modifiers { get; set; }
    }

    public class ModifierInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// GroupId stays a string, unlike the Guid ids around it.
        /// </summary>
        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }
    }
}
