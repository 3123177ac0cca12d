/*
 * Answers the "categoriesInfo" command by loading category information for the request id, logging
 * the start, the result or the exception under a context string that carries that id.
 */
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using System;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class CategoriesCommandHandler : ICommandHandler
    {
        private readonly CategoriesInfoLogic categoriesInfoLogic;

        public CategoriesCommandHandler(CategoriesInfoLogic categoriesInfoLogic)
        {
            this.categoriesInfoLogic = categoriesInfoLogic;
        }

        public string GetCommandType()
        {
            return "categoriesInfo";
        }

        public Type GetPayloadType()
        {
            // Only the request id is read, so the base payload type is enough.
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            String logContext = "performGetCategoriesInfo {rId: " + payload.RequestId + "}";
            try
            {
                DalrarelLogger.Info(logContext + " start...");

                OperationInfoI res = categoriesInfoLogic.getCategoriesInfo(payload.RequestId);

                DalrarelLogger.Info(string.Format("... {0} finish with answer: {1}", logContext, res));
                return res;
            }
            catch (Exception ex)
            {
                // Failures are logged with the request context and then thrown again to the
                // caller.
                DalrarelLogger.Error("... " + logContext + " finish with exception: ", ex);
                throw ex;
            }
        }
    }
}
