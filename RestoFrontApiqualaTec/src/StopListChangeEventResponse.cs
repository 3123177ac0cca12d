/*
 * Event message announcing a stop-list change, stamped when the object is created.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.qualaTec
{
    public class StopListChangeEventResponse : OperationInfoI
    {
        [JsonProperty("eventType")]
        private readonly string eventType;

        [JsonProperty("eventTime")]
        private string eventTime;


        public StopListChangeEventResponse()
        {
            eventType = "StopListUpdate";
            // Uses local machine time with millisecond precision and no time zone offset in the
            // text.
            eventTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
        public override string ToString()
        {
            return "{eventType=" + eventType + ", eventTime=" + eventTime + "}";
        }
    }

}
