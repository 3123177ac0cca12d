/*
 * Holds one row of the orders table as it moves between the SQLite queries, the upsert and the
 * log. The public constructor carries what saving needs and leaves createtmst at the default
 * DateTime and updatetmst null, since the database sets both. The internal constructor adds both
 * timestamps for rows read back. JsonProperty attributes let Json.NET serialize the private fields
 * under the column names. No method here changes a field after construction.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.qualaTec
{
    public class OrderData
    {

        [JsonProperty("guid")] private string guid;
        [JsonProperty("number")] private int number;
        [JsonProperty("rootGuid")] private string rootGuid;
        [JsonProperty("sum")] private decimal sum;
        [JsonProperty("state")] private string state;
        [JsonProperty("createtmst")] private DateTime createtmst;
        [JsonProperty("updatetmst")] private DateTime? updatetmst;
        [JsonProperty("waiter")] private string waiter;
        [JsonProperty("delivery")] private bool delivery;

        /// <summary>
        /// Used when saving; createtmst stays default(DateTime), and saveOrderData never writes it.
        /// </summary>
        public OrderData(string guid, int number, string rootGuid, decimal sum, string state, string waiter, bool delivery)
        {
            this.guid = guid;
            this.number = number;
            this.rootGuid = rootGuid;
            this.sum = sum;
            this.state = state;
            this.waiter = waiter;
            this.delivery = delivery;
        }

        /// <summary>
        /// Chains to the public constructor and then sets the two timestamps, as the readers in
        /// DBInitiator and DbManager need.
        /// </summary>
        internal OrderData(string guid, int number, string rootGuid, decimal sum, string state, DateTime createtmst, DateTime? updatetmst, string waiter, bool delivery) : this(guid, number, rootGuid, sum, state, waiter, delivery)
        {
            this.createtmst = createtmst;
            this.updatetmst = updatetmst;
        }


        public string getGuid()
        {
            return guid;
        }

        public int getNumber()
        {
            return number;
        }

        public string getRootGuid()
        {
            return rootGuid;
        }

        public decimal getSum()
        {
            return sum;
        }

        public string getState()
        {
            return state;
        }

        public DateTime getCreatetmst()
        {
            return createtmst;
        }

        public DateTime? getUpdatetmst()
        {
            return updatetmst;
        }

        public string getWaiter()
        {
            return waiter;
        }

        public bool isDelivery()
        {
            return delivery;
        }

        /// <summary>
        /// Used in log lines; a null rootGuid, state, waiter or updatetmst prints as nothing after
        /// its equals sign.
        /// </summary>
        public override string ToString()
        {
            return "{guid=" + guid + 
                ", number=" + number + 
                ", rootGuid=" + rootGuid + 
                ", sum=" + sum + 
                ", state=" + state + 
                ", waiter=" + waiter + 
                ", createtmst=" + createtmst + 
                ", updatetmst=" + updatetmst +
                ", delivery=" + delivery + "}";
        }

    }
}
