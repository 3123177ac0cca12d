/*
 * Forwards the restrictions check to ProductCheckerService, which does all the work;
 * GetPayloadType names the payload class that HandleCommand casts to, so the two must stay in
 * step.
 */
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;
using System;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    /// <summary>
    /// Handles "checkProductsRestrictions" by passing the typed payload to ProductCheckerService.
    /// </summary>
    internal class CheckProductsRestrictionsHandler : ICommandHandler
    {
        /// <summary>
        /// Supplied through the constructor and kept for the handler's lifetime; the handler holds
        /// no other state.
        /// </summary>
        private readonly ProductCheckerService productCheckerService;

        public CheckProductsRestrictionsHandler(ProductCheckerService productCheckerService)
        {
            this.productCheckerService = productCheckerService;
        }

        public string GetCommandType()
        {
            return "checkProductsRestrictions";
        }

        public Type GetPayloadType()
        {
            return typeof(CheckProductsRestrictionsPayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            // Direct cast: a payload of another type throws InvalidCastException.
            CheckProductsRestrictionsPayload p = (CheckProductsRestrictionsPayload)payload;
            // The service's result is returned unchanged, so the response shape is decided there,
            // not here.
            return productCheckerService.CheckRestrictions(p);
        }
    }
}
