/*
 * Adds database switching and IDisposable to the base data access; Dispose only closes the
 * connection.
 */
using System;
using System.Data.Common;

namespace Json {
    public static class SqlDataAccessExtensions {
        /// <summary>
        /// Returns the previous database name so the caller can switch back.
        /// </summary>
        public static string UseDatabase(this SqlDataAccess data, string dbname) {
            var conn = data.BaseConnection;
            var name = conn.Database;
            conn.ChangeDatabase(dbname);
            return name;
        }
    }

    public abstract class SqlDataAccess : DataAccessBase, IDisposable {
        public void Dispose() {
            Close();
        }
    }
}
