/*
 * Webhook payload of type ORDERS_CACHE. It carries the id and revision of each current order, plus
 * full cached info for the orders that changed.
 */
using Resto.Front.Api.qualaTec.dto;
using Resto.Front.Api.qualaTec.mono.net.dto;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec
{
    public class OrderCacheResponse : WebhookDto
    {
        public OrderCacheResponse() : base(WebhookTypes.ORDERS_CACHE.ToString()) {}

        [JsonProperty("actualOrders")]
        public ISet<ShortOrderCacheInfo> ActualOrders { get; set; }

        [JsonProperty("changedOrders")]
        public IList<CacheOrderInfo> ChangedOrders { get; set; }
    }
}
