/*
 * JSON envelope pairing a request's rID with its result for callbacks.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class CallbackResult
    {
        [JsonProperty("rID")] public string RequestId { get; set; }
        [JsonProperty("result")] public object Result { get; set; }
    }
}
