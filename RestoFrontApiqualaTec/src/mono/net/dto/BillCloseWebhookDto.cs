using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.dto;
using Formatting = Newtonsoft.Json.Formatting;

namespace Resto.Front.Api.qualaTec.mono.net.dto
{
    /// <summary>
    /// Дто вебхука, отправляемого при закрытии заказа.
    /// </summary>
    public class BillCloseWebhookDto : WebhookDto
    {
        /// <summary>
        /// Id родительского счета.
        /// </summary>
        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Id заказа.
        /// </summary>
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Номер заказа.
        /// </summary>
        [JsonProperty("orderNumber")]
        public int OrderNumber { get; set; }

        /// <summary>
        /// Время открытия заказа.
        /// </summary>
        [JsonProperty("openTime")]
        public string OpenTime { get; set; }

        /// <summary>
        /// Время выпечати бумаги.
        /// </summary>
        [JsonProperty("billTime")]
        public string BillTime { get; set; }

        /// <summary>
        /// Время закрытия заказа.
        /// </summary>
        [JsonProperty("closeTime")]
        public string CloseTime { get; set; }

        /// <summary>
        /// Тип заказа.
        /// </summary>
        [JsonProperty("orderType")]
        public string OrderType { get; set; }

        /// <summary>
        /// Оплаты.
        /// </summary>
        [JsonProperty("payments")]
        public IList<OrderPayment> Payments { get; set; }

        /// <summary>
        /// Стол.
        /// </summary>
        [JsonProperty("tableId")]
        public Guid TableId { get; set; }

        /// <summary>
        /// Номер стола.
        /// </summary>
        [JsonProperty("tableNumber")]
        public int TableNumber { get; set; }

        /// <summary>
        /// Статус заказа.
        /// </summary>
        [JsonProperty("orderStatus")]
        public string OrderStatus { get; set; }

        /// <summary>
        /// Итоговая сумма.
        /// </summary>
        [JsonProperty("resultSum")]
        public decimal ResultSum { get; set; }

        /// <summary>
        /// Id официанта.
        /// </summary>
        [JsonProperty("waiterId")]
        public string WaiterId { get; set; }

        /// <summary>
        /// The webhook type is fixed to BILL_CLOSED, so every instance is serialized with that
        /// type.
        /// </summary>
        public BillCloseWebhookDto() : base(WebhookTypes.BILL_CLOSED.ToString())
        {
        }
    }
}
