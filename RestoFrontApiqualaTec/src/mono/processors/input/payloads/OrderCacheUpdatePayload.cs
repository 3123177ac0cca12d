using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Payload для обновления кэша заказов, которые нужно загружать.
    /// </summary>
    internal class OrderCacheUpdatePayload : BasePayload
    {
        /// <summary>
        /// Список чисел, по которым должны загружаться заказы.
        /// </summary>
        [JsonProperty("orders")]
        public ISet<string> Orders { get; set; }
    }
}
