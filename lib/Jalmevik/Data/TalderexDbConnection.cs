/*
 * Wraps a provider-neutral ADO.NET connection that subclasses supply through GetConnection and
 * GetDataAdapter, and runs text SQL and stored procedures over it. Every command comes from
 * BaseConnection, which is created lazily and dropped again by Close. Open therefore always closes
 * first and then opens a fresh connection with the stored connection string. Text queries and
 * stored-procedure calls share the same CommandTimeout rule. Procedure parameters are named
 * positionally by GetProcedureParameterNames.
 */
using System;
using System.Windows.Forms;
using Jalmevik.Data;
using System.Data;
using System.Data.Common;//System.Data引用

namespace Jalmevik.Data
{
    public abstract class TalderexDbConnection : TalderexDbConnectionBase
    {
        /// <summary>
        /// Holds the connection made by GetConnection. It stays null until BaseConnection is first
        /// read and is set back to null by Close.
        /// </summary>
        private DbConnection __BaseConnection = null;

        public TalderexDbConnection()
        { }
        ~TalderexDbConnection()
        { }

        #region 可用于覆盖的方法
        //这两个方法应在子类中重载。
        protected abstract DbConnection GetConnection();
        /// <summary>
        /// Wraps the given command so that GetTable and GetProcedureTable can Fill a DataTable from
        /// it.
        /// </summary>
        protected abstract DbDataAdapter GetDataAdapter(DbCommand command);



        public DbConnection BaseConnection
        {
            get
            {
                // Lazy creation: the first read after construction or after Close builds a new
                // connection through the subclass.
                if (__BaseConnection == null)
                {
                    __BaseConnection = GetConnection();
                }
                return __BaseConnection;
            }
        }
        public virtual string ConnectionString
        {
            get;
            set;
        }


        /// <summary>
        /// A value of 0 leaves each command's provider default timeout in place. Any other value is
        /// copied onto every command created here.
        /// </summary>
        public int CommandTimeout
        {
            get;
            set;
        }
        #endregion

        #region 连接控制函数：Open/Close
        public virtual void Open()
        {
            // Reopens with the stored string, so the comparison in Open(string) finds no change.
            Open(ConnectionString);
        }

        public virtual void Open(string connstr)
        {
            // Close discards the old connection, so the BaseConnection read below gets a new one
            // from GetConnection.
            Close();

            if (ConnectionString != connstr)
            {
                ConnectionString = connstr;
            }

            BaseConnection.ConnectionString = ConnectionString;
            BaseConnection.Open();

        }
        public void Open(string format, params object[] args)
        {
            // Builds the connection string with string.Format, e.g. ("Server={0}", "db1") becomes
            // "Server=db1".
            Open(string.Format(format, args));
        }

        public virtual void Close()
        {
            if (__BaseConnection == null)
                return;
            // A close is attempted only when the state is Open, and any failure is swallowed. The
            // reference is cleared below in every case.
            if (BaseConnection.State == System.Data.ConnectionState.Open)
            {
                try
                {
                    BaseConnection.Close();
                }
                catch { }
            }
            __BaseConnection = null;

        }
        #endregion



        #region 以下为一系列可被覆盖的方法

        #region 一般SQL命令的执行
        /// <summary>
        /// 执行一条SQL命令。返回成功完成的行数。
        /// 这是最简单的执行方式。
        /// </summary>
        public override int Execute(string sql)
        {
            using (DbCommand cmd = BaseConnection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;
                if (CommandTimeout != 0)
                    cmd.CommandTimeout = CommandTimeout;
                // The SQL text is passed to g.xlog.d with the tag "SQL" before it runs, as in the
                // other text-command methods.
                g.xlog.d(sql, "SQL");
                int ret = cmd.ExecuteNonQuery();
                return ret;
            }
        }

        public virtual TalderexDbCommand ExecuteParameter(string tablename)
        {
            // The command text is not set here. Only the type and timeout are set on the new
            // command, which is bound to this connection.
            TalderexDbCommand cmd = new TalderexDbCommand(tablename);
            cmd.__Command = BaseConnection.CreateCommand();
            cmd.__Command.CommandType = System.Data.CommandType.Text;
            if (CommandTimeout != 0)
                cmd.__Command.CommandTimeout = CommandTimeout;
            return cmd;
        }

