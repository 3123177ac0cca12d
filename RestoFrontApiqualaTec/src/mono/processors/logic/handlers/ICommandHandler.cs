/*
 * Handler for one command type: it reports its type string and payload class, and turns a payload
 * into a result object.
 */
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public interface ICommandHandler
    {
        string GetCommandType();

        System.Type GetPayloadType();

        object HandleCommand(BasePayload payload);
    }
}
