/*
 * Handles "ordersCacheUpdate" by handing the payload's order collection to
 * OrderCachingService.AddUpdateOrderCollection; no response object is produced.
 */
using System;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class OrdersCacheUpdateCommandHandler : ICommandHandler
    {
        private readonly OrderCachingService orderCachingService;

        public OrdersCacheUpdateCommandHandler(OrderCachingService orderCachingService)
        {
            this.orderCachingService = orderCachingService;
        }

        public string GetCommandType()
        {
            return "ordersCacheUpdate";
        }

        public Type GetPayloadType()
        {
            return typeof(OrderCacheUpdatePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            // Expects an OrderCacheUpdatePayload, the type GetPayloadType reports; any other type
            // throws InvalidCastException.
            OrderCacheUpdatePayload orderCachePayload = (OrderCacheUpdatePayload) payload;            
            orderCachingService.AddUpdateOrderCollection(orderCachePayload.Orders);
            // Returns null, since this command has no result body.
            return null;
        }
    }
}
