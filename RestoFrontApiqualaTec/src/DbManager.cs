/*
 * Reads and writes rows of the orders table, plus a test row in tinsert. Each public method opens
 * its own connection from the holder and disposes it through using. Orders are grouped by a root
 * guid. saveOrdersData resolves that root through getOrderById and then upserts every order under
 * it. The getters select by guid, by root or by number; rows that markOrderAsNotFound tagged are
 * left out of those three. getOrderDataFromRS maps rows by column position, so every SELECT here
 * keeps the same column list. DBInitiator.perform must have created the tables first.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.qualaTec.mono.utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    public class DbManager
    {
        /// <summary>
        /// State that markOrderAsNotFound writes; getOrderById, getOrdersByRootId and
        /// getOrdersByNumbers exclude rows carrying it, while getAllOrders does not.
        /// </summary>
        private const string ORDER_STATE_NOT_FOUND = "NotFound";
        private DbConnectionHolderI dBConnectionHolder;

        public DbManager(DbConnectionHolderI dBConnectionHolder)
        {
            this.dBConnectionHolder = dBConnectionHolder;
        }

        /// <summary>
        /// Upserts every order of the list under one root guid, reusing one command on one
        /// connection. The root is rootOrdId unless a stored, non-NotFound row with that guid
        /// already names a root, in which case that root is inherited. Saving with rootOrdId R,
        /// where row R has rootGuid P, stores every order with rootGuid P.
        /// </summary>
        public void saveOrdersData(string rootOrdId, List<IOrder> orders)
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                {
                    string orderGuid = null;
                    // This lookup opens its own connection before the loop runs.
                    OrderData orderByRootGuid = getOrderById(rootOrdId); //есть ли уже рутовый заказ, сохраняем его как корневой, в противном случае этот же.
                    string root = rootOrdId;

                    // A missing row, or one with NULL rootGuid, keeps root as rootOrdId. An order
                    // in the list with that same guid is then stored with rootGuid equal to its
                    // own guid, which DBInitiator clears at the next start.
                    if (orderByRootGuid?.getRootGuid() != null)
                    {
                        root = orderByRootGuid.getRootGuid();
                    }

                    foreach (IOrder order in orders)
                    {
                        orderGuid = order.Id.ToString();
                        // Orders without a waiter store NULL.
                        string waiter = order.Waiter?.Name;

                        saveOrderData(cmd, new OrderData(orderGuid,
                                                         order.Number,
                                                         root,
                                                         order.FullSum,
                                                         StringUtils.toString(order.Status),
                                                         waiter,
                                                         mono.utils.OrderUtils.IsDeliveryOrder(order)));
                    }
                }
            }
        }

        /// <summary>
        /// Returns every row, including those marked NotFound and those with a sum of zero, in
        /// whatever order SQLite yields them.
        /// </summary>
        internal List<OrderData> getAllOrders()
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                try
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                    {
                        cmd.CommandText = "SELECT guid, number, rootGuid, sum, state, createtmst, updatetmst, waiter, delivery FROM orders;";
                        LogCmd(cmd);

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            try
                            {
                                List<OrderData> result = new List<OrderData>();

                                if (rdr.HasRows)
                                {
                                    while (rdr.Read())
                                    {
                                        result.Add(getOrderDataFromRS(rdr));
                                    }
                                }

                                return result;
                            }
                            finally
                            {
                                rdr.Close();
                            }
                        }
                    }
                }
                finally
                {
                    DBHelper.tryClose(m_dbConnection);
                }
            }
        }

        /// <summary>
        /// Builds an INSERT that updates sum, state, waiter and updatetmst instead when the guid is
        /// already stored. Number, delivery and createtmst keep their first stored values, and
        /// createtmst takes the column default on insert. rootGuid is written only when non-empty,
        /// so an empty root neither sets it on insert, where it stays NULL, nor clears an existing
        /// one on update.
        /// </summary>
        private void saveOrderData(SQLiteCommand cmd, OrderData orderData)
        {
            //https://sqlite.org/lang_upsert.html

            bool isRootGuidNull = string.IsNullOrEmpty(orderData.getRootGuid());

            // For an order with root R, the text also lists rootGuid among the columns, adds
            // @rootGuid among the values and ends with ',rootGuid=excluded.rootGuid;'; without a
            // root, all three parts are left out.
            cmd.CommandText = "INSERT INTO orders(guid, number, sum, state, updatetmst, waiter" + (isRootGuidNull ? "" : ", rootGuid") + ", delivery) VALUES(@guid, @number, @sum, @state, CURRENT_TIMESTAMP, @waiter" + (isRootGuidNull ? "" : ", @rootGuid") + ", @delivery) " +
                "ON CONFLICT(guid) DO UPDATE SET sum=excluded.sum, state=excluded.state, waiter=excluded.waiter, updatetmst=CURRENT_TIMESTAMP " + (isRootGuidNull ? "" : ",rootGuid=excluded.rootGuid") + ";";

            cmd.Parameters.AddWithValue("@guid", orderData.getGuid());
            cmd.Parameters.AddWithValue("@number", orderData.getNumber());
            cmd.Parameters.AddWithValue("@sum", orderData.getSum());
            cmd.Parameters.AddWithValue("@state", orderData.getState());
            cmd.Parameters.AddWithValue("@waiter", orderData.getWaiter());

            if (!isRootGuidNull) cmd.Parameters.AddWithValue("@rootGuid", orderData.getRootGuid());

            cmd.Parameters.AddWithValue("@delivery", orderData.isDelivery());
            
            LogCmd(cmd);

            cmd.Prepare();
            cmd.ExecuteNonQuery();

            DalrarelLogger.Info("db: save orderData: " + orderData);
        }

        /// <summary>
        /// Logs the command text followed by each parameter as name=value, in the order the
        /// parameters were added.
        /// </summary>
        private void LogCmd(SQLiteCommand cmd)
        {
            IEnumerator enumer = cmd.Parameters.GetEnumerator();
            StringBuilder builder = new StringBuilder();

            while (enumer.MoveNext())
            {
                SQLiteParameter current = (SQLiteParameter)enumer.Current;
                builder.Append(current.ParameterName).Append("=").Append(current.Value).Append("; ");
            }

            DalrarelLogger.Info($"exec sql query: {cmd.CommandText},\n cmd.Parameters => {builder}" );
        }

        /// <summary>
        /// Returns the matching row, or null when the guid is absent or its row is marked NotFound.
        /// Guid is the primary key, so at most one row can match.
        /// </summary>
        public OrderData getOrderById(string orderGuid)
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                {
                    // Only the NotFound constant is concatenated into the SQL text; the guid
                    // itself is bound as a parameter.
                    cmd.CommandText = "SELECT guid, number, rootGuid, sum, state, createtmst, updatetmst, waiter, delivery FROM orders WHERE guid=@orderGuid AND state<>'" + ORDER_STATE_NOT_FOUND + "'";
                    cmd.Parameters.Add("@orderGuid", DbType.String).Value = orderGuid;
                    LogCmd(cmd);

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            OrderData orderData = getOrderDataFromRS(rdr);
                            DalrarelLogger.Info("db: found order data by orderGuid: " + orderData);
                            return orderData;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the current reader row by position, in the column order guid, number, rootGuid,
        /// sum, state, createtmst, updatetmst, waiter, delivery that every SELECT here uses.
        /// Changing a SELECT list means changing these indexes too.
        /// </summary>
        private OrderData getOrderDataFromRS(SQLiteDataReader rdr)
        {
            string guid = rdr.GetString(0);
            int number = rdr.GetInt32(1);
            string rootGuid = rdr.IsDBNull(2) ? null : rdr.GetString(2);
            decimal sum = rdr.GetDecimal(3);
            string state = rdr.IsDBNull(4) ? null : rdr.GetString(4);
            DateTime createtmst = rdr.GetDateTime(5);
            DateTime? updatetmst = rdr.GetDateTime(6);
            string waiter = rdr.IsDBNull(7) ? null : rdr.GetString(7);
            // Delivery is read as an integer, where 1 gives true and any other value false; the
            // column is NOT NULL with default 0.
            bool delivery = rdr.GetInt32(8) == 1;

            return new OrderData(guid,
                                 number,
                                 rootGuid,
                                 sum,
                                 state,
                                 createtmst,
                                 updatetmst,
                                 waiter,
                                 delivery);
        }

        /// <summary>
        /// Returns rows whose rootGuid equals the argument, are not marked NotFound and have a sum
        /// above zero. The root row itself is not among them once its rootGuid is NULL. Every
        /// matched row is logged, including those dropped for their sum.
        /// </summary>
        public List<OrderData> getOrdersByRootId(string rootGuid)
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                {
                    cmd.CommandText = "SELECT guid, number, rootGuid, sum, state, createtmst, updatetmst, waiter, delivery FROM orders WHERE rootGuid=@rootGuid AND state<>'" + ORDER_STATE_NOT_FOUND + "'";
                    cmd.Parameters.Add("@rootGuid", DbType.String).Value = rootGuid;
                    LogCmd(cmd);

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        List<OrderData> result = new List<OrderData>();

                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                OrderData dat = getOrderDataFromRS(rdr);

                                // Sums of 0 or below are skipped: for rows with sums 120.50, 0 and
                                // -10, only the 120.50 row is returned.
                                if (dat.getSum() > ZERO) {
                                    result.Add(dat);
                                }

                                DalrarelLogger.Info("db: found order data by rootGuid: " + dat);
                            }
                        }

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Matches rows whose number is in the list, skipping NotFound rows and those with a sum
        /// not above zero. The numbers are written into the SQL text as an IN list rather than
        /// bound as parameters. Number is not unique in the schema, so one number can return
        /// several rows.
        /// </summary>
        public List<OrderData> getOrdersByNumbers(List<int> orderNumbers)
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                try
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                    {
                        cmd.CommandText = "SELECT guid, number, rootGuid, sum, state, createtmst, updatetmst, waiter, delivery FROM orders WHERE number IN(" + CollectionUtils<int>.makeStringFromListElements(orderNumbers, ",") + ") AND state<>'" + ORDER_STATE_NOT_FOUND + "'";
                        LogCmd(cmd);

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            List<OrderData> result = new List<OrderData>();
                            try
                            {
                                if (rdr.HasRows)
                                {
                                    while (rdr.Read())
                                    {
                                        OrderData dat = getOrderDataFromRS(rdr);

                                        if (dat.getSum() > ZERO)
                                        {
                                            result.Add(dat);
                                        }

                                        DalrarelLogger.Info("db: found order data by order number: " + dat);
                                    }
                                }

                                return result;
                            }
                            finally
                            {
                                rdr.Close();
                            }
                        }
                    }
                }
                finally
                {
                    DBHelper.tryClose(m_dbConnection);
                }
            }
        }

        /// <summary>
        /// Marks as NotFound the row whose guid is billId and every row under root billId with the
        /// given number, also stamping updatetmst. For billId B and number 5, row B and a row with
        /// rootGuid B and number 5 change, while a row with rootGuid B and number 6 does not.
        /// </summary>
        internal void markOrderAsNotFound(string billId, int number)
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                try
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                    {
                        cmd.CommandText = "UPDATE orders SET state=@state, updatetmst=CURRENT_TIMESTAMP WHERE (rootguid=@guidValue AND number=@number) OR guid=@guidValue";
                        cmd.Parameters.Add("@state", DbType.String).Value = ORDER_STATE_NOT_FOUND;
                        cmd.Parameters.Add("@guidValue", DbType.String).Value = billId;
                        cmd.Parameters.Add("@number", DbType.Int32).Value = number;
                        LogCmd(cmd);

                        cmd.ExecuteNonQuery();
                        
                        DalrarelLogger.Info("db: markOrderAsNotFound: billId=" + billId + ", number=" + number.ToString() + "===>>> setState isNotFound");
                    }
                }
                finally
                {
                    DBHelper.tryClose(m_dbConnection);
                }
            }
        }

        /// <summary>
        /// Inserts the current local time, to the millisecond, into tinsert to show that the
        /// database accepts writes. It throws when the table is missing or the write fails.
        /// </summary>
        public void tryTestWrite()
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
                try
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                    {
                        cmd.CommandText = "INSERT INTO tinsert(tvalue) VALUES(@tvalue)";
                        cmd.Parameters.AddWithValue("@tvalue", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        LogCmd(cmd);
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();
                        DalrarelLogger.Info("db: tryTestWrite is ok!");
                    }
                }
                finally
                {
                    DBHelper.tryClose(m_dbConnection);
                }
            }
        }

        /// <summary>
        /// Threshold for the sum filter in getOrdersByRootId and getOrdersByNumbers.
        /// </summary>
        private const decimal ZERO = 0.0m;

    }
}
