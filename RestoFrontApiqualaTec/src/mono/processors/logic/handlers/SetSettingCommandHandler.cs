/*
 * Handles "setSettings" by copying the settings fields of a SetSettingsPayload into a
 * SetSettingsDto and passing it to PropertyHolder.UpdateSettings; no response object is returned.
 */
using System;
using Resto.Front.Api.qualaTec.mono;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class SetSettingCommandHandler : ICommandHandler
    {
        private readonly PropertyHolder propertyHolder;

        public SetSettingCommandHandler(PropertyHolder propertyHolder)
        {
            this.propertyHolder = propertyHolder;
        }

        public string GetCommandType()
        {
            return "setSettings";
        }

        public Type GetPayloadType()
        {
            return typeof(SetSettingsPayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            // Expects a SetSettingsPayload, the type GetPayloadType reports; any other type throws
            // InvalidCastException.
            SetSettingsPayload setSettingsPayload = (SetSettingsPayload) payload;            
            // Only the fields listed here are carried over, and RequestId and Metadata are not
            // among them. A new payload setting needs a matching line here, or it never reaches
            // PropertyHolder.
            propertyHolder.UpdateSettings(new SetSettingsDto()
            {
                PrintPrecheckQr = setSettingsPayload.PrintPrecheckQr,
                PrecheckQrUrl = setSettingsPayload.PrecheckQrUrl,
                Settings = setSettingsPayload.Settings,
                MessageAfterQr = setSettingsPayload.MessageAfterQr,
                MessageBeforeQr = setSettingsPayload.MessageBeforeQr,
                PrintDeliveryPrecheckQr = setSettingsPayload.PrintDeliveryPrecheckQr,
                BonusUsage = setSettingsPayload.BonusUsage, 
                BonusPaymentTypes = setSettingsPayload.BonusPaymentTypes,
                PaymentAllowed = setSettingsPayload.PaymentAllowed,
            });
            return null;
        }
    }
}
