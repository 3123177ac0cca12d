/*
 * Serializable response that describes the plugin installation: identifiers, version strings,
 * licence end date, partner id, task update states, and the system and additional information
 * maps. Newtonsoft.Json writes the private fields under the dotted JsonProperty names. Renaming a
 * C# field leaves the JSON unchanged, but editing a JsonProperty string changes it. Values are
 * stored as passed, null included.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.qualaTec
{
    public class VersionResponse : OperationInfoI
    {
        /// <summary>
        /// Uses the same rID key as IsBetaRestoResponse.
        /// </summary>
        [JsonProperty("rID")] private string rId;
        [JsonProperty("plugin.version")] private string pluginVersion;
        [JsonProperty("plugin.compilation.timestamp")] private string pluginCompilationTimestamp;
        [JsonProperty("restaurant.version")] private string restaurantVersion;
        [JsonProperty("restaurant.license.date.end")] private string restaurantLicenseDateEnd;
        [JsonProperty("partner.id")] private string partnerId;
        [JsonProperty("updateInfo")] private List<UpdateInfo> updateInfo;
        [JsonProperty("systemInfo")] private Dictionary<string, object> systemInfo;
        [JsonProperty("developVersion")] private string developVersion;
        [JsonProperty("apiVersion")] private string apiVersion;
        [JsonProperty("additionalInfo")] private System.Collections.Generic.IDictionary<string, object> additionalInfo; 
        
        
        /// <summary>
        /// apiVersion comes before developVersion in this parameter list, the reverse of
        /// VersionInfo's constructor, so positional calls must follow this order.
        /// </summary>
        public VersionResponse(string rId, string pluginVersion, string pluginCompilationTimestamp, 
            string restaurantVersion, string restaurantLicenseDateEnd, string partnerId,
            List<UpdateInfo> updateInfo, Dictionary<string, object> systemInfo, string apiVersion, string developVersion, IDictionary<string,object>additionalInfo)
        {
            this.rId = rId;
            this.pluginVersion = pluginVersion;
            this.pluginCompilationTimestamp = pluginCompilationTimestamp;
            this.restaurantVersion = restaurantVersion;
            this.restaurantLicenseDateEnd = restaurantLicenseDateEnd;
            this.partnerId = partnerId;
            this.updateInfo = updateInfo;
            this.systemInfo = systemInfo;
            this.apiVersion = apiVersion;
            this.developVersion = developVersion;
            this.additionalInfo = additionalInfo;
        }
        /// <summary>
        /// Prints only the first eight fields. updateInfo and systemInfo go through their own
        /// ToString, which for List and Dictionary gives the type name rather than the contents.
        /// </summary>
        public override string ToString()
        {
            return "{rId=" + rId +
                    ", pluginVersion=" + pluginVersion + 
                    ", pluginCompilationTimestamp=" + pluginCompilationTimestamp + 
                    ", restaurantVersion=" + restaurantVersion + 
                    ", restaurantLicenseDateEnd=" + restaurantLicenseDateEnd + 
                    ", partnerId=" + partnerId + 
                    ", updateInfo=" + updateInfo +
                    ", systemInfo=" + systemInfo +
                    "}";
        }
    }
}
