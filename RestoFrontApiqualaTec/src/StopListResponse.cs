/*
 * Reply listing stop-list balances for a request id, built by calling addItem once per product.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec
{
    public class StopListResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        private string rId;

        /// <summary>
        /// Starts empty, so a response with no added items serializes an empty array.
        /// </summary>
        [JsonProperty("items")]
        private List<StopListItem> items = new List<StopListItem>();

        public StopListResponse(string rId)
        {
            this.rId = rId;
        }

        public void addItem(string productId, decimal balance)
        {
            items.Add(new StopListItem(productId, balance));
        }

        public override string ToString()
        {
            // List's own ToString gives its type name, so the item contents do not appear in this
            // text.
            return "{rId=" + rId +
                    ", items=" + items?.ToString() +
                    "}";
        }
    }

    /// <summary>
    /// Private fields are still serialized as "productId" and "balance" through their attributes.
    /// </summary>
    class StopListItem
    {
        [JsonProperty("productId")]
        private string productId;

        [JsonProperty("balance")]
        private decimal balance;

        public StopListItem(string productId, decimal balance)
        {
            this.productId = productId;
            this.balance = balance;
        }
    }

}
