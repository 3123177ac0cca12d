/*
 * Shapes one guest for JSON as a name and a list of dishes. ToString nests each dish's text, with
 * a comma after every item.
 */
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class Guest
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("dishes")]
        public List<Dish> Dishes { get; set; }

        public override string ToString()
        {
            return "{name=" + Name + ", dishes={" + buildDishesInfo() + "}}";
        }

        /// <summary>
        /// Dishes must be non-null. OrderInfo and PayOrderInfo guard their guest lists against
        /// null, but this method does not guard its dish list.
        /// </summary>
        private string buildDishesInfo()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Dish dish in Dishes)
            {
                sb.Append(dish.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }
}
