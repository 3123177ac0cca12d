/*
 * Reads the build.timestamp property from a version.info file through PropertyReader and wraps it
 * in a PluginInfo value. The relative path resolves against the process's current directory, and a
 * missing file or key leaves the timestamp null.
 */
using System;

namespace Resto.Front.Api.qualaTec
{
    internal class PluginInfoDataBuilder : PropertyReader
    {
        public PluginInfoDataBuilder() : base("Plugins/Resto.Front.Api.qualaTec/version.info")
        {
        }

        internal PluginInfo getPluginInfo()
        {
            return new PluginInfo(getPropertyByName("build.timestamp"));
        }
    }
    
    internal class PluginInfo
    {
        private readonly string pluginCompilationTimestamp;
            
        public PluginInfo(string pluginCompilationTimestamp)
        {
            this.pluginCompilationTimestamp = pluginCompilationTimestamp;
        }

        public String getPluginCompilationTimestamp()
        {
            return pluginCompilationTimestamp;
        }
    }
}
