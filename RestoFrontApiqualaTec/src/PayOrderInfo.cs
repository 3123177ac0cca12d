/*
 * Describes the result of a payment operation on one order. The request id, bill id, order number
 * and order state are fixed by the constructor through getter-only properties. The substate,
 * waiter, guests and bonus sum are set afterwards through setters. The JSON state is always
 * "SUCCESS" here, and ToString lists every field except BonusSum.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// [Serializable] concerns runtime binary serialisation. The JSON shape comes from the
    /// JsonProperty attributes.
    /// </summary>
    [Serializable]
    public class PayOrderInfo : OperationInfoI
    {
        [JsonProperty("rID")]
        public string rID { get; }

        /// <summary>
        /// Private and only initialised, so the outcome detail is carried by SubState, not by this
        /// field.
        /// </summary>
        [JsonProperty("state")]
        string State = "SUCCESS";
        
        [JsonProperty("substate")]
        public string SubState { get; set; }
        
        [JsonProperty("billId")]
        public string BillId { get; }

        [JsonProperty("orderState")]
        public string OrderState { get; }

        [JsonProperty("orderNumber")]
        public int OrderNumber { get; }

        [JsonProperty("waiterId")]
        public string WaiterId { get; set; }

        [JsonProperty("waiter")]
        public string Waiter { get; set; }

        [JsonProperty("guests")]
        public List<Guest> Guests { get; set; }

        [JsonProperty("bonusSum")]
        public decimal BonusSum { get; set; }


        public PayOrderInfo(string rId, string billId, int orderNumber, string orderState)
        {
            this.rID = rId;
            this.BillId = billId;
            this.OrderNumber = orderNumber;
            this.OrderState = orderState;
        }

        public override string ToString()
        {
            return "{rID=" + rID
                   + ", billId=" + BillId
                   + ", orderState=" + OrderState
                   + ", orderNumber=" + OrderNumber
                   + ", state=" + State
                   + ", substate=" + SubState
                   + ", waiterId=" + WaiterId
                   + ", waiter=" + Waiter
                   + ", guests={" + buildGuestsInfo() + "}}";
        }

        /// <summary>
        /// Null Guests gives an empty list. Each guest's text is followed by a comma.
        /// </summary>
        private string buildGuestsInfo()
        {
            if (Guests == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            foreach (Guest guest in Guests)
            {
                sb.Append(guest.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }
}