        public override int ExecuteTransaction(string sql)
        {
            using (DbTransaction trans = BaseConnection.BeginTransaction())
            {
                try
                {
                    using (DbCommand cmd = BaseConnection.CreateCommand())
                    {
                        cmd.Transaction = trans;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = sql;
                        if (CommandTimeout != 0)
                            cmd.CommandTimeout = CommandTimeout;
                        g.xlog.d(sql, "SQL");
                        int ret = cmd.ExecuteNonQuery();
                        // Commit only runs after ExecuteNonQuery succeeds. Any throw from either
                        // call lands in the catch and triggers a rollback.
                        trans.Commit();
                        return ret;
                    }
                }
                catch (Exception e)
                {
                    // A failed rollback is swallowed so that the original exception is the one
                    // that surfaces.
                    try { trans.Rollback(); }//回滚
                    catch { }
                    if (e is MySql.Data.MySqlClient.MySqlException)
                    {
                        switch ((e as MySql.Data.MySqlClient.MySqlException).Number)
                        {
                            case 1234:
                            case 1644://1644是存储过程返回的错误
                                // These codes are rethrown as ServerWarningException carrying only
                                // the server message, without the SQL or the stack trace.
                                throw new ServerWarningException(e.Message);
                            case 1054://1054和1146是表名或字段名错误
                            case 1146:
                            default:
                                // Any other MySQL error records the SQL, message and stack trace
                                // through g.xerr.save_exception. The bare throw then keeps the
                                // original exception and stack.
                                g.xerr.save_exception(new Exception("sqlerr:\r\n" + sql + "\r\n" + e.Message + "\r\n" + e.StackTrace));
                                throw;
                        }
                    }
                    // Exceptions that are not from MySQL are rethrown unchanged and not recorded.
                    throw;
                }
            }
        }
        #endregion

        #region 存储过程的执行
        public virtual int ExecuteProcedure(string procname, params object[] args)
        {
            using (DbCommand cmd = CreateProcedureCommand(procname))
            {
                // The return parameter is added before the positional parameters, so "@result" is
                // the first entry in cmd.Parameters.
                bool retParam = CreateProcedureReturnParameter(cmd);
                CreateProcedureParameters(cmd, procname, args);

                cmd.ExecuteNonQuery();

                // Unboxes the procedure's return value. If an override of
                // CreateProcedureReturnParameter returns false, the method returns 0 without
                // reading any parameter.
                return retParam ? (int)cmd.Parameters["@result"].Value : 0;
            }
        }

        public virtual int ExecuteProcedureTransaction(string procname, params object[] args)
        {
            using (DbTransaction trans = BaseConnection.BeginTransaction())
            {
                try
                {
                    using (DbCommand cmd = CreateProcedureCommand(procname))
                    {
                        cmd.Transaction = trans;
                        bool retParam = CreateProcedureReturnParameter(cmd);
                        CreateProcedureParameters(cmd, procname, args);
                        cmd.ExecuteNonQuery();
                        trans.Commit();
                        return retParam ? (int)cmd.Parameters["@result"].Value : 0;
                    }
                }
                catch
                {
                    // Unlike ExecuteTransaction, this path neither classifies nor records the
                    // error. It rolls back and rethrows.
                    trans.Rollback();
                    throw;
                }
            }
        }
        #endregion

        #region 返回数据表类型

        /// <summary>
        /// 一般的SQL语句执行，
        /// </summary>
        public override System.Data.DataTable GetTable(string sql)
        {
            using (DbCommand cmd = BaseConnection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;
                if (CommandTimeout != 0)
                    cmd.CommandTimeout = CommandTimeout;
                g.xlog.d(sql, "SQL");
                DataTable tab = new DataTable();
                using (DbDataAdapter adp = GetDataAdapter(cmd))
                {
                    // Fill loads every row into memory, so the returned table does not depend on
                    // the connection after this call.
                    adp.Fill(tab);
                }
                return tab;
            }
        }

        /// <summary>
        /// 执行存储过程调用，将返回值构造为一个临时的DataTable。
        /// </summary>
        public virtual DataTable GetProcedureTable(string procname, params object[] args)
        {
            using (DbCommand cmd = CreateProcedureCommand(procname))
            {
                // No "@result" parameter is added here, so only the procedure's result set is
                // captured.
                CreateProcedureParameters(cmd, procname, args);
                DataTable tab = new DataTable();
                using (DbDataAdapter adp = GetDataAdapter(cmd))
                {
                    adp.Fill(tab);
                }
                return tab;
            }
        }
        #endregion

