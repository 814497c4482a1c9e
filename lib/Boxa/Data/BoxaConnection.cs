/*
 * Wraps a provider's DbConnection, which a subclass supplies, building text commands with a shared
 * timeout and keeping the last failure in ex. Open copies ConnectionString onto Connection, so
 * Connection must be assigned first. Execute, Exists and ExecuteTransaction all build their
 * commands through GetCommand.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Boxa.Data
{
	/// <summary>
	/// 数据连接基类: 持有 DbConnection, 执行 SQL 与读取结果
	/// </summary>
	public abstract class BoxaConnection
	{
		public DbConnection Connection = null;
		public string ConnectionString = "";
		/// <summary>
		/// 命令超时, 毫秒
		/// </summary>
		public int CommandTimeout = 120*1000;
		/// <summary>
		/// 最后一次执行的异常
		/// </summary>
		public Exception ex = null;

		public virtual void Open()
		{
			Connection.ConnectionString = ConnectionString;
			Connection.Open();
		}

		public virtual void Close()
		{
			if (Connection != null)
				Connection.Close();
		}

		public DbCommand GetCommand(string sql)
		{
			DbCommand command = Connection.CreateCommand();
			command.CommandText = sql;
			command.CommandType = CommandType.Text;
			// CommandTimeout is kept in milliseconds but the command wants seconds: the default
			// 120000 becomes 120, and any value under 1000 truncates to 0.
			command.CommandTimeout = CommandTimeout/1000;
			return command;
		}

		protected virtual DbDataAdapter GetAdapter(DbCommand command)
		{
			DbDataAdapter adapter = DbProviderFactories.GetFactory(Connection).CreateDataAdapter();
			adapter.SelectCommand = command;
			return adapter;
		}

		/// <summary>
		/// 文本转为 SQL 字符串常量
		/// </summary>
		public string ET(string value)
		{
			// Doubles each single quote and wraps the result in quotes, so O'Brien becomes
			// 'O''Brien'; a null value throws.
			return "'" + value.Replace("'", "''") + "'";
		}

		public abstract bool ExistsObject(string name, string type);

		public abstract bool ExistsTable(string name);

		public abstract int ExecuteProcedure(string procname, params object[] args);

		public IDataReader GetReader(string sql)
		{
			return GetCommand(sql).ExecuteReader();
		}

		/// <summary>
		/// 查询是否返回数据行
		/// </summary>
		public bool Exists(string sql)
		{
			using (IDataReader reader = GetReader(sql))
			{
				// True when the query yields at least one row; the using block disposes the reader
				// either way.
				return reader.Read();
			}
		}

		public virtual int Execute(string sql)
		{
			try
			{
				return GetCommand(sql).ExecuteNonQuery();
			}
			catch (Exception e)
			{
				// The exception is kept in ex for later inspection and then rethrown unchanged.
				ex = e;
				throw;
			}
		}

		public virtual int Execute(string format, params object[] args)
		{
			return Execute(string.Format(format, args));
		}

		/// <summary>
		/// 在一个事务中执行, 出错时回滚并抛出
		/// </summary>
		public int ExecuteTransaction(string sql)
		{
			DbTransaction transaction = Connection.BeginTransaction();
			try
			{
				DbCommand command = GetCommand(sql);
				command.Transaction = transaction;
				int rows = command.ExecuteNonQuery();
				transaction.Commit();
				return rows;
			}
			catch (Exception e)
			{
				ex = e;
				// Rollback runs before the rethrow, so a failed statement leaves no partial
				// changes from this transaction.
				transaction.Rollback();
				throw;
			}
		}
	}
}
