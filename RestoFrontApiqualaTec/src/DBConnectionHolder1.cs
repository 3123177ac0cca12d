using System.Data.SQLite;

using System;
using System.Data;
using Resto.Front.Api.qualaTec.mono.utils;
using System.IO;

namespace Resto.Front.Api.qualaTec
{


    /// <summary>
    /// Opens a new connection on every call and keeps the last one, which Dispose releases; callers
    /// dispose the ones they get.
    /// </summary>
    public class DBConnectionHolder1 : DbConnectionHolderI, IDisposable
    {
        private string dbDir;
        private string dbFile;
        private SQLiteConnection m_dbConnection = null;

        public DBConnectionHolder1(string pathToLogs)
        {
            dbDir = Path.Combine(pathToLogs, "db");
            dbFile  = Path.Combine(pathToLogs, "db", "s2p.sqlite");

            DalrarelLogger.Info("Usage single politic connection for db work.");

            prepareDirs();
        }

        public SQLiteConnection getConnection()
        {
            //множественное открытие не дает ошибок в случае see https://system.data.sqlite.org/index.html/wiki/AppNotes
            //* Try not to open the database more than once every time you use a database connection.
            //  Open the database, use the connection you get, then close it when you're done with it. - this implementation realized by the way.
            // Every call gets a connection of its own, because callers dispose what they get, also
            // while an outer call still uses its connection. The file path is placed into the
            // connection string without quoting.
            m_dbConnection = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;");

            switch (m_dbConnection.State)
            {
                case ConnectionState.Closed:
                case ConnectionState.Broken:
                    m_dbConnection.Open();
                    break;
            }

            if (m_dbConnection == null)
            {
                DalrarelLogger.Error("m_dbConnection is null!");

                throw new ApplicationException("m_dbConnection is null!");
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

        /// <summary>
        /// Releases the last connection handed out; disposing it again is harmless.
        /// </summary>
        public void Dispose()
        {
            if (m_dbConnection != null)
            {
                m_dbConnection.Dispose();
            }
        }

    }
}
