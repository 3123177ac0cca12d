/*
 * Holds the version and licensing strings for the plugin and the host restaurant software;
 * VersionInfoDataBuilder.Build fills it and getters expose it. Each value is stored from a
 * constructor argument without checks. A null therefore marks a detail Build could not obtain,
 * such as a missing or unparseable build timestamp, or a cash-server.log with no version line.
 */
namespace Resto.Front.Api.qualaTec
{
    public class VersionInfo
    {
        private readonly string pluginVersion;
        private readonly string pluginCompilationTimestamp;
        private readonly string restaurantVersion;
        private readonly string restaurantLicenseDateEnd;
        private readonly string partnerId;
        private readonly string developVersion;
        private readonly string apiVersion;

        /// <summary>
        /// Here developVersion comes before apiVersion, the reverse of the VersionResponse
        /// constructor, so positional calls must follow each order.
        /// </summary>
        public VersionInfo(string pluginVersion, string pluginCompilationTimestamp, string restaurantVersion,
            string restaurantLicenseDateEnd, string partnerId, string developVersion, string apiVersion)
        {
            this.pluginVersion = pluginVersion;
            this.pluginCompilationTimestamp = pluginCompilationTimestamp;
            this.restaurantVersion = restaurantVersion;
            this.restaurantLicenseDateEnd = restaurantLicenseDateEnd;
            this.partnerId = partnerId;
            this.developVersion = developVersion;
            this.apiVersion = apiVersion;
        }

        public string GetPluginVersion()
        {
            return pluginVersion;
        }

        public string GetPluginCompilationTimestamp()
        {
            return pluginCompilationTimestamp;
        }

        public string GetRestaurantVersion()
        {
            return restaurantVersion;
        }
        public string GetRestaurantLicenseDateEnd()
        {
            return restaurantLicenseDateEnd;
        }

        public string GetPartnerId()
        {
            return partnerId;
        }

        public string GetApiVersion()
        {
            return apiVersion;
        }

        public string GetDevelopVersion()
        {
            return developVersion;
        }
    }
}
