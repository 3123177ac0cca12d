/*
 * Disposable holder that exposes an SQLite connection and the path of its database file.
 */
using System;
using System.Data.SQLite;

namespace Resto.Front.Api.qualaTec
{
    public interface DbConnectionHolderI: IDisposable
    {
        SQLiteConnection getConnection();

        string getDbPath();
    }
}
