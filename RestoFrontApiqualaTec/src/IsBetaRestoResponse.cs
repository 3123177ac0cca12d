/*
 * JSON shape that maps the rID and isBeta keys onto settable properties for Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class IsBetaRestoResponse
    {
        [JsonProperty("rID")]public string rId { get; set; }    
        
        [JsonProperty("isBeta")]
        public bool isBeta { get; set; }
    }
}
