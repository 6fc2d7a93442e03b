/*
 * Offers two ways into a measurement file: CyvaLix hashes through Open/Close, and
 * SQLiteConnections through OpenDB/CloseDB, which the query helpers run on. Each helper that takes
 * a connection leaves it open for the caller. Each helper that takes a file name opens its own
 * connection and closes it in a finally block. If the file does not open, these return null, 0 or
 * false, or skip the callback.
 */
using CyvaLix;
using NLog;
using System;
using System.Data.SQLite;
using System.IO;

namespace RalvaBex
{
    /// <summary>
    /// SQL helpers on the measurement files. Open/Close hand out CyvaLix database hashes (0 when
    /// the file could not be opened); OpenDB/CloseDB hand out plain connections. A missing file is
    /// never created, except a .calc.sqlite, which the data handlers fill.
    /// </summary>
    public static class DatabaseHandler
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static int Open(string file, bool logFailure = true)
        {
            // File.Exists is checked first, so OpenDBHash is only tried on a file that is there.
            if (File.Exists(file) && Database.OpenDBHash(file, out int hash))
            {
                return hash;
            }
            // Passing logFailure as false lets a caller log its own message, as the exporters'
            // ForEachDatabase does.
            if (logFailure)
            {
                logger.Error("Could not open {0}", file);
            }
            return 0;
        }

        /// <summary>
        /// releaseFile also lets go of the file handles still held by disposed connections, so
        /// the file can be copied or deleted right away.
        /// </summary>
        public static void Close(int hash, bool logFailure = true, bool releaseFile = true)
        {
            // CloseDBHash is evaluated first, so it runs whatever logFailure is; only the logging
            // depends on the flag.
            if (!Database.CloseDBHash(hash) && logFailure)
            {
                logger.Error("Could not close database {0}", hash);
            }
            if (releaseFile)
            {
                // Finalizers of connections that nothing references run before Close returns. This
                // costs a full collection each time, so a loop may pass releaseFile as false.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public static SQLiteConnection OpenDB(string file)
        {
            // EndsWith here is case-sensitive, so only a name ending in lower-case ".calc.sqlite"
            // may be created. For any other missing file, Open throws and null is returned.
            var connStr = new SQLiteConnectionStringBuilder() { Version = 3, DataSource = file, ForeignKeys = true, FailIfMissing = !file.EndsWith(".calc.sqlite") };
            var connection = new SQLiteConnection(connStr.ConnectionString);
            // Hooked before Open, so the handler sees this connection's change to the open state.
            connection.StateChange += Database.ForeignKeysOn;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Could not open {0}", file);
                connection.Dispose();
                return null;
            }
            return connection;
        }

        public static void CloseDB(SQLiteConnection connection)
        {
            // The null-conditional calls make CloseDB(null) do nothing. The file overloads rely on
            // this when they call it in finally after OpenDB returned null.
            connection?.Close();
            connection?.Dispose();
        }

        public static object RunQuery(SQLiteConnection connection, string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                // ExecuteScalar gives the first column of the first row, null when there is no
                // row, and DBNull.Value for an SQL NULL.
                return command.ExecuteScalar();
            }
        }

        public static void RunQuery(SQLiteConnection connection, string sql, Action<object> func)
        {
            func(RunQuery(connection, sql));
        }

        public static object RunQuery(string file, string sql)
        {
            var connection = OpenDB(file);
            try
            {
                // A file that does not open also gives null, just like a query that returns no
                // row.
                return connection == null ? null : RunQuery(connection, sql);
            }
            finally
            {
                CloseDB(connection);
            }
        }

        public static void RunQueryReader(SQLiteConnection connection, string sql, Action<SQLiteDataReader> func)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // The reader is disposed as soon as func returns, so func must read everything
                    // it needs inside the call.
                    func(reader);
                }
            }
        }

        public static void RunQueryReader(string file, string sql, Action<SQLiteDataReader> func)
        {
            var connection = OpenDB(file);
            try
            {
                if (connection != null)
                {
                    RunQueryReader(connection, sql, func);
                }
            }
            finally
            {
                CloseDB(connection);
            }
        }

        /// <summary>
        /// A numeric scalar such as a COUNT, MIN or MAX; NULL gives 0.
        /// </summary>
        public static long RunNumberQuery(SQLiteConnection connection, string sql)
        {
            var result = RunQuery(connection, sql);
            // For example, MAX over an empty table gives DBNull.Value, so the result is 0.
            // Non-numeric text makes Convert.ToInt64 throw.
            return result == null || result == DBNull.Value ? 0 : Convert.ToInt64(result);
        }

        public static long RunNumberQuery(string file, string sql)
        {
            var result = RunQuery(file, sql);
            return result == null || result == DBNull.Value ? 0 : Convert.ToInt64(result);
        }

        public static int RunNonQuery(SQLiteConnection connection, string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static bool CheckTable(SQLiteConnection connection, string table)
        {
            return Database.ExistTableConnection(table, connection);
        }

        public static bool CheckTable(string file, string table)
        {
            var connection = OpenDB(file);
            try
            {
                // A file that does not open gives false, the same as a missing table.
                return connection != null && CheckTable(connection, table);
            }
            finally
            {
                CloseDB(connection);
            }
        }

        /// <summary>
        /// The command lives as long as the returned adapter.
        /// </summary>
        public static SQLiteDataAdapter RunAdapterQuery(SQLiteConnection connection, string sql)
        {
            // The connection remains the caller's. Fill on the adapter opens a closed connection
            // and closes it again afterwards.
            return new SQLiteDataAdapter(new SQLiteCommand(sql, connection));
        }
    }
}
