/*
 * One table's id, number and hall-plan id for JSON. DiagnosticPluginHelper checks the Number
 * values of all tables for duplicates.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.qualaTec
{
    public class TableInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("hallplanId")]
        public string HallplanId { get; set; }

        public override String ToString()
        {
            return "{id=" + Id + ", number=" + Number + ", hallplanId=" + HallplanId + "}";
        }
    }
}
