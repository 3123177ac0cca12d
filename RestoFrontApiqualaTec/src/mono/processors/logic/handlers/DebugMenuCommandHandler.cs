/*
 * Answers the "debugMenu" command by running the synchronized menu load for the request id. It
 * logs the whole result as JSON on success, or logs the exception on failure and throws it again.
 */
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using System;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class DebugMenuCommandHandler : ICommandHandler
    {
        private readonly MenuInfoLogic menuInfoLogic;

        public DebugMenuCommandHandler(MenuInfoLogic menuInfoLogic)
        {
            this.menuInfoLogic = menuInfoLogic;
        }

        public string GetCommandType()
        {
            return "debugMenu";
        }

        public Type GetPayloadType()
        {
            // Only the request id is read, so the base payload type is enough.
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            try
            {
                DalrarelLogger.Info("getMenuInfo {rId: " + payload.RequestId + "} start...");

                OperationInfoI res = menuInfoLogic.SynchronizedMenuLoad(payload.RequestId);

                // The full result is serialized with Json.NET into the log, so the size of the log
                // entry grows with the size of the menu.
                DalrarelLogger.Info("... getMenuInfo {rId: " + payload.RequestId + "} finish with answer: " + JsonConvert.SerializeObject(res));
                return res;
            }
            catch (Exception ex)
            {
                DalrarelLogger.Error("... getMenuInfo {rId: " + payload.RequestId + "} finish with exception: ", ex);
                throw ex;
            }
        }
    }
}
