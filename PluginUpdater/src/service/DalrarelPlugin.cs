/*
 * Wraps an AppManager, which is created and initialized on construction and disposed by Dispose.
 */
using Resto.Front.Api;
using Resto.Front.Api.qualaTec;

namespace PluginUpdater.service
{
    public class DalrarelPlugin
    {
        private readonly AppManager _appManager;

        public DalrarelPlugin()
        {
            _appManager = new AppManager();
            _appManager.Init();
        }

        public void Dispose()
        {
            _appManager?.Dispose();
        }
    }
}
