/*
 * Identifies one cached order version by its order id and revision, serialized as "orderId" and
 * "revision".
 */
using Newtonsoft.Json;
namespace Resto.Front.Api.qualaTec
{
    public class ShortOrderCacheInfo
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("revision")]
        public string Revision { get; set; }
    }
}
