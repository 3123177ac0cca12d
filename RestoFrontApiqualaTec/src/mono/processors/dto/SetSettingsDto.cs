using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.dto
{
    /// <summary>
    /// Payload set/settings.
    /// </summary>
    public class SetSettingsDto
    {
        /// <summary>
        /// Печать QR-кода для предварительного чека.
        /// </summary>
        public bool PrintPrecheckQr { get; set; }

        /// <summary>
        /// URL для QR-кода предварительного чека продажи.
        /// </summary>
        public string PrecheckQrUrl { get; set; }

        /// <summary>
        /// Сообщение перед QR-кодом.
        /// </summary>
        public string MessageBeforeQr { get; set; }

        /// <summary>
        /// Сообщение под QR-кодом.
        /// </summary>
        public string MessageAfterQr { get; set; }

        /// <summary>
        /// QR-код на предварительном чеке доставки.
        /// </summary>
        public bool PrintDeliveryPrecheckQr { get; set; }

        /// <summary>
        /// Дополнительные настройки.
        /// </summary>
        public IDictionary<string, string> Settings { get; set; }

        /// <summary>
        /// Типы оплат, считающиеся бонусными.
        /// </summary>
        public ISet<string> BonusPaymentTypes { get; set; }

        /// <summary>
        /// Распечатывать бегунки с указанием начислении и списания бонусов
        /// </summary>
        public bool BonusUsage { get; set; }

        /// <summary>
        /// Разрешена ли оплата для официантов
        /// </summary>
        public bool PaymentAllowed { get; set; }
    }
}
