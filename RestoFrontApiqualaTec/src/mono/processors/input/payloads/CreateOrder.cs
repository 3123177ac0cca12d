/*
 * Request body for creating an order: name, table, optional delivery address, service type, client
 * name and phone, item lines, comment and payment amount.
 */
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.qualaTec.mono.utils;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    public class CreateOrder:BasePayload
    {
        /// <summary>
        /// OrderName and TableId are public fields rather than properties; Newtonsoft binds them
        /// through their JsonProperty attributes all the same.
        /// </summary>
        [JsonProperty("orderName")] public String OrderName;

        [JsonProperty("tableId")] public String TableId;

        [JsonProperty("address")] public AddressDto Address { get; set; }

        /// <summary>
        /// Typed as the platform's OrderServiceTypes enum rather than a string.
        /// </summary>
        [JsonProperty("orderType")] public OrderServiceTypes OrderType { get; set; }

        [JsonProperty("clientName")]  public String ClientName { get; set; }

        [JsonProperty("clientPhone")] public String ClientPhone { get; set; }

        [JsonProperty("items")] public List<Item> Items { get; set; }

       [JsonProperty("comment")] public String Comment { get; set; }

       [JsonProperty("paymentAmount")] public decimal PaymentAmount { get; set; }
    }

    public class AddressDto
    {
        [JsonProperty("streetName")] public String StreetName { get; set; }

        [JsonProperty("house")] public String House { get; set; }

        [JsonProperty("building")] public String Building { get; set; }

        [JsonProperty("flat")] public String Flat { get; set; }
    }
    public class Item
    {
        /// <summary>
        /// The item id is a string here, whereas ItemInfo in the restrictions payload uses a Guid.
        /// </summary>
        [JsonProperty("id")] public String Id { get; set; }

        [JsonProperty("quantity")] public decimal Quantity { get; set; }
    }
}
