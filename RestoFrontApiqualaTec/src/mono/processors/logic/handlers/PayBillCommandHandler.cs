/*
 * Handles "payBill" with PayOrderLogicProvider, passing along the request id, bill id, sum and
 * fiscal data. When the payload lists no order numbers it pays a single bill through payBill;
 * otherwise it pays the listed orders through payBills. Unlike most handlers it never rethrows:
 * any exception is logged and turned into an ErrorResponse whose StackTraceMessage starts with the
 * innermost exception type.
 */
using System;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class PayBillCommandHandler : ICommandHandler
    {
        private readonly PayOrderLogicProvider payOrderLogic;

        public PayBillCommandHandler(PayOrderLogicProvider payOrderLogic)
        {
            this.payOrderLogic = payOrderLogic;
        }

        public string GetCommandType()
        {
            return "payBill";
        }

        public Type GetPayloadType()
        {
            return typeof(PayBillPayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            // Expects a PayBillPayload, the type GetPayloadType reports.
            PayBillPayload payBillPayload = payload as PayBillPayload;
            // Order numbers are joined with commas only for the log line.
            string orderNumbers = CollectionUtils<int>.makeStringFromListElements(payBillPayload.OrderNumbers, ",");
            string payBillInfo = "payBill {rId: " + payBillPayload.RequestId + ", "
                                 + $"billId: {payBillPayload.BillId}, sum: {payBillPayload.Sum}, orderNumbers: {orderNumbers}";
            try
            {
                DalrarelLogger.Info(payBillInfo + " start...");
                // An empty order-number list selects the single-bill path; for example, [12, 15]
                // routes to payBills with both numbers.
                PayOrderInfo payOrderInfo = CollectionUtils<int>.isEmpty(payBillPayload.OrderNumbers)
                    ? payOrderLogic.payBill(payBillPayload.RequestId, payBillPayload.BillId, payBillPayload.Sum,
                                            payBillPayload.FiscalData)
                    : payOrderLogic.payBills(payBillPayload.RequestId, payBillPayload.BillId, payBillPayload.Sum,
                                             payBillPayload.OrderNumbers, payBillPayload.FiscalData);
                DalrarelLogger.Info(payBillInfo + " finish with answer: " + payOrderInfo.ToString());
                return payOrderInfo;
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("... " + payBillInfo + " finish with exception: ", e);
                string causeType = getTypeOfCause(e);
                string message;
                // Default sub-state for failures that are not a PayException.
                string subState = SubStatuses.PAY_ERROR;
                if (e is PayException)
                {
                    // A PayException supplies its own stack message and sub-state; any other
                    // exception supplies only its Message.
                    PayException payException = (PayException) e;
                    message = payException.getStackTraceMessage();
                    subState = payException.getSubState();
                }
                else
                {
                    message = e.Message;
                }

                // For example, a PayException wrapping a TimeoutException gives
                // "System.TimeoutException: " followed by the PayException's stack message.
                return new ErrorResponse(payBillPayload.RequestId, subState, payBillPayload.BillId)
                {
                    StackTraceMessage = causeType + ": " + message
                };
            }
        }

        /// <summary>
        /// Follows InnerException recursively to the deepest cause and returns its full type name;
        /// an exception with no inner exception returns its own type.
        /// </summary>
        private static string getTypeOfCause(Exception ex)
        {
            Exception inner = ex.InnerException;
            if (inner != null)
            {
                return getTypeOfCause(inner);
            }

            return ex.GetType().ToString();
        }
    }
}
