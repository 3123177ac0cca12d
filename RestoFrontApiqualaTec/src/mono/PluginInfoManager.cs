/*
 * Constructing it adds a plugins-menu button that shows DiagnosticPluginHelper's diagnostic info
 * in an OK popup.
 */
namespace Resto.Front.Api.qualaTec.mono {
    public class PluginInfoManager {
        public PluginInfoManager() {
            PluginContext.Operations.AddButtonToPluginsMenu("Zalratec", (obj) => obj.Item1.ShowOkPopup("Zalratec", DiagnosticPluginHelper.GetInstance().getDiagnosticInfo()));
        }
    }
}
