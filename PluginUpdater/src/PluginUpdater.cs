/*
 * Plugin entry point that first tries to install any staged update of the plugin's files, then
 * starts the working plugin, and disposes it on Dispose. Update failures are only logged, so
 * startup continues either way.
 */
using System;
using PluginUpdater.service;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace PluginUpdater
{
    [PluginLicenseModuleId(21016318)]
    public class PluginUpdater : IFrontPlugin
    {
        private DalrarelPlugin _dalrarelPlugin;
        
        public PluginUpdater()
        {
            PluginInstallService pluginInstallService = new PluginInstallService();
            PluginStarterService pluginStarterService = new PluginStarterService(pluginInstallService);
            try
            {
                pluginStarterService.UpdatePlugin();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Updating plugin got exception", e);
            }

            // Created after the update attempt, whether it succeeded or threw.
            _dalrarelPlugin = new DalrarelPlugin();
        }

        public void Dispose()
        {
            _dalrarelPlugin.Dispose();
        }
    }
}
