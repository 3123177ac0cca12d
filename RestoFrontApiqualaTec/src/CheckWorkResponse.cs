/*
 * Replies with the request id and the moment the reply object was built, as local time formatted
 * by Consts.TMST_FORMAT.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class CheckWorkResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        private readonly string rId;

        [JsonProperty("dateTime")]
        private readonly string dateTime;

        public CheckWorkResponse(string rId)
        {
            this.rId = rId;
            // The time is taken once, in the constructor, so it reflects creation and not when the
            // JSON is written.
            this.dateTime = DateTime.Now.ToString(Consts.TMST_FORMAT);
        }

        public override String ToString()
        {
            return "{rId=" + rId + ", dateTime=" + dateTime + "}";
        }
    }
}
