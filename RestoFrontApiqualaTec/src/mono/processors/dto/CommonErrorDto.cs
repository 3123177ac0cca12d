using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.dto
{
    /// <summary>
    /// Dto для случая с  ошибкой.
    /// </summary>
    public class CommonErrorDto : OperationInfoI
    {
        /// <summary>
        /// Артибут, указывающий какой id у входящего запросы.
        /// </summary>
        [JsonProperty("rID")]
        public string RequestId = default;
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMessage = default;
        /// <summary>
        /// Код ошибки.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode = default;
    }
}
