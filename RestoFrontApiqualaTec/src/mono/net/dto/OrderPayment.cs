using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.net.dto
{
    /// <summary>
    /// Информаиця об оплате.
    /// </summary>
    public class OrderPayment
    {
        /// <summary>
        /// Тип оплаты.
        /// </summary>
        [JsonProperty("paymentTypeName")]
        public string PaymentTypeName;

        /// <summary>
        /// Сумма.
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum;
        
        /// <summary>
        /// Тип платежа.
        /// </summary>
        [JsonProperty("paymentTypeKind")] 
        public string PaymentTypeKind;
    }
}
