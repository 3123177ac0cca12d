/*
 * Adds fiscal text to printed cash cheques. The constructor subscribes ExtendCheck to the
 * cash-cheque printing notification, and Dispose ends that subscription. On each print, the
 * order's external data stored under SplitOrderHelper.FISCAL_DATA is read as a JSON array of
 * FiscalDataRow. Each row becomes one "Key: Value" line, and the lines are returned as the content
 * to print after the cheque.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;
using System.Xml.Linq;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.fiscal
{
    public class FiscalCheckListener:IDisposable
    {
        /// <summary>
        /// Token for the printing subscription; disposing it stops ExtendCheck from being called.
        /// </summary>
        private readonly IDisposable subscription;
        private const string DEBUG_VERSION = "xx002";
        private readonly PropertyHolder propertyHolder;
        
        public FiscalCheckListener(PropertyHolder propertyHolder)
        {
            PluginContext.Log.Info("Add subscription for Cach Cheque "+DEBUG_VERSION);
            this.propertyHolder = propertyHolder;
            subscription = PluginContext.Notifications.CashChequePrinting.Subscribe(ExtendCheck);
        }

        /// <summary>
        /// Builds one f0 element; for example, name "A" and value "1" give &lt;f0&gt;A:
        /// 1&lt;/f0&gt;.
        /// </summary>
        private XElement GetTextLine(String name, String value)
        {
            return new XElement( XName.Get("f0"),name+": "+value);
        }

        /// <summary>
        /// Returns null when the order is not found or has no fiscal data under the key, so no
        /// extra cheque content is supplied for it.
        /// </summary>
        private CashCheque ExtendCheck(Guid orderId)
        {
            IOrder order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order != null && order.TryGetOrderExternalDataByKey(SplitOrderHelper.FISCAL_DATA) != null)
            {           
                XElement cashCheque = new XElement(XName.Get("doc"));
                string fiscalData = order.TryGetOrderExternalDataByKey(SplitOrderHelper.FISCAL_DATA);
                // Rows keep their stored array order, and that becomes the printed line order.
                FiscalDataRow[] fiscalDataRows =JsonConvert.DeserializeObject<FiscalDataRow[]>(fiscalData);
                foreach (FiscalDataRow fiscalDataRow in fiscalDataRows)
                {
                    cashCheque.Add(GetTextLine(fiscalDataRow.Key,fiscalDataRow.Value));
                }
                PluginContext.Log.Info($"Cach Cheque printing for {orderId}. Result xml => {cashCheque}");

                return new CashCheque
                {
                    AfterCheque = cashCheque
                };
            }            
            return null;
        }

        public void Dispose()
        {
            subscription?.Dispose();
        }
    }
    
}
