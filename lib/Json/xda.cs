/*
 * Wraps one lazily created ADO.NET connection behind query helpers, and adds extensions that turn
 * result tables into dictionaries and arrays. Subclasses supply the concrete connection and data
 * adapter. Every command made here picks up the current Transaction and CommandTimeout, and its
 * args pass through add_params. trans sets Transaction for the length of a delegate, so everything
 * the delegate runs joins it. The table-based helpers buffer the whole result with get_table and
 * then copy rows out, so what they return outlives the disposed DataTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using g;

namespace Json
{
    public static class DataAccessExtensions
    {
        /// <summary>
        /// Returns null rather than an empty dictionary when the query yields no row.
        /// </summary>
        public static xdic sql_to_ndic(this DataAccessBase data, string format, params object[] args)
        {
            var dic = data.sql_to_dic(true, format, args);
            return dic.Count > 0 ? dic : null;
        }

        public static xdic sql_to_dic(this DataAccessBase data, string format, params object[] args)
        {
            return data.sql_to_dic(false, format, args);
        }

        public static void sql_to_dic(this DataAccessBase data, xdic dic, string format, params object[] args)
        {
            data.sql_to_dic(dic, false, format, args);
        }

        public static xdic sql_to_dic(this DataAccessBase data, bool allownone, string format, params object[] args)
        {
            var dic = new xdic();
            data.sql_to_dic(dic, allownone, format, args);
            return dic;
        }

        /// <summary>
        /// Copies only the first row, one entry per column name. With no rows and allownone true it
        /// returns and leaves dic untouched; with allownone false, Rows[0] throws.
        /// </summary>
        public static void sql_to_dic(this DataAccessBase data, xdic dic, bool allownone, string format, params object[] args)
        {
            using (var table = data.get_table(format, args))
            {
                var cols = table.Columns;
                if (table.Rows.Count == 0 & allownone)
                    return;
                var row = table.Rows[0];
                for (var i = 0; i < cols.Count; i++)
                {
                    // Values are stored as the adapter filled them, so SQL NULL arrives as
                    // DBNull.Value.
                    dic[cols[i].ColumnName] = row[i];
                }
            }
        }

        public static List<xdic> sql_to_dic_list(this DataAccessBase data, string format, params object[] args)
        {
            var list = new List<xdic>();
            data.sql_to_dic_list(list, format, args);
            return list;
        }

        public static void sql_to_dic_list(this DataAccessBase data, List<xdic> list, string format, params object[] args)
        {
            using (var table = data.get_table(format, args))
            {
                var cols = table.Columns;
                foreach (DataRow row in table.Rows)
                {
                    // One dictionary per row, in result order.
                    list.Add(row.RowToDictionary(cols));
                }
            }
        }

        public static List<object[]> sql_to_array_list(this DataAccessBase data, string format, params object[] args)
        {
            var list = new List<object[]>();
            data.sql_to_array_list(list, format, args);
            return list;
        }

        public static void sql_to_array_list(this DataAccessBase data, List<object[]> list, string format, params object[] args)
        {
            using (var table = data.get_table(format, args))
            {
                foreach (DataRow row in table.Rows)
                {
                    list.Add(row.ItemArray);
                }
            }
        }

        /// <summary>
        /// The column collection is passed in, so callers looping over many rows fetch it once.
        /// </summary>
        public static xdic RowToDictionary(this DataRow row, DataColumnCollection cols)
        {
            var dic = new xdic();
            for (var i = 0; i < cols.Count; i++)
            {
                dic[cols[i].ColumnName] = row[i];
            }
            return dic;
        }
    }

    public abstract class DataAccessBase
    {
        private DbConnection __BaseConnection = null;
        /// <summary>
        /// Created on first read through GetConnection and kept until Close. Close clears it, so
        /// the next read creates a new, unopened connection.
        /// </summary>
        public DbConnection BaseConnection
        {
            get
            {
                if (__BaseConnection == null)
                {
                    __BaseConnection = GetConnection();
                }
                return __BaseConnection;
            }
            protected set { __BaseConnection = value; }
        }

        public virtual string ConnectionString { get; set; }
        public virtual int CommandTimeout { get; set; }

        /// <summary>
        /// The base getter always throws NotSupportedException; only an override can supply a
        /// count.
        /// </summary>
        public virtual int FoundRowCount
        {
            get { throw new NotSupportedException(); }
        }

        #region Transaction

        public delegate void transaction_router();
        /// <summary>
        /// Runs router inside a transaction on BaseConnection, which must already be open. On
        /// success it commits; any exception rolls back and is rethrown. finally always clears
        /// Transaction and sends SET autocommit=1, so later commands run outside the transaction.
        /// With enabled false, router runs directly, so the same code works with or without a
        /// transaction.
        /// </summary>
        public void trans(transaction_router router, bool enabled = true)
        {
            if (enabled)
            {
                using (var trans = BaseConnection.BeginTransaction())
                {
                    try
                    {
                        // Commands on the connection take the open transaction, from this first one on.
                        Transaction = trans;
                        ExecuteSql("SET autocommit=0");
                        router();

                        trans.Commit();
                    }
                    catch
                    {
                        trans.Rollback();
                        throw;
                    }
                    finally
                    {
                        Transaction = null;
                        // Runs after Transaction is cleared, so this statement is not bound to the
                        // finished transaction.
                        ExecuteSql("SET autocommit=1");
                    }
                }
            }
            else
            {
                router();
            }
        }
        public DbTransaction Transaction { get; protected set; }
        #endregion

        #region connection

        ~DataAccessBase()
        {
            Close();
        }

        protected abstract DbConnection GetConnection();

        public virtual void Open()
        {
            Open(ConnectionString);
        }
        /// <summary>
        /// Close runs first, so any previous connection is disposed and CommandTimeout resets to 0.
        /// BaseConnection then creates a new connection for the new string.
        /// </summary>
        public void Open(string connstr)
        {
            Close();
            ConnectionString = connstr;
            BaseConnection.ConnectionString = ConnectionString;
            BaseConnection.Open();
        }
        /// <summary>
        /// The string is built with string.Format, e.g. ("Server={0}", "db1") gives "Server=db1".
        /// </summary>
        public void Open(string format, params object[] args)
        {
            Open(string.Format(format, args));
        }
        /// <summary>
        /// Does nothing before a connection exists. Otherwise it closes the connection if open,
        /// disposes it, and resets ConnectionString and CommandTimeout to their defaults.
        /// </summary>
        public virtual void Close()
        {
            if (__BaseConnection == null)
                return;
            if (BaseConnection.State == ConnectionState.Open)
            {
                BaseConnection.Close();
            }
            __BaseConnection.Dispose();
            __BaseConnection = null;
            ConnectionString = null;
            CommandTimeout = 0;
        }
        #endregion

        #region sql

        protected abstract DbDataAdapter GetDataAdapter(DbCommand command);

        public int ExecuteSql(string sql, params object[] args)
        {
            return ExecuteSqlWithType(CommandType.Text, sql, args);
        }
        /// <summary>
        /// The command is created, bound to the current Transaction and timeout, run and disposed
        /// within the call. The result is the affected-row count from ExecuteNonQuery.
        /// </summary>
        public int ExecuteSqlWithType(CommandType type, string sql, params object[] args)
        {
            using (var cmd = BaseConnection.CreateCommand())
            {
                cmd.Transaction = Transaction;
                cmd.CommandType = type;
                cmd.CommandText = sql;
                cmd.CommandTimeout = CommandTimeout;
                add_params(cmd, args);
                return cmd.ExecuteNonQuery();
            }
        }

        public int execproc(string sql, params object[] args)
        {
            return ExecuteSqlWithType(CommandType.StoredProcedure, sql, args);
        }



        public DbDataReader readerx(string sql, params object[] args)
        {
            return get_reader(System.Data.CommandType.Text, sql, args);
        }

        public DbDataReader get_reader(string sql, params object[] args)
        {
            return get_reader(System.Data.CommandType.Text, sql, args);
        }

        /// <summary>
        /// Same command setup as ExecuteSqlWithType; the caller owns the returned reader and must
        /// dispose it.
        /// </summary>
        public DbDataReader get_reader(System.Data.CommandType type, string sql, params object[] args)
        {
            using (var cmd = BaseConnection.CreateCommand())
            {
                cmd.Transaction = Transaction;
                cmd.CommandType = type;
                cmd.CommandText = sql;
                cmd.CommandTimeout = CommandTimeout;
                add_params(cmd, args);
                return cmd.ExecuteReader();
            }
        }

        public DataTable table(string sql, params object[] args)
        {
            return get_table(CommandType.Text, sql, args);
        }
        public DataTable get_table(string sql, params object[] args)
        {
            return get_table(CommandType.Text, sql, args);
        }

        /// <summary>
        /// Buffers the whole result into a new DataTable through the subclass adapter; the caller
        /// owns the table.
        /// </summary>
        public DataTable get_table(CommandType type, string sql, params object[] args)
        {
            using (var cmd = BaseConnection.CreateCommand())
            {
                cmd.Transaction = Transaction;
                cmd.CommandType = type;
                cmd.CommandText = sql;
                cmd.CommandTimeout = CommandTimeout;
                add_params(cmd, args);
                var table = new DataTable();
                using (var adp = GetDataAdapter(cmd))
                {
                    adp.Fill(table);
                }
                return table;
            }
        }

        public DbDataReader reader(string sql, params object[] args)
        {
            return get_table_reader(CommandType.Text, sql, args);
        }
        public DbDataReader get_table_reader(string sql, params object[] args)
        {
            return get_table_reader(CommandType.Text, sql, args);
        }
        /// <summary>
        /// The result is buffered first, so the returned reader reads from memory instead of from
        /// the connection.
        /// </summary>
        public DbDataReader get_table_reader(CommandType type, string sql, params object[] args)
        {
            return get_table(type, sql, args).CreateDataReader();
        }



        public Object value(string sql, params object[] args)
        {
            return get_object(CommandType.Text, sql, args);
        }
        public Object get_object(string sql, params object[] args)
        {
            return get_object(CommandType.Text, sql, args);
        }
        public Object get_object(CommandType type, string sql, params object[] args)
        {
            using (var cmd = BaseConnection.CreateCommand())
            {
                cmd.Transaction = Transaction;
                cmd.CommandType = type;
                cmd.CommandText = sql;
                cmd.CommandTimeout = CommandTimeout;
                add_params(cmd, args);
                return cmd.ExecuteScalar();
            }
        }

        public bool exist(string sql, params object[] args) { return exists(CommandType.Text, sql, args); }
        public bool exists(string sql, params object[] args) { return exists(CommandType.Text, sql, args); }
        /// <summary>
        /// True when ExecuteScalar returns non-null, which needs at least one row. A first column
        /// holding SQL NULL yields DBNull, and that still counts as existing.
        /// </summary>
        public bool exists(CommandType type, string sql, params object[] args) { return get_object(type, sql, args) != null; }

        public string QueryString(string sql, params object[] args) { return Helper.as_string(get_object(sql, args)); }
        public string get_string(string sql, params object[] args) { return Helper.as_string(get_object(sql, args)); }
        public int QueryInt32(string sql, params object[] args) { return Helper.as_int32(get_object(sql, args)); }
        public int get_int32(string sql, params object[] args) { return Helper.as_int32(get_object(sql, args)); }
        /// <summary>
        /// Both null (no row) and DBNull (SQL NULL) become 0. Other values go through
        /// Convert.ToDecimal, which throws on values it cannot convert.
        /// </summary>
        public decimal QueryDecimal(string sql, params object[] args)
        {
            var o = get_object(sql, args);
            if (o is DBNull || o == null) return 0;
            return Convert.ToDecimal(o);
        }
        public decimal get_decimal(string sql, params object[] args)
        {
            var o = get_object(sql, args);
            if (o is DBNull || o == null) return 0;
            return Convert.ToDecimal(o);
        }

        /// <summary>
        /// Unlike the query helpers, args are formatted into the SQL text with string.Format rather
        /// than bound as parameters, so literal braces in the SQL must be doubled. The caller owns
        /// the returned command.
        /// </summary>
        public virtual DbCommand create_command(CommandType type, string format, params object[] args)
        {
            var cmd = BaseConnection.CreateCommand();
            cmd.Transaction = Transaction;
            cmd.CommandType = type;
            cmd.CommandText = string.Format(format, args);
            cmd.CommandTimeout = CommandTimeout;
            return cmd;
        }
        public DbCommand createCommand(string format, params object[] args)
        {
            return create_command(CommandType.Text, format, args);
        }
        public virtual DbCommand create_text(string format, params object[] args)
        {
            return create_command(CommandType.Text, format, args);
        }
        /// <summary>
        /// name still passes through string.Format, so it must not contain braces.
        /// </summary>
        public virtual DbCommand create_proc(string name)
        {
            return create_command(CommandType.StoredProcedure, name);
        }

        #endregion

        #region put
        protected virtual void CreateProcedureParameters(DbCommand cmd, string procname, object[] args)
        {
            var names = GetProcedureParameterNames(procname, args.Length);
            for (var i = 0; i < args.Length; i++)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = names[i];
                param.Value = args[i];
                cmd.Parameters.Add(param);
            }
        }
        protected virtual string[] GetProcedureParameterNames(string procname, int length)
        {
            var names = new string[length];
            for (var i = 0; i < length; i++)
            {
                names[i] = string.Format("@param{0}", i);
            }
            return names;
        }
        #endregion

        #region

        /// <summary>
        /// Empty args adds nothing. A lone IDictionary argument is expanded into named parameters,
        /// one per entry, so it cannot be bound as a single value. Any other args become unnamed
        /// parameters in order, matching positional placeholders in the SQL.
        /// </summary>
        internal static void add_params(DbCommand cmd, object[] args)
        {
            if (args.Length == 0)
                return;

            if (args.Length == 1 && args[0] is IDictionary)
            {
                var dic = (IDictionary)args[0];
                cmd.addParam(dic);
            }
            else
            {
                foreach (var param in args)
                {
                    cmd.addParam(null, param);
                }
            }
        }

        #endregion
    }
}
