/*
 * Handles "system::getLogs" by passing the request id and message of a GetLogsPayload to
 * LogsRestoLogic.GetLog and returning its result.
 */
using System;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class GetLogsCommandHandler : ICommandHandler
    {
        private readonly LogsRestoLogic logsRestoLogic;

        public GetLogsCommandHandler(LogsRestoLogic logsRestoLogic)
        {
            this.logsRestoLogic = logsRestoLogic;
        }

        public string GetCommandType()
        {
            return "system::getLogs";
        }

        public Type GetPayloadType()
        {
            return typeof(GetLogsPayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            GetLogsPayload getLogsPayload = (GetLogsPayload) payload;
            // The third argument is always null from this handler.
            return logsRestoLogic.GetLog(getLogsPayload.RequestId, getLogsPayload.Message, null);
        }
    }
}
