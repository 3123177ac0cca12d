using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.net.dto
{
    /// <summary>
    /// Дто, которое будет отослано пользователю при вызове вебхука.
    /// </summary>
    /// <param name="WebhookType">Тип вебхука. На данный момент поддерживается:  BILL_CLOSED</param>
    public class WebhookDto
    {
        /// <summary>
        /// The field is private but still serialized, because JsonProperty makes Newtonsoft include
        /// it.
        /// </summary>
        [JsonProperty("webhookType")]
        private readonly string WebhookType = default;

        public WebhookDto(string webhookType)
        {
            WebhookType = webhookType;
        }
    }
}
