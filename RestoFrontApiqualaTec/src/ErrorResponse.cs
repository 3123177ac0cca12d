/*
 * Failure payload used as an OperationInfoI. It serializes state, which is always "FAIL", together
 * with the request id, substate, an optional bill id and a stack trace message. The private fields
 * are still written to JSON because each carries a JsonProperty attribute, and ToString shows the
 * same values for logs.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class ErrorResponse : OperationInfoI
    {
        [JsonProperty("state")]
        private string State = "FAIL";

        [JsonProperty("rID")]
        private string rId;

        [JsonProperty("substate")]
        private string subState;

        [JsonProperty("stackTraceMessage")]
        public string StackTraceMessage { get; set; }

        [JsonProperty("billId")]
        private string billId;

        public ErrorResponse(string rId, string subState, string billId) 
        {
            init(rId, subState, billId);
        }

        /// <summary>
        /// Leaves billId null.
        /// </summary>
        public ErrorResponse(string rId, string subState) {
            init(rId, subState, null);
        }

        private void init(string rId, string subState, string billId) {
            this.rId = rId;
            this.subState = subState;
            this.billId = billId;
        }

        public override string ToString() {
            return "{rId=" + rId + ", state=" + State + ", substate=" + subState +
                ", StackTraceMessage=" + StackTraceMessage + ", billId="+billId+"}";
        }
    }
}
