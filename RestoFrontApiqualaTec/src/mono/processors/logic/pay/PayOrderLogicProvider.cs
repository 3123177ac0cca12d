/*
 * Routes a payment request to one of two PayOrderLogic instances, the delivery one or the regular
 * one, according to the bill it names. The bill id is read as a GUID and looked up first among
 * live orders in PluginContext, then in the DbManager records if it is not found there. The chosen
 * logic is checked with CheckLogicEnabled, logged, and then handed the whole request.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.utils;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.qualaTec.mono.processors.logic.pay
{
    public class PayOrderLogicProvider
    {
        private readonly DbManager dbManager;
        private readonly PayOrderLogic payOrderLogic;
        private readonly PayDeliveryOrderLogic payDeliveryOrderLogic;

        public PayOrderLogicProvider(PayOrderLogic payOrderLogic, PayDeliveryOrderLogic payDeliveryOrderLogic, DbManager dbManager)
        {
            this.dbManager = dbManager;
            this.payOrderLogic = payOrderLogic;
            this.payDeliveryOrderLogic = payDeliveryOrderLogic;
        }

        internal PayOrderInfo payBill(string rId, 
            string billId, 
            decimal? sum, 
            FiscalDataRow[] fiscalData)
        {
            return selectPayOrderLogicWithLog(billId).payBill(rId, billId, sum, fiscalData);
        }

        private PayOrderLogic selectPayOrderLogicWithLog(string billId)
        {
            PayOrderLogic result = selectPayOrderLogic(billId);
            DalrarelLogger.Info("For billId [" + billId + "] select pay order logic: " + result.GetType().FullName);
            return result;
        }

        /// <summary>
        /// Returns payDeliveryOrderLogic for a delivery order and payOrderLogic otherwise; a live
        /// order is classified by its IOrder type, a stored record by OrderData.isDelivery. new
        /// Guid throws FormatException for an id that is not a GUID, and that exception is not
        /// caught here.
        /// </summary>
        private PayOrderLogic selectPayOrderLogic(string billId)
        {
            PayOrderLogic result = null;
            try {
                IOrder order =  PluginContext.Operations.GetOrderById(new Guid(billId));
                result = OrderUtils.IsDeliveryOrder(order) ? payDeliveryOrderLogic : payOrderLogic;
            } catch (EntityNotFoundException) {
                DalrarelLogger.Warn("Can`t found order in PluginContext!");
                OrderData orderData  = dbManager.getOrderById(billId);
                // A null record leaves result null, which ends in a PayException with
                // ORDER_NOT_FOUND below.
                if (orderData != null) {
                    result = orderData.isDelivery() ? payDeliveryOrderLogic : payOrderLogic;
                }
            }
            if (result != null) {
				// CheckLogicEnabled runs on every selection, before payBill or payBills reach the
				// logic.
				result.CheckLogicEnabled();
				return result;
            }
			//else
				throw new PayException(SubStatuses.ORDER_NOT_FOUND);
        }

        /// <summary>
        /// Uses the same selection as payBill; origOrderNumbers is passed through unchanged.
        /// </summary>
        internal PayOrderInfo payBills(string rId, string billId, decimal? sum, List<int> origOrderNumbers, FiscalDataRow[] fiscalData)
        {
            return selectPayOrderLogicWithLog(billId).payBills(rId, billId, sum, origOrderNumbers, fiscalData);
        }
    }
}
