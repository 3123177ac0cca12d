/*
 * Builds a new name-to-value map on each call. GetProperties reads the host restaurant, terminal,
 * terminal settings and terminal group through PluginContext.Operations, and adds the plugin
 * version from the injected VersionInfo and a permission check on the current
 * CommonServiceRegistry.Credentials. GetAdditionalPluginInfo reads three settings from
 * CommonServiceRegistry.PropertyHolder. PluginContext.Operations and the registry must be set
 * before either method is called.
 */
using System.Collections.Generic;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.common
{
    /// <summary>
    /// Describes the terminal and the plugin as name-value maps. Values are read on every call,
    /// because the credentials are set only after this provider is built.
    /// </summary>
    public class SystemPropertiesProvider : PropertyProviderI
    {
        private readonly VersionInfo versionInfo;

        public SystemPropertiesProvider(VersionInfo versionInfo)
        {
            this.versionInfo = versionInfo;
        }

        public Dictionary<string, object> GetProperties()
        {
            var operations = PluginContext.Operations;
            // The settings and the group are each fetched once per call and shared by several
            // entries below.
            var terminalSettings = operations.GetHostTerminalSettings();
            var terminalsGroup = operations.GetHostTerminalsGroup();
            // DefaultTable gives its id, or null when the group has no default table; every other
            // value is stored as the host returns it, without conversion.
            return new Dictionary<string, object>
            {
                { SystemPropertyNames.isRoundingDownOrderSum, operations.GetHostRestaurant().IsRoundingDownOrderSum },
                { SystemPropertyNames.askCashierForMultiCashRegisterPayment, terminalSettings.AskCashierForMultiCashRegisterPayment },
                { SystemPropertyNames.isMain, terminalSettings.IsMainTerminal },
                { SystemPropertyNames.HostTerminalName, operations.GetHostTerminal().Name },
                { SystemPropertyNames.PluginVersion, versionInfo.GetPluginVersion() },
                { SystemPropertyNames.DeliverySettings, terminalSettings.DeliverySettings },
                { SystemPropertyNames.DefaultTable, terminalsGroup.DefaultTable?.Id },
                { SystemPropertyNames.SectionsOrderComment, terminalSettings.SectionsOrderComment },
                { SystemPropertyNames.ServicePrintOnOrderExit, terminalsGroup.ServicePrintOnOrderExit },
                { SystemPropertyNames.PERMISSIONS, PermissionChecker.CheckPermissions(CommonServiceRegistry.Credentials) }
            };
        }

        /// <summary>
        /// The plugin's own settings that the properties above do not carry.
        /// </summary>
        public Dictionary<string, object> GetAdditionalPluginInfo()
        {
            var propertyHolder = CommonServiceRegistry.PropertyHolder;
            return new Dictionary<string, object>
            {
                { "clientVersion", propertyHolder.getClientVersion() },
                { "openDbOnly", propertyHolder.isOnlyOpenDB() },
                { "autoUpdateEnabled", propertyHolder.GetAutoUpdateEnabled() }
            };
        }
    }
}
