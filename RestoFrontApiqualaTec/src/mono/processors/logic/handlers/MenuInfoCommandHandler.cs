/*
 * Handles "menuInfo" by delegating to MenuInfoLogic.SynchronizedMenuLoad with the request id.
 * Start and finish are logged, and a failure is logged and rethrown.
 */
using System;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class MenuInfoCommandHandler : ICommandHandler
    {
        private readonly MenuInfoLogic menuInfoLogic;

        public MenuInfoCommandHandler(MenuInfoLogic menuInfoLogic)
        {
            this.menuInfoLogic = menuInfoLogic;
        }

        public string GetCommandType()
        {
            return "menuInfo";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            try
            {
                DalrarelLogger.Info("getMenuInfo {rId: " + payload.RequestId + "} start...");
                // The menu response is returned as is; unlike other handlers, the finish log line
                // does not include the answer.
                MenuResponse loadMenu = menuInfoLogic.SynchronizedMenuLoad(payload.RequestId);
                DalrarelLogger.Info("... getMenuInfo {rId: " + payload.RequestId + "} finish");
                return loadMenu;
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("... getMenuInfo {rId: " + payload.RequestId + "} finish with exception: ", e);
                throw e;
            }
        }
    }
}
