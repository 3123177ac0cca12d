using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Payload для получения логов.
    /// </summary>
    public class GetLogsPayload : BasePayload
    {
        /// <summary>
        /// Message или конкретный id ошибки. ДОЛЖНО быть в формате msg:"" или id:""
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
