/*
 * Wraps a request id and a list of tables as the JSON reply, keyed "rID" and "tables". ToString
 * joins each table's text with a comma after every item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    public class TableResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        string rId;

        [JsonProperty("tables")]
        public List<TableInfo> tables;

        public TableResponse(string rId, List<TableInfo> tables)
        {
            this.rId = rId;
            this.tables = tables;
        }

        public override String ToString()
        {
            return "{rId=" + rId + ", tables={" + buildTablesInfo() + "}}";
        }

        /// <summary>
        /// tables must be non-null. For one table the result is "{id=a, number=5, hallplanId=h},".
        /// </summary>
        private String buildTablesInfo()
        {
            StringBuilder sb = new StringBuilder();

            foreach (TableInfo table in tables)
            {
                sb.Append(table.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }
}
