using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec.mono.processors.dto
{
    /// <summary>
    /// Payload get/settings.
    /// </summary>
    public class SettingsDto
    {
        /// <summary>
        /// Все настройки платежной системы.
        /// </summary>
        [JsonProperty("settings")]
        public Dictionary<string, object> Settings { get; set; }
    }
}
