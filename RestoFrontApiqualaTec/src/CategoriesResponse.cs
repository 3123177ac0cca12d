/*
 * Wraps a request id and a list of categories as the JSON reply object, keyed "rID" and
 * "categories". ToString builds a log form by joining each category's own text, with a comma after
 * every item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    public class CategoriesResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        string rId;

        [JsonProperty("categories")]
        public List<CategoryInfo> categories;

        /// <summary>
        /// The list is stored as given, not copied, so later changes by the caller show up in both
        /// the JSON and the log text.
        /// </summary>
        public CategoriesResponse(string rId, List<CategoryInfo> categories)
        {
            this.rId = rId;
            this.categories = categories;
        }

        public override String ToString()
        {
            return "{rId=" + rId + ", categories={" + buildCategoriesInfo() + "}}";
        }





        /// <summary>
        /// Assumes categories is non-null. For two categories the result is "{id=1, name=A,
        /// type=x},{id=2, name=B, type=y}," with a trailing comma.
        /// </summary>
        private String buildCategoriesInfo()
        {
            StringBuilder sb = new StringBuilder();

            foreach (CategoryInfo cat in categories)
            {
                sb.Append(cat.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }
}
