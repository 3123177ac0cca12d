using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Payload для задания общих настроек.
    /// </summary>
    internal class SetSettingsPayload : BasePayload
    {
        /// <summary>
        /// Сообщение.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Печать QR-кода для предварительного чека.
        /// </summary>
        [JsonProperty("printPrecheckQr")]
        public bool PrintPrecheckQr { get; set; }

        /// <summary>
        /// URL для QR-кода предварительного чека продажи.
        /// </summary>
        [JsonProperty("precheckQrUrl")]
        public string PrecheckQrUrl { get; set; }

        /// <summary>
        /// Сообщение перед QR-кодом.
        /// </summary>
        [JsonProperty("messageBeforeQr")]
        public string MessageBeforeQr { get; set; }

        /// <summary>
        /// Сообщение под QR-кодом.
        /// </summary>
        [JsonProperty("messageAfterQr")]
        public string MessageAfterQr { get; set; }

        /// <summary>
        /// QR-код на предварительном чеке доставки.
        /// </summary>
        [JsonProperty("printDeliveryPrecheckQr")]
        public bool PrintDeliveryPrecheckQr { get; set; }

        /// <summary>
        /// Дополнительные настройки.
        /// </summary>
        [JsonProperty("settings")]
        public IDictionary<string, string> Settings { get; set; }

        /// <summary>
        /// Типы оплат, считающиеся бонусными.
        /// </summary>
        [JsonProperty("bonusPaymentTypes")]
        public ISet<string> BonusPaymentTypes { get; set; }

        /// <summary>
        /// Распечатывать бегунки с указанием начислении и списания бонусов
        /// </summary>
        [JsonProperty("bonusUsage")]
        public bool BonusUsage { get; set; }

        /// <summary>
        /// Разрешена ли оплата для официантов
        /// </summary>
        [JsonProperty("paymentAllowed")]
        public bool PaymentAllowed { get; set; }
    }
}
