/*
 * Handles "hallplansInfo" by listing, as id and name pairs in a HallplansResponse, the restaurant
 * sections that belong to this terminal's host terminal group. Start and answer are logged, and a
 * failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class HallPlansInfoCommandHandler : ICommandHandler
    {
        public string GetCommandType()
        {
            return "hallplansInfo";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            string hallplansInfo = "getHallplansInfo {rId: " + payload.RequestId + "}";
            try
            {
                DalrarelLogger.Info(hallplansInfo + " start...");
                OperationInfoI operationInfoI = GetHallplansInfo(payload.RequestId);
                DalrarelLogger.Info(
                    "... " + hallplansInfo + " finish with answer: " + operationInfoI);
                return operationInfoI;
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("... " + hallplansInfo + " finish with exception: ", e);
                throw e;
            }
        }

        private HallplansResponse GetHallplansInfo(string rId)
        {
            // The list is sized for all sections, though only those of the host group are added.
            List<HallplanInfo> sectionInfoList =
                new List<HallplanInfo>(PluginContext.Operations.GetRestaurantSections().Count);
            var hostTerminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
            foreach (Resto.Front.Api.Data.Organization.Sections.IRestaurantSection section in
                     PluginContext.Operations.GetRestaurantSections())
            {
                // Sections of other terminal groups are skipped; for example, three sections of
                // which one belongs to the host group give a response with one entry.
                if (hostTerminalGroup.Id.Equals(section.TerminalsGroup.Id))
                {
                    // Section ids are sent as strings, the same form TableInfo uses for
                    // HallplanId.
                    sectionInfoList.Add(new HallplanInfo(section.Id.ToString(), section.Name));
                }
                
            }

            return new HallplansResponse(rId, sectionInfoList);
        }
    }
}
