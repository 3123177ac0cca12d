/*
 * Wraps SQLite work for schema checks and migrations: existence checks run a query and report only
 * whether any row came back, while changes go through execSql, which logs each statement before
 * running it. createTableIsNotExist, addColumnToTable and recreateTableAndReloadData build on
 * these to create or reshape tables on a connection the caller opens and closes. Stored timestamps
 * are read back with a fixed invariant-culture format.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using Resto.Front.Api.qualaTec.db;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public static class DBHelper
    {
        static CultureInfo provider = CultureInfo.InvariantCulture;
        /// <summary>
        /// Requires exactly three fractional-second digits, so text stored with another precision
        /// fails to parse.
        /// </summary>
        private const string format = "yyyy-MM-dd HH:mm:ss.fff";

        public static bool isExistTable(SQLiteConnection m_dbConnection, string searchedTableName)
        {
            var sql = @"SELECT 1 FROM sqlite_master WHERE type='table' AND name=@name;";
            return execLogicSql(m_dbConnection, sql, new SQLiteParameter("@name", searchedTableName));
        }

        /// <summary>
        /// Runs the text as given and reports true when the query yields at least one row, without
        /// reading any row values.
        /// </summary>
        public static bool execLogicSql(SQLiteConnection m_dbConnection, string executedSql)
        {
            using (SQLiteCommand query = new SQLiteCommand(executedSql, m_dbConnection))
            {
                DalrarelLogger.Info("exec sql query: " + executedSql);
                using (var reader = query.ExecuteReader())
                {
                    try
                    {
                        return reader.HasRows;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }

        private static bool execLogicSql(SQLiteConnection m_dbConnection, string executedSql, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand query = new SQLiteCommand(executedSql, m_dbConnection))
            {
                // Values are bound as parameters, so names with quotes or spaces still match
                // exactly.
                query.Parameters.AddRange(parameters);
                DalrarelLogger.Info("exec sql query: " + executedSql);
                using (var reader = query.ExecuteReader())
                {
                    try
                    {
                        return reader.HasRows;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }

        public static bool isExistTableColumn(SQLiteConnection m_dbConnection, string tableName, string searchedColumnName)
        {
            var sql = @"SELECT 1 FROM PRAGMA_TABLE_INFO(@table) WHERE name=@name;";
            return execLogicSql(m_dbConnection, sql,
                new SQLiteParameter("@table", tableName),
                new SQLiteParameter("@name", searchedColumnName));
        }


        public static List<ColumnInfo> getTableColumnsInfo(SQLiteConnection m_dbConnection, string tableName)
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            using (SQLiteCommand query = new SQLiteCommand(m_dbConnection))
            {
                try
                {
                    var sql = @"SELECT * FROM PRAGMA_TABLE_INFO(@table);";
                    query.CommandText = sql;
                    query.Parameters.AddWithValue("@table", tableName);
                    DalrarelLogger.Info("exec sql query: "+sql);
                    using (var reader = query.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var id = reader.GetInt64(0);
                                var name = reader.GetString(1);
                                var type = reader.GetString(2);
                                var notnull = reader.GetInt64(3);
                                var defValue = reader.GetValue(4);
                                // pk is the column's 1-based position in the primary key, or 0
                                // when it is not part of one, so isTrue marks only the first key
                                // column of a composite key.
                                var pk = reader.GetInt64(5);
                                var columnInfo = new ColumnInfo(id, name, type, isTrue(notnull), defValue, isTrue(pk));
                                columns.Add(columnInfo);
                                DalrarelLogger.Info("db: for table ["+ tableName+ "] found columnInfo: " + columnInfo);
                            }
                        }
                    }
                }
                finally
                {
                    query.Dispose();
                }
            }

            return columns;
        }

        static bool isTrue(long data)
        {
            return 1L == data;
        }

        public static void execSql(SQLiteConnection m_dbConnection, string query)
        {
            using (SQLiteCommand command = new SQLiteCommand(query, m_dbConnection))
            {
                try
                {
                    DalrarelLogger.Info("exec sql query: "+query);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command.Dispose();
                }
            }
        }


        /// <summary>
        /// Close failures are logged as warnings and swallowed, so callers can use this in cleanup
        /// paths.
        /// </summary>
        public static void tryClose(SQLiteConnection m_dbConnection)
        {
            try
            {
                m_dbConnection.Close();
            }
            catch (Exception ex)
            {
                DalrarelLogger.Warn("Can't close connection: " + ex);
            }
        }

        internal static bool createTableIsNotExist(SQLiteConnection m_dbConnection, string tableName, string createdSql)
        {
            var tableExist = isExistTable(m_dbConnection, tableName);
            DalrarelLogger.Info("db: "+ tableName + " table exist: " + tableExist);
            if (!tableExist)
            {
                DalrarelLogger.Info("db: create "+ tableName + " table");
                execSql(m_dbConnection, createdSql);
            }

            // True means the table was just created, which callers can use to skip column
            // migrations on a fresh table.
            return !tableExist;
        }

        internal static void addColumnToTable(SQLiteConnection m_dbConnection, string tableName, string columnName, string columnSpecifier)
        {
            // Identifiers cannot be bound as SQLite parameters, so the table name, column name and
            // specifier go into the statement text and must already be valid SQL.
            var sql = $"ALTER TABLE {tableName} ADD {columnName} {columnSpecifier};";
            DalrarelLogger.Info("db: for table ["+tableName+"] add column ["+ columnName+"]");
            execSql(m_dbConnection, sql);
        }

        /// <summary>
        /// The four steps run without a transaction, so a failure partway can leave the temporary
        /// table behind or the original table dropped.
        /// </summary>
        internal static void recreateTableAndReloadData(SQLiteConnection m_dbConnection, string origTableName, string createSql)
        {
            string tmpTableName = origTableName + "Tmp";
            // The opening backtick is left unclosed here, so createSql must start by closing the
            // quoted name and then give the column list and a terminating semicolon.
            execSql(m_dbConnection, "CREATE TABLE `" + tmpTableName + createSql);
            // SELECT * copies by column position, so the new definition needs the same column
            // count and order as the old table.
            execSql(m_dbConnection, "INSERT INTO " + tmpTableName + " SELECT * FROM "+ origTableName + ";");
            execSql(m_dbConnection, "DROP TABLE "+ origTableName+ ";");
            execSql(m_dbConnection, "ALTER TABLE "+ tmpTableName+ " RENAME TO "+ origTableName + ";");
        }

        internal static DateTime? toDateTime(string tmst)
        {
            if (tmst == null)
            {
                return null;
            }

            // Throws FormatException when the text does not match the format exactly; null input
            // is the only case mapped to a null result.
            return DateTime.ParseExact(tmst, format, provider);
        }
    }
}
