/*
 * Answers the "createOrderOnTable" command by checking that the payload has a non-blank origin
 * name and external id, then hands order creation and payment to OrderCreationService and returns
 * its result as is.
 */
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;
using System;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class CreateOrderOnTableHandler : ICommandHandler
    {
        private readonly OrderCreationService orderCreationService;

        public CreateOrderOnTableHandler(OrderCreationService orderCreationService)
        {
            this.orderCreationService = orderCreationService;
        }

        public string GetCommandType()
        {
            return "createOrderOnTable";
        }

        public Type GetPayloadType()
        {
            return typeof(CreateOrderOnTablePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            CreateOrderOnTablePayload createOrderOnTablePayload = payload as CreateOrderOnTablePayload;
            // Blank counts as empty: a value made only of spaces fails the same way as null,
            // before any order is created.
            if (createOrderOnTablePayload.OriginName == null || createOrderOnTablePayload.OriginName.Trim().Length == 0)
                throw new ArgumentException("OriginName is empty");
            if (createOrderOnTablePayload.ExternalId == null || createOrderOnTablePayload.ExternalId.Trim().Length == 0)
                throw new ArgumentException("ExternalId is empty");

            return orderCreationService.CreateAndPayOrder(createOrderOnTablePayload);
        }
    }
}
