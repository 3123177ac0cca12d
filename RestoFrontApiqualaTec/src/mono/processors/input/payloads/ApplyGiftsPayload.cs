/*
 * JSON request body for applying gifts to a bill: the bill id plus a list of positions, each with
 * a discount amount and a count.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    public class ApplyGiftsPayload: BasePayload
    {
        /// <summary>
        /// The JSON key is "billId" even though the property is named OrderId.
        /// </summary>
        [JsonProperty("billId")]
        public Guid OrderId { get; set; }
        [JsonProperty("positions")]
        public List<PositionGiftInfo> Positions { get; set; }
    }

    public class PositionGiftInfo
    {
        [JsonProperty("positionId")]
        public Guid PositionId { get; set; }
        [JsonProperty("discountAmount")]
        public decimal DiscountAmount { get; set; }
        [JsonProperty("count")]
        public decimal Count { get; set; }
    }
}
