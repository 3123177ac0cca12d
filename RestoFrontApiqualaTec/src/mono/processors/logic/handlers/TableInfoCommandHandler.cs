/*
 * Handles "tablesInfo" by returning, in a TableResponse, the tables that belong to the host
 * terminal group's sections and also appear in the front's table list. GetTables is public and
 * static, so it can be called without a handler instance. Every table is logged, and a table
 * missing from the table list is logged and left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.handlers
{
    public class TableInfoCommandHandler : ICommandHandler
    {
        public string GetCommandType()
        {
            return "tablesInfo";
        }

        public Type GetPayloadType()
        {
            return typeof(BasePayload);
        }

        public object HandleCommand(BasePayload payload)
        {
            string logContext = "performGetTablesInfo {rId: " + payload.RequestId + "}";
            try
            {
                DalrarelLogger.Info(logContext + " start...");
                OperationInfoI operationInfoI = new TableResponse(payload.RequestId, GetTables());
                DalrarelLogger.Info(
                    "... " + logContext + " finish with answer: " + operationInfoI);
                return operationInfoI;
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("... " + logContext + " finish with exception: ", e);
                throw e;
            }
        }

        public static List<TableInfo> GetTables()
        {
            // The Select is deferred, so each Contains call below walks the GetTables result
            // again.
            IEnumerable<Guid> tablesFromConnectedTerminal = PluginContext.Operations.GetTables().Select(arg => arg.Id);
            var hostTerminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
            List<TableInfo> tableInfoList = new List<TableInfo>();
            // Only sections whose terminal group id equals the host group's id are considered.
            foreach (IRestaurantSection section in PluginContext.Operations.GetRestaurantSections().Where(s =>
                         hostTerminalGroup.Id.Equals(s.TerminalsGroup.Id)))
            {
                // Sections without tables are skipped.
                if (!CollectionUtils<ITable>.isEmpty(section.Tables))
                {
                    foreach (ITable table in section.Tables)
                    {
                        DalrarelLogger.Info($"table id:{table.Id}; #: {table.Number}; name: {table.Name}; " +
                                        $"active: {table.IsActive}; capacity: {table.SeatingCapacity}; " +
                                        $"hall: " + table?.RestaurantSection?.Name);

                        // For example, a section with tables A and B where only A is in GetTables
                        // gives one TableInfo, for A.
                        if (tablesFromConnectedTerminal.Contains(table.Id))
                        {
                            // Id and HallplanId are strings; HallplanId uses the same section id
                            // form as the hallplansInfo response.
                            tableInfoList.Add(new TableInfo
                            {
                                Id = table.Id.ToString(),
                                Number = table.Number,
                                HallplanId = section.Id.ToString()
                            });
                        }
                        else
                        {
                            DalrarelLogger.Info("getTablesInfo ===>>> Can't fund table with guid: " + table.Id.ToString());
                        }
                    }
                }
            }

            return tableInfoList;
        }
    }
}
