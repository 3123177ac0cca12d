/*
 * Payment type id and name, serialised to JSON under the keys id and name.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public struct PaymentTypeDto
    {
        [JsonProperty("id")]
        public string Id;
        
        [JsonProperty("name")]
        public string Name;
    }
}
