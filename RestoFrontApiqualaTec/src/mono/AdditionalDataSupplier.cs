/*
 * Produces a text block describing the orders held by DbManager, for appending to other output.
 * Once setDbManager has supplied a manager, get reads every order, serializes the list as JSON and
 * wraps it in start and end markers. Each result begins with NEW_LINE, and a missing manager, an
 * empty list or any exception becomes a one-line message rather than a thrown exception.
 */
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.common;
using System;
using System.Text;

namespace Resto.Front.Api.qualaTec.mono
{
    public class AdditionalDataSupplier : Supplier<String>
    {
        private readonly String NEW_LINE = "\r\n";
        private DbManager dbManager;

        internal void setDbManager(DbManager dbManager)
        {
            this.dbManager = dbManager;
        }

        public String get()
        {
            if (dbManager == null)
            {
                return NEW_LINE + "can't print db orders because DBManager is null!";
            }
            else
            {
                try
                {
                    var ordersData = dbManager.getAllOrders();
                    if (CollectionUtils<OrderData>.isEmpty(ordersData))
                    {
                        return NEW_LINE + "Notfound orders in db!";
                    }
                    else
                    {
                        StringBuilder additional = new StringBuilder();
                        additional.Append(NEW_LINE).Append("db orders start =====>>>>").Append(NEW_LINE)
                                .Append(makeDataByOrders(ordersData)).Append(NEW_LINE)
                                .Append("<<<<<===== db orders end.");
                        return additional.ToString();
                    }
                }
                catch (Exception e)
                {
                    return NEW_LINE + "Can't got orders from db: " + e.Message;
                }
            }
        }

        /// <summary>
        /// JsonConvert writes the list as one JSON array, for example [{...},{...}], with no
        /// indentation.
        /// </summary>
        private String makeDataByOrders(System.Collections.Generic.List<OrderData> ordersData)
        {
            return JsonConvert.SerializeObject(ordersData);
        }
    }
}
