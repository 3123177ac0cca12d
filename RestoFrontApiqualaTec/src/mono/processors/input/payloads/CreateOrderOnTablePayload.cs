/*
 * Table order request: inherits the item list and adds an external id, origin name, target table,
 * optional waiter and fiscal key/value rows.
 */
using System;
using Newtonsoft.Json;
namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    public class CreateOrderOnTablePayload:CheckProductsRestrictionsPayload
    {
        [JsonProperty("externalId")] public String ExternalId { get; set; }

        [JsonProperty("originName")] public String OriginName { get; set; }
        
        [JsonProperty("tableId")] public Guid TableId { get; set; }

        /// <summary>
        /// Nullable, so an absent or null waiterId stays null.
        /// </summary>
        [JsonProperty("waiterId")] public Guid? WaiterId { get; set; }
        [JsonProperty("fiscalData")] public FiscalDataRow[] FiscalData { get; set; }
    }
}
