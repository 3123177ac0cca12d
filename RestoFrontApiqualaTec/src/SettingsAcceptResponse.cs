/*
 * Acknowledgement reply for a request id; status is always "ok".
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{

    public class SettingsAcceptResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        private string rId;

        [JsonProperty("status")]
        private readonly string status;

        public SettingsAcceptResponse(string rId)
        {
            this.rId = rId;
            this.status = "ok";
        }

        public override string ToString()
        {
            return "{rId=" + rId + ", status=" + status + "}";
        }
    }

}
