using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Плаейлоад запроса для показа окна с сообщением.
    /// </summary>
    public class ShowMessagePayload : BasePayload
    {
        /// <summary>
        /// Отображаемое сообщения.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Предупреждение.
        /// </summary>
        [JsonProperty("warning")]
        public bool? Warning { get; set; }
    }
}
