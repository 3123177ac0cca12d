/*
 * Handles "stopList" by reading each product's remaining amount from the front and returning the
 * amounts in a StopListResponse keyed by product id string. Start and answer are logged, and a
 * failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    class StopListCommandHandler : ICommandHandler
    {
        public string GetCommandType()
        {
            return "stopList";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            try
            {
                DalrarelLogger.Info("performStopList {rId: " + payload.RequestId + "} start...");
                StopListResponse stopListResponse = this.getStopList(payload.RequestId);
                DalrarelLogger.Info(
                    "... performStopList {rId: " + payload.RequestId + "} finish with answer: " + stopListResponse);
                return stopListResponse;
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("... performStopList {rId: " + payload.RequestId + "} finish with exception: ", e);
                throw e;
            }
        }

        private StopListResponse getStopList(string rId)
        {
            // The result is keyed by product, and each entry becomes one response item.
            Dictionary<IProduct, decimal> stopList = PluginContext.Operations.GetProductsRemainingAmounts();
            StopListResponse response = new StopListResponse(rId);
            // A null or empty result still gives a response carrying the request id and no items.
            if (stopList != null && stopList.Count > 0)
            {
                foreach (KeyValuePair<IProduct, decimal> s in stopList)
                {
                    // For example, a product with 3.5 remaining gives an item of its Guid as a
                    // string and 3.5.
                    response.addItem(s.Key.Id.ToString(), s.Value);
                }
            }

            return response;
        }
    }
}
