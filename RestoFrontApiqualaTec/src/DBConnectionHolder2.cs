/*
 * Hands out a new, opened SQLite connection to one database file on each call. It creates the
 * folder at construction and the file on first use. Connections are pooled, wait up to 30 seconds
 * for a locked database and give commands a 15-second default timeout. Details of the first
 * connection are logged once per holder. Callers own and dispose every connection they get, so the
 * holder keeps none, and its Dispose only runs a garbage collection.
 */
using System.Data.SQLite;

using System;
using Resto.Front.Api.qualaTec.mono.utils;
using System.IO;

namespace Resto.Front.Api.qualaTec
{
    public class DBConnectionHolder2 : DbConnectionHolderI, IDisposable
    {
        private string dbDir;
        private string dbFile;
        /// <summary>
        /// Set after the first opened connection is dumped to the log, so each holder logs
        /// connection details only once.
        /// </summary>
        private bool print = false;

        public DBConnectionHolder2(string pathToLogs)
        {
            dbDir = Path.Combine(pathToLogs, "db");
            dbFile = Path.Combine(pathToLogs, "db", "s2p.sqlite");

            DalrarelLogger.Info("Usage multiple politic connection for db work.");

            prepareDirs();
        }

        public SQLiteConnection getConnection()
        {
            if (!File.Exists(dbFile))
            {
                // Creates an empty database file; the folder already exists because the
                // constructor prepared it.
                SQLiteConnection.CreateFile(dbFile);
            }

            // Each call builds a separate connection that the caller must dispose; with pooling
            // on, disposing hands the handle back to a pool of at most 50 instead of closing the
            // file.
            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;Pooling=True;Max Pool Size=50;");

            m_dbConnection.Open();
            m_dbConnection.BusyTimeout = 30000; //in milliseconds, timeout for connect to free database
            // DefaultTimeout is counted in seconds, unlike BusyTimeout above.
            m_dbConnection.DefaultTimeout = 15; //default timeout run sql query

            if (!print) {
                DalrarelLogger.PrintDumpInfo("Данные открываемого коннекшена: ", m_dbConnection);
                print = true;
            }

            return m_dbConnection;
        }

        public string getDbPath()
        {
            return dbFile;
        }

        private void prepareDirs()
        {
            if (!Directory.Exists(dbDir))
            {
                Directory.CreateDirectory(dbDir);
            }
        }

        public void Dispose()
        {
            DalrarelLogger.Info("start DBConnectionHolder2 Dispose()");
            // No connection is held here, so disposing only forces a collection and waits until
            // pending finalizers have run before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            DalrarelLogger.Info("finish DBConnectionHolder2 Dispose()");
        }

    }
}