        #region 返回DataReader类型
        /// <summary>
        /// 获取一个只进结果集，但是要注意必须第一时间就读取全部的数据，因为该对象会暂时锁定数据中的部分内存
        /// </summary>
        public override DbDataReader GetReader(string sql)
        {
            try
            {
                using (DbCommand cmd = BaseConnection.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = sql;
                    if (CommandTimeout != 0)
                        cmd.CommandTimeout = CommandTimeout;
                    g.xlog.d(sql, "SQL");

                    // The reader is returned while still bound to the live connection. It should
                    // be fully read and closed promptly, as the summary warns.
                    return cmd.ExecuteReader();
                }
            }
            catch (Exception e)
            {
                // Only this specific message triggers a reconnect through Open() with the current
                // ConnectionString. Reconnect failures are ignored, and the caller still receives
                // the original exception.
                if (e is InvalidOperationException && e.Message.IndexOf("Connection must be valid and open") >= 0)
                {//数据库已断开，需要重连
                    try { Open(); }
                    catch { }
                }
                // Every failure is recorded with the SQL, message and stack trace before it is
                // rethrown, whether or not a reconnect was tried.
                g.xerr.save_exception(new Exception("数据库读取失败。(1619160422):\r\n" + sql + "\r\n" + e.Message + "\r\n" + e.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// 获取一个快照结果集，可以长时间使用。
        /// </summary>
        public virtual DbDataReader GetTableReader(string sql)
        {
            // Because the reader reads over an in-memory DataTable, it holds no connection
            // resources. It can be kept and read later while other commands run.
            return GetTable(sql).CreateDataReader();
        }
        
        /// <summary>
        /// 获取一个快照结果集，可以长时间使用。
        /// </summary>
        public virtual DbDataReader GetTableReader(string format, params object[] args)
        {
            return GetTableReader(string.Format(format, args));
        }


        public virtual DbDataReader GetProcedureReader(string procname, params object[] args)
        {
            using (DbCommand cmd = CreateProcedureCommand(procname))
            {
                CreateProcedureParameters(cmd, procname, args);
                // As with GetReader, this reader reads from the live connection rather than from a
                // snapshot.
                return cmd.ExecuteReader();
            }
        }

        #endregion

        #region 返回某一输出值，首行首列
        public override object GetObject(string sql)
        {
            using (DbCommand cmd = BaseConnection.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;
                if (CommandTimeout != 0)
                    cmd.CommandTimeout = CommandTimeout;
                g.xlog.d(sql, "SQL");
                // ExecuteScalar yields the first column of the first row. Extra rows and columns
                // are ignored.
                return cmd.ExecuteScalar();
            }
        }
        #endregion

        #region 检查对象是否已存在
        /// <summary>
        /// 检查数据记录是否存在
        /// </summary>
        public override bool Exists(string sql)
        {
            using (DbDataReader reader = GetReader(sql))
            {
                // The result is true when the query returns at least one row. Column values are
                // never inspected.
                bool ack = reader.Read();
                if (reader != null && !reader.IsClosed)
                    reader.Close();
                return ack;
            }
        }
        #endregion



        #region 用于调用存储过程的辅助函数
        protected virtual DbCommand CreateProcedureCommand(string procname)
        {
            DbCommand cmd = BaseConnection.CreateCommand();
            // Shared by all procedure calls: the procedure name becomes the command text, and the
            // same timeout rule applies as for text SQL.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandText = procname;
            if (CommandTimeout != 0)
                cmd.CommandTimeout = CommandTimeout;
            return cmd;
        }

        protected virtual bool CreateProcedureReturnParameter(DbCommand cmd)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = "@result";
            param.DbType = System.Data.DbType.Int32;
            // The ReturnValue direction makes the provider fill this parameter with the
            // procedure's integer return status after execution.
            param.Direction = System.Data.ParameterDirection.ReturnValue;
            cmd.Parameters.Add(param);
            return true;
        }

        protected virtual void CreateProcedureParameters(DbCommand cmd, string procname, object[] args)
        {
            // Arguments are matched to names by position. For example, args (5, "x") become
            // @param1=5 and @param2="x". Empty args add no parameters.
            string[] names = GetProcedureParameterNames(procname, args.Length);
            for (int i = 0; i < args.Length; i++)
            {
                DbParameter param = cmd.CreateParameter();
                param.ParameterName = names[i];
                param.Value = args[i];
                cmd.Parameters.Add(param);
            }
        }


        protected virtual string[] GetProcedureParameterNames(string procname, int length)
        {
            string[] res = new string[length];

            for (int i = 0; i < length; i++)
            {
                // Names are 1-based: a length of 3 gives "@param1", "@param2", "@param3". A length
                // of 0 gives an empty array.
                res[i] = string.Format("@param{0}", i + 1);
            }

            return res;
        }
        #endregion
        #endregion


    }


}
