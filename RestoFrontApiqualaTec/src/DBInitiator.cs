/*
 * Creates and migrates the SQLite schema at startup through one connection from the holder, and
 * closes that connection when done. A newly created orders table gets nothing more. An existing
 * one gets any missing waiter and delivery columns, is rebuilt through a temporary copy when it
 * has a rootGuid column, has self-referencing roots cleared and loses rows older than seven days.
 * The tinsert table is created afterwards. DbManager's queries and its test write use both tables,
 * so perform must run before them.
 */
using Resto.Front.Api.qualaTec.db;
using Resto.Front.Api.qualaTec.mono.utils;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Resto.Front.Api.qualaTec
{
    public class DBInitiator
    {
        public const string TN_ORDERS = "orders";
        public const string TN_TEST_INSERT = "tinsert";

        /// <summary>
        /// Column names checked and, when absent, added to an existing orders table by
        /// processOrdersTable.
        /// </summary>
        public const string CN_ORDERS_WAITER = "waiter";
        public const string CN_ORDERS_DELIVERY = "delivery";


        private DbConnectionHolderI dBConnectionHolder;

        public DBInitiator(DbConnectionHolderI dBConnectionHolder)
        {
            this.dBConnectionHolder = dBConnectionHolder;
        }

        public void perform()
        {
            using (SQLiteConnection m_dbConnection = dBConnectionHolder.getConnection())
            {
            try
            {
                // Orders are handled before tinsert; an exception in either step still closes the
                // connection in the finally below.
                processOrdersTable(m_dbConnection);

                DBHelper.createTableIsNotExist(m_dbConnection, TN_TEST_INSERT, "CREATE TABLE `" + TN_TEST_INSERT + "` (`" + "tvalue" + "` TEXT NOT NULL);");
            }
            finally
            {
                m_dbConnection.Close();
            }
            }
        }

        private void processOrdersTable(SQLiteConnection m_dbConnection)
        {
            // Column list shared by the orders table and its temporary copy, so both get the same
            // schema; it is appended directly after a table name that the caller opens with a
            // backtick.
            string sqlPostfix = "` " +
                                    "(`guid` TEXT NOT NULL UNIQUE," +
                                    "`number` INTEGER NOT NULL," +
                                    "`rootGuid` TEXT," +
                                    "'sum' REAL NOT_NULL," +
                                    "`state` TEXT," +
                                    "`createtmst` datetime default current_timestamp NOT NULL," +
                                    "`updatetmst` datetime," +
                                    "`waiter` TEXT," +
                                    "`delivery` boolean NOT NULL default 0," +
                                    " PRIMARY KEY(guid));";

            // The branch below runs only when the helper returns false, which this code treats as
            // the table already existing; a freshly created table skips the migration and cleanup.
            bool isTableCreated = DBHelper.createTableIsNotExist(m_dbConnection, TN_ORDERS, "CREATE TABLE `" + TN_ORDERS + sqlPostfix);

            if (!isTableCreated)
            {
                bool isWaiterTableColumnExist = DBHelper.isExistTableColumn(m_dbConnection, TN_ORDERS, CN_ORDERS_WAITER);

                if (!isWaiterTableColumnExist)
                {
                    // An older table lacking the column gets it as nullable text, so its existing
                    // rows read back a NULL waiter.
                    DBHelper.addColumnToTable(m_dbConnection, TN_ORDERS, CN_ORDERS_WAITER, "TEXT");
                }

                bool isDeliveryTableColumnExist = DBHelper.isExistTableColumn(m_dbConnection, TN_ORDERS, CN_ORDERS_DELIVERY);

                if (!isDeliveryTableColumnExist)
                {
                    // The default 0 lets a NOT NULL column be added to a table that already holds
                    // rows; those rows then read as non-delivery.
                    DBHelper.addColumnToTable(m_dbConnection, TN_ORDERS, CN_ORDERS_DELIVERY, "boolean NOT NULL default 0");
                }

                List<ColumnInfo> columns = DBHelper.getTableColumnsInfo(m_dbConnection, TN_ORDERS);
                // Find yields null when no column has that name, so the check is false for a table
                // without rootGuid, and the rebuild is skipped.
                bool isRootGuidColumnExist = columns.Find(arg => "rootGuid".Equals(arg.getName())).isNotNull();

                if (isRootGuidColumnExist)
                {
                    //1) проверить есть ли ordersTmp, если есть дропнуть ее, а потом пересоздать и начать перегонять данные
                    string tmpTableName = "ordersTmp";

                    // A copy left over from an earlier run would make the CREATE TABLE below fail,
                    // so it is dropped first.
                    bool isTmpTableExist = DBHelper.isExistTable(m_dbConnection, tmpTableName);

                    if (isTmpTableExist)
                    {
                        DBHelper.execSql(m_dbConnection, "DROP TABLE " + tmpTableName + ";");
                    }

                    //2) создаем временную таблицу и перегоняем все данные
                    DBHelper.execSql(m_dbConnection, "CREATE TABLE `" + tmpTableName + sqlPostfix);

                    // Rows pass through memory rather than an INSERT ... SELECT. Each keeps its
                    // original timestamps. The read happens after the columns above were added, so
                    // waiter and delivery are carried over.
                    List<OrderData> ordersInTable = getAllDataFromOrdersTable(m_dbConnection);
                    DalrarelLogger.Info("Found orders in db: " + ordersInTable.Count);
                    loadOrders(m_dbConnection, tmpTableName, ordersInTable);

                    //3) дропаем оригинальную таблицу
                    DBHelper.execSql(m_dbConnection, "DROP TABLE orders;");

                    //4) затем переименовываем временную таблицу в orders
                    DBHelper.execSql(m_dbConnection, "ALTER TABLE " + tmpTableName + " RENAME TO orders;");
                }

                // A row whose rootGuid equals its own guid gets NULL instead. A row A with
                // rootGuid A ends with rootGuid NULL, while a row B with rootGuid A is left as is.
                DBHelper.execSql(m_dbConnection, "UPDATE orders SET rootGuid=NULL WHERE guid=rootGuid");

                // Both sides are UTC: a row created eight days ago is removed, one created six
                // days ago stays, and one exactly seven days old also goes because of the <=.
                DBHelper.execSql(m_dbConnection, "DELETE FROM orders WHERE createtmst<=(SELECT datetime('now','-7 day'))");
            }
        }

        /// <summary>
        /// Inserts each order into the named table with a command of its own, binding every value,
        /// including both timestamps and the nullable rootGuid, waiter and updatetmst, as
        /// parameters. An exception on one row stops the loop and leaves the rows inserted so far.
        /// </summary>
        private void loadOrders(SQLiteConnection m_dbConnection, string tmpTableName, List<OrderData> orders)
        {
            foreach (OrderData od in orders)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
                {
                    try
                    {

                        string qwery = "INSERT INTO " + tmpTableName + "(guid, number, rootGuid, sum, state, createtmst, updatetmst, waiter, delivery) VALUES(@guid, @number, @rootGuid, @sum, @state, @createtmst, @updatetmst, @waiter, @delivery)";
                        cmd.CommandText = qwery;
                        DalrarelLogger.Info("exec sql query: " + qwery);

                        cmd.Parameters.AddWithValue("@guid", od.getGuid());
                        cmd.Parameters.AddWithValue("@number", od.getNumber());
                        cmd.Parameters.AddWithValue("@rootGuid", od.getRootGuid());
                        cmd.Parameters.AddWithValue("@sum", od.getSum());
                        cmd.Parameters.AddWithValue("@state", od.getState());
                        cmd.Parameters.AddWithValue("@createtmst", od.getCreatetmst());
                        cmd.Parameters.AddWithValue("@updatetmst", od.getUpdatetmst());
                        cmd.Parameters.AddWithValue("@waiter", od.getWaiter());
                        cmd.Parameters.AddWithValue("@delivery", od.isDelivery());

                        cmd.Prepare();
                        cmd.ExecuteNonQuery();

                        DalrarelLogger.Info("db: save orderData: " + od);
                    }
                    finally
                    {
                        cmd.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads every orders row into OrderData by column position, so the SELECT list and the
        /// reader indexes must stay in the same order. Delivery is selected only when the column
        /// exists; otherwise every row gets false.
        /// </summary>
        private List<OrderData> getAllDataFromOrdersTable(SQLiteConnection m_dbConnection)
        {
            List<OrderData> result = new List<OrderData>();

            bool isDeliveryTableColumnExist = DBHelper.isExistTableColumn(m_dbConnection, TN_ORDERS, CN_ORDERS_DELIVERY);

            using (SQLiteCommand cmd = new SQLiteCommand(m_dbConnection))
            {
                try
                {
                    string qwery = "SELECT guid, number, rootGuid, sum, state, createtmst, updatetmst, waiter" + (isDeliveryTableColumnExist ? ", delivery" : "") + " FROM orders;";
                    cmd.CommandText = qwery;
                    DalrarelLogger.Info("exec sql query: " + qwery);

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        try
                        {
                            // An empty table yields an empty list, not null.
                            if (rdr.HasRows)
                            {
                                while (rdr.Read())
                                {
                                    // Timestamps are read as dates, in any form SQLite stores them
                                    // (the column default has no milliseconds); a NULL createtmst throws.
                                    OrderData dat = new OrderData(rdr.GetString(0),
                                                                  rdr.GetInt32(1),
                                                                  rdr.IsDBNull(2) ? null : rdr.GetString(2),
                                                                  rdr.GetDecimal(3),
                                                                  rdr.IsDBNull(4) ? null : rdr.GetString(4),
                                                                  rdr.GetDateTime(5),
                                                                  rdr.IsDBNull(6) ? (System.DateTime?)null : rdr.GetDateTime(6),
                                                                  rdr.IsDBNull(7) ? null : rdr.GetString(7),
                                                                  isDeliveryTableColumnExist ? (!rdr.IsDBNull(8) && rdr.GetBoolean(8)) : false);

                                    result.Add(dat);
                                }
                            }
                        }
                        finally
                        {
                            rdr.Close();
                        }
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same seven-day cutoff as the cleanup at the end of processOrdersTable.
        /// </summary>
        private void deleteOldData(SQLiteConnection m_dbConnection)
        {
            DBHelper.execSql(m_dbConnection, "DELETE FROM orders WHERE createtmst<=(SELECT datetime('now','-7 day'))");
        }

    }
}
