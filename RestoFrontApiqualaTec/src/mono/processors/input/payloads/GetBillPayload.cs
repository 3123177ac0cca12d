using Newtonsoft.Json;
using ObjectDumping;
using Resto.Front.Api.qualaTec.mono.exceptions;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Payload для получения заказа.
    /// </summary>
    internal class GetBillPayload : BasePayload
    {
        /// <summary>
        /// Номер стола.
        /// </summary>
        [JsonProperty("tableNumber")]
        public int? TableNumber { get; set; }

        /// <summary>
        /// Guid стола.
        /// </summary>
        [JsonProperty("tableId")]
        public string TableId { get; set; }

        /// <summary>
        /// Номер заказа.
        /// </summary>
        [JsonProperty("orderNumber")]
        public int? OrderNumber { get; set; }

        /// <summary>
        /// Номер счета
        /// </summary>
        [JsonProperty("billId")]
        public string BillId { get; set; }
    }
}
