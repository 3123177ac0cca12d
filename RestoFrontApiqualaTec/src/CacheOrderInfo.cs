/*
 * Pairs one order's info with the set of table numbers it occupies, serialized as "orderInfo" and
 * "tables".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec
{
    public class CacheOrderInfo
    {
        [JsonProperty("orderInfo")]
        public OrderInfo OrderInfo { get; set; }

        [JsonProperty("tables")]
        public ISet<int> Tables { get; set; }
    }
}
