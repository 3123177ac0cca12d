/*
 * Replies to an order request with the request id, a fixed "SUCCESS" state, the table number and
 * the orders for that table. ToString wraps the orders in square brackets and tolerates a null
 * list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    public class OrderResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        string rID;

        /// <summary>
        /// Private, with no setter or constructor argument, so within this class every reply
        /// carries "SUCCESS".
        /// </summary>
        [JsonProperty("state")]
        string State = "SUCCESS";
        
        [JsonProperty("tableNumber")]
        public int tableNumber;

        [JsonProperty("orders")]
        public List<OrderInfo> orders;

        public OrderResponse(string rId, int tableNumber, List<OrderInfo> orders)
        {
            this.rID = rId;
            this.tableNumber = tableNumber;
            this.orders = orders;
        }

        public override String ToString()
        {
            return "{rID=" + rID + ", state=" + State + ", tableNumber=" + tableNumber + ", orders=[" + buildOrdersInfo() + "]}";
        }

        private String buildOrdersInfo()
        {
            // A null list gives "orders=[]" in the log text, while the JSON writes null.
            if (orders == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            foreach (OrderInfo order in orders)
            {
                sb.Append(order.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }
}
