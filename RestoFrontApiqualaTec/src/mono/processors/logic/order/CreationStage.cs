/*
 * Order creation stages, numbered zero for STARTED through four for PAYED.
 */
namespace Resto.Front.Api.qualaTec.mono.processors.logic.order
{
    public enum CreationStage
    {
        STARTED,
        CHECKED,
        CREATED,
        PRINTED,
        PAYED
    }
}
