using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using System;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.pay
{
    /// <summary>
    /// Writes the root bill id and fiscal data onto an order as external data.
    /// </summary>
    public class SplitOrderHelper
    {

        public const string ROOT_ID = "rootId";
        /// <summary>
        /// Both keys get the same bill id; DALRAREL_ROOT_Id marks whether a root order or a
        /// sub-order is sent in a payment.
        /// </summary>
        public const string DALRAREL_ROOT_Id = "dalrarelRootId";//для определения, что мы передаем при платеже цельный заказ(нет = рутовый) или это суб-заказ(есть = rootId)
        public const string FISCAL_DATA = "fiscalData";



        public static void AddRootId(IOrder order, string billId, FiscalDataRow[] fiscalData)
        {
            IOperationService operations = PluginContext.Operations;
            // The order is fetched again by id so the edit uses the terminal's current instance
            // rather than the one passed in.
            IOrder internalOrder = operations.GetOrderById(order.Id);//делаем на всякий случай

            DalrarelLogger.Info(string.Format("add root id {0} to order {1}", billId, internalOrder.Id));
            ICredentials credentials = operations.GetCredentials();
            IEditSession editSession = operations.CreateEditSession();
            editSession.AddOrderExternalData(ROOT_ID, billId, true, internalOrder);
            editSession.AddOrderExternalData(DALRAREL_ROOT_Id, billId, true, internalOrder);

            DalrarelLogger.Info(string.Format("add fiscalData info to order {0} ==> {1}", internalOrder.Id, fiscalData));
            // Fiscal data is written as compact JSON, and only when present.
            if (fiscalData != null)
            {
                String fiscalDataString = JsonConvert.SerializeObject(fiscalData, Formatting.None);
                DalrarelLogger.Info(string.Format("add fiscalData info to order {0} ==> json: {1}", internalOrder.Id, fiscalDataString));
                editSession.AddOrderExternalData(FISCAL_DATA, fiscalDataString, true, internalOrder);
            }

            // All additions are applied together in one submit under the current credentials.
            operations.SubmitChanges(credentials, editSession);
        }
    
    }
}
