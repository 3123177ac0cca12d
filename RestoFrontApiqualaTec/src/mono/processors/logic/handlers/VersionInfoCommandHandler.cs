/*
 * Handles "versionInfo" by gathering into a VersionResponse the plugin and restaurant version data
 * from CommonServiceRegistry.VersionInfo, the properties from SystemPropertiesProvider and the
 * state of one scheduled task. No exception handling is done here, so failures propagate.
 */
using System;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class VersionInfoCommandHandler : ICommandHandler
    {
        private SystemPropertiesProvider systemPropertiesProvider;

        public VersionInfoCommandHandler(SystemPropertiesProvider systemPropertiesProvider)
        {
            this.systemPropertiesProvider = systemPropertiesProvider;
        }

        public string GetCommandType()
        {
            return "versionInfo";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            DalrarelLogger.Info("VersionInfoCommandHandler started....");
            // Looks up the scheduled task by a fixed name; when the lookup returns null, no
            // UpdateInfo is built.
            FindTaskInfo findTaskInfo = TaskShedullerProvider.getExecutionInfoByTask("iiko-telbetor-client-on-start-task");
            UpdateInfo updateInfo = null;
            if (findTaskInfo != null)
            {
                // The task's last run time is formatted as a string with Consts.TMST_FORMAT.
                updateInfo = new UpdateInfo(findTaskInfo.TaskName, findTaskInfo.IsEnabled, 
                    DateTimeConvertHelper.toString(Consts.TMST_FORMAT,findTaskInfo.LastRunTime) , findTaskInfo.LastTaskResult);
            }
            VersionInfo versionInfo = CommonServiceRegistry.VersionInfo;
            DalrarelLogger.Info("VersionInfoCommandHandler finished....");
            // Update info is passed as a list built by singleList from updateInfo, which is null
            // when the task lookup returned nothing.
            return new VersionResponse(payload.RequestId, versionInfo.GetPluginVersion(),
                                       versionInfo.GetPluginCompilationTimestamp(),
                                       versionInfo.GetRestaurantVersion(), versionInfo.GetRestaurantLicenseDateEnd(),
                                       versionInfo.GetPartnerId(),
                                       CollectionUtils<UpdateInfo>.singleList(updateInfo),
                                       systemPropertiesProvider.GetProperties(), versionInfo.GetApiVersion(),
                                       versionInfo.GetDevelopVersion(),
                                       systemPropertiesProvider.GetAdditionalPluginInfo());
        }
    }
}
