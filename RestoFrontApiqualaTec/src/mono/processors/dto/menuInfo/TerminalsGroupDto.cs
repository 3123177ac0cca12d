using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo
{
    /// <summary>
    /// Dto, описывающий основную информацию о терминальной группе, привязанной к меню.
    /// </summary>
    public class TerminalsGroupDto
    {
        /// <summary>
        /// Id терминальной группы.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        
        /// <summary>
        /// Название терминальной группы.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        
    }
}
