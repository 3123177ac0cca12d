using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Payload запроса на оплату заказа/счета.
    /// </summary>
    public class PayBillPayload : BasePayload
    {
        /// <summary>
        /// Номер счета.
        /// </summary>
        [JsonProperty("billId")]
        public string BillId { get; set; }

        /// <summary>
        /// Сумма к оплате.
        /// </summary>
        [JsonProperty("sum")]
        public decimal? Sum { get; set; }

        /// <summary>
        /// Список заказов, в которых необходимо произвести оплату.
        /// </summary>
        [JsonProperty("orderNumbers")]
        public List<int> OrderNumbers { get; set; }

        /// <summary>
        /// Данные для печати бегунков.
        /// </summary>
        [JsonProperty("fiscalData")]
        public FiscalDataRow[] FiscalData { get; set; }
    }

    /// <summary>
    /// Бегунок.
    /// </summary>
    public class FiscalDataRow
    {
        /// <summary>
        /// Ключ.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Значение.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
