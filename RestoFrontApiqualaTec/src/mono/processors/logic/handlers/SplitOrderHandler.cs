/*
 * Handles "splitOrder" by casting the payload to SplitOrderPayload and returning whatever
 * SplitService.SplitOrder produces. There is no logging or exception handling here, so failures
 * propagate to the caller.
 */
using System;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;


namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class SplitOrderHandler :ICommandHandler
    {
        private readonly SplitService splitService;

        public SplitOrderHandler(SplitService splitService)
        {
            this.splitService = splitService;
        }

        public string GetCommandType()
        {
            return "splitOrder";
        }

        public Type GetPayloadType()
        {
            return typeof(SplitOrderPayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            SplitOrderPayload splitOrderPayload = (SplitOrderPayload)payload;
            return splitService.SplitOrder(splitOrderPayload);
        }
    }
}
