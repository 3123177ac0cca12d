/*
 * Handles "paymentTypes" by projecting every payment type the front returns into a PaymentTypeDto
 * with a string id and a name.
 */
using System;
using System.Linq;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    class PaymentTypesCommandHandler : ICommandHandler
    {
        public string GetCommandType()
        {
            return "paymentTypes";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            // Select is deferred, so the projection runs only when the returned sequence is
            // enumerated.
            return PluginContext.Operations.GetPaymentTypes().Select(p => new PaymentTypeDto
            {
                Id = p.Id.ToString(),
                Name = p.Name
            });
        }
    }
}
