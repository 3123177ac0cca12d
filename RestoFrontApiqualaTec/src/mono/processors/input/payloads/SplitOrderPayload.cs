using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.input.payloads
{
    /// <summary>
    /// Payload для запроса разделения счета.
    /// </summary>
    public class SplitOrderPayload : BasePayload
    {
        /// <summary>
        /// Идентификатор счета.
        /// </summary>
        [JsonProperty("billId")]
        public string BillId { get; set; }

        /// <summary>
        /// Список позиций для перемещения.
        /// </summary>
        [JsonProperty("positions")]
        public List<PositionForMoving> Positions { get; set; }

        /// <summary>
        /// Сумма перемещенных позиций
        /// </summary>
        [JsonProperty("controlSum")]
        public decimal ControllSum { get; set; }
    }

    /// <summary>
    /// Позиция для перемещения.
    /// </summary>
    public class PositionForMoving
    {
        /// <summary>
        /// Идентификатор продукта.
        /// </summary>
        [JsonProperty("id")]
        public string Id;
        /// <summary>
        /// Количество. Для деления поддерживается только использовании дробной части продукта.
        /// </summary>
        [JsonProperty("quantity")]
        public decimal Quantity;
    }
}
