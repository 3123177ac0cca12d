/*
 * Handles "showMessage" by showing the payload's message on the front as either a warning or a
 * notification, tagged with the sender name from PaymentTypeProvider. Start and finish are logged
 * with the message and the warning flag.
 */
using System;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class ShowMessageCommandHandler : ICommandHandler
    {
        public string GetCommandType()
        {
            return "showMessage";
        }

        public Type GetPayloadType()
        {
            return typeof(ShowMessagePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            ShowMessagePayload showMessagePayload = (ShowMessagePayload) payload;
            DalrarelLogger.Info("showMessage {rId: " + showMessagePayload.RequestId + ", " +
                            $"message: {showMessagePayload.Message}, " +
                            $"warning: {showMessagePayload.Warning}" + "} start...");
            // A null or empty message shows nothing, but both log lines are still written and null
            // is returned.
            if (!string.IsNullOrEmpty(showMessagePayload.Message))
            {
                // Only a value equal to boolean true selects a warning; false or null selects a
                // notification.
                if (true.Equals(showMessagePayload.Warning))
                {
                    PluginContext.Operations.AddWarningMessage(showMessagePayload.Message,
                                                               PaymentTypeProvider.getSenderName4Notification());
                }
                else
                {
                    PluginContext.Operations.AddNotificationMessage(showMessagePayload.Message,
                                                                    PaymentTypeProvider.getSenderName4Notification());
                }
            }
            DalrarelLogger.Info("showMessage {rId: " + showMessagePayload.RequestId + ", " +
                            $"message: {showMessagePayload.Message}, " +
                            $"warning: {showMessagePayload.Warning}" + "} finish");
            return null;
        }
    }
}
