/*
 * Handles "usersInfo" by delegating to UsersInfoLogic.GetUsersInfo with the request id and logging
 * the start and the answer. Any exception is logged with the request context and rethrown.
 */
using System;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class UserInfoCommandHandler : ICommandHandler
    {
        private readonly UsersInfoLogic usersInfoLogic;

        public UserInfoCommandHandler(UsersInfoLogic usersInfoLogic)
        {
            this.usersInfoLogic = usersInfoLogic;
        }

        public string GetCommandType()
        {
            return "usersInfo";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            string logContext =
                "performGetUsersInfo {rId: " + payload.RequestId + "}";
            try
            {
                DalrarelLogger.Info(logContext + " start...");
                // The answer from UsersInfoLogic is returned unchanged.
                OperationInfoI operationInfoI = usersInfoLogic.GetUsersInfo(payload.RequestId);
                DalrarelLogger.Info(
                    "... " + logContext + " finish with answer: " + operationInfoI);
                return operationInfoI;
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("... " + logContext + " finish with exception: ", e);
                throw e;
            }
        }
    }
}
