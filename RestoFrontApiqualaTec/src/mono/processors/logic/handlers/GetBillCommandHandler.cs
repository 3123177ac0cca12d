/*
 * Handles the "getBill" command by passing the table number, trimmed table id, order number and
 * bill id to OrderInfoLogic.GetBillInfo and returning the result. A PayException from that call
 * becomes an ErrorResponse with its sub-state and stack message, so the caller still gets an
 * answer. Any other exception is logged with the request context and rethrown.
 */
using System;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class GetBillCommandHandler : ICommandHandler
    {
        private readonly OrderInfoLogic orderInfoLogic;

        public GetBillCommandHandler(OrderInfoLogic orderInfoLogic)
        {
            this.orderInfoLogic = orderInfoLogic;
        }

        public string GetCommandType()
        {
            return "getBill";
        }

        public Type GetPayloadType()
        {
            return typeof(GetBillPayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            // Expects a GetBillPayload, the type GetPayloadType reports; any other type throws
            // InvalidCastException before the try block.
            GetBillPayload getBillPayload = (GetBillPayload) payload;
            string logContext = "getBillInfo {rId: " + getBillPayload.RequestId + ", "
                                       + $"tableNumber: {getBillPayload.TableNumber}, "
                                       + $"tableId: {getBillPayload.TableId}, "
                                       + $"orderNumber: {getBillPayload.OrderNumber}, "
                                       + $"billId: {getBillPayload.BillId}" + "}";
            try
            {
                DalrarelLogger.Info(logContext + " start...");
                OperationInfoI operationInfoI = null;
                try
                {
                    // TableId is trimmed of surrounding whitespace; a null TableId passes through
                    // as null because of the null-conditional call.
                    operationInfoI = orderInfoLogic.GetBillInfo(getBillPayload.RequestId, getBillPayload.TableNumber,
                                                                getBillPayload.TableId?.Trim(),
                                                                getBillPayload.OrderNumber, getBillPayload.BillId);
                }
                catch (PayException e)
                {
                    operationInfoI = new ErrorResponse(getBillPayload.RequestId, e.getSubState(),
                                                       getBillPayload.BillId)
                    {
                        StackTraceMessage = e.getStackTraceMessage()
                    };
                }

                DalrarelLogger.Info(
                    $"... {logContext} finish with answer: {operationInfoI}");
                return operationInfoI;
            }
            catch (Exception exc)
            {
                DalrarelLogger.Error("... " + logContext + " finish with exception: ", exc);
                throw exc;
            }
        }
    }
}
