namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Класс хранит информацию о версиях плагина
    /// </summary>
    public class PluginVersionInfo
    {
        /// <summary>
        /// Версия плагина 
        /// </summary>
        public string PluginVersion { get; set; }

        /// <summary>
        /// Версия разработки плагина 
        /// </summary>
        public string DevelopVersion { get; set; }

        /// <summary>
        /// Версия API плагина 
        /// </summary>
        public string ApiVersion { get; set; }
    }
}
