/*
 * Builds a BoxaConnection from settings in an ini file, using an OLE DB, ODBC or MySqlConnector
 * connection, and adds helpers that write SQL text by hand. The constructor loads the Main
 * section. Open regenerates the connection string and calls SetConnection to create the provider
 * object before opening, so these fields must be final before Open. Most other methods need an
 * open Connection. They turn readers into insert, delete, update or create-table scripts, turn
 * tab-separated text into inserts, and rewrite SQL for MariaDB, SQLite, SQL Server or Sybase by
 * string replacement. They also run stored procedures from command-like strings.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.Common;
using System.Text;
using System.Globalization;
using Boxa.Data;
using MySqlConnector;

namespace Jalmevik.Forest
{
	public class SQLDbConnection: BoxaConnection
	{
		/// <summary>
		/// Selects the provider family. "ODBC" gives an OdbcConnection, and any other value picks a
		/// class by DBMS. The ini key ConnectionType overwrites it on every load.
		/// </summary>
		public string ConnectionType="OLEDB";
		/// <summary>
		/// DBMS name, compared upper-cased everywhere, such as MARIADB, MYSQL, SQLITE, ASE or
		/// MSSQL. It decides the connection class, the adapter, the default port and every dialect
		/// switch below.
		/// </summary>
		public string DBMS = "";
		public string ServerName = "";
		public string ServerIP = "";
		public string ServerPort = "";
		public string Database = "";
		public string Logid = "";
		public string LogPass = "";
		public string DBParm = "";
		/// <summary>
		/// ExecuteProc, GetProcReader and get_billid set this when they fail, instead of throwing.
		/// </summary>
		public string Errmsg = "";
		public string iniFile = "";
		public string constr = "";
		/// <summary>
		/// Only GetProcReader uses this, as the ODBC command timeout.
		/// </summary>
		public int    cmdTimeOut = 120;
		/// <summary>
		/// Only the value "fenlavel" (any case) has an effect: SqlcaInitializtion then passes Logid
		/// and LogPass through base_function.SetCryption. The constructor loads the ini before a
		/// caller can set this field, so it only applies to a later SqlcaInitializtion or Open(ini,
		/// section).
		/// </summary>
		public string CryptType = "";

		/// <summary>
		/// Set to -1 when Open fails; nothing in this class resets it.
		/// </summary>
		public int status = 0;

		public SQLDbConnection()
		{
			// The path is NoName.ApplicationPath, a backslash, then NoName.ModuleFileName plus
			// ".ini". If the file is missing, every field keeps its initializer.
			iniFile = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
			SqlcaInitializtion(iniFile, "Main");
		}

		/// <summary>
		/// Errors from Close are swallowed because an exception escaping a finalizer would end the
		/// process.
		/// </summary>
		~SQLDbConnection()
		{
			try
			{
				Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// 初始化数据连接，ConnectionType
		/// </summary>
		public virtual void SetConnection()
		{
			// Only ODBC ignores DBMS. OLEDB and any unknown type both go to SetConnection(DBMS),
			// which can still produce a MySqlConnection.
			switch (ConnectionType)
			{
				case("ODBC"):
					Connection = new OdbcConnection();
					break;
				case("OLEDB"):
				    SetConnection(DBMS);
					break;
				default:
				    SetConnection(DBMS);
					break;
			}
		}
		
		public virtual void SetConnection(string as_dbms)
		{
			// SQLITE and ASE call virtual hooks that are empty in this class, so Connection keeps
			// its previous value unless a derived class sets it. Any other name, including MYSQL
			// and MSSQL, gets an OleDbConnection.
			switch (as_dbms.ToUpper())
			{
				case ("MARIADB"):
					SetMariaDBConnection();
					break;
				case ("SQLITE"):
					SetSQLiteConnection();
					break;
				case ("ASE"):
					SetSybaseASEConnection();
					break;
				default:
					Connection = new OleDbConnection();
					break;
			}
			// Set to 120*1000 = 120000 for every DBMS.
			CommandTimeout = 120*1000;
		}
		
		public virtual void SetSQLiteConnection()
		{
			
		}
		
		public virtual void SetMariaDBConnection()
		{
			Connection = new MySqlConnection();
		}
		
		public virtual void SetSybaseASEConnection()
		{
			
		}
		
		/// <summary>
		/// Mirrors SetConnection. Under OLEDB, DBMS may route to a virtual hook, and each hook here
		/// returns the base adapter; ODBC gets an OdbcDataAdapter. The as casts yield null when
		/// command is not the matching provider's command type.
		/// </summary>
		protected override DbDataAdapter GetAdapter(DbCommand command)
		{
			switch (ConnectionType.ToUpper())
			{
				case ("OLEDB"):
					switch (DBMS.ToUpper())
					{		
						case("SQLITE"):
							return GetSQLiteAdapter(command);
						case("ASE"):
							return GetSybaseAdapter(command);	
						case("MARIADB"):
							return GetMariaDBAdapter(command);									
						default:
							return new OleDbDataAdapter(command as OleDbCommand);
					}
				case ("ODBC"):
					return new OdbcDataAdapter(command as OdbcCommand);
				default:
					return base.GetAdapter(command);
			}
		}
		
		public virtual DbDataAdapter GetSQLiteAdapter(DbCommand command)
		{
			return base.GetAdapter(command);	
		}
		
		public virtual DbDataAdapter GetMariaDBAdapter(DbCommand command)
		{
			return base.GetAdapter(command);	
		}
		
		public virtual DbDataAdapter GetSybaseAdapter(DbCommand command)
		{
			return base.GetAdapter(command);	
		}
		
		/// <summary>
		/// Calls the base Open directly and skips the string generation and provider selection that
		/// Open() does, so ConnectionString and Connection must already be set.
		/// </summary>
		public virtual void Connect()
		{
			base.Open();
		}

		/// <summary>
		/// Builds the string from the current fields. Open("","") then rebuilds it from the same
		/// fields, because an empty path is never an existing file and so reloads nothing.
		/// </summary>
		public override void Open()
		{
			ConnectionString = GenerateConnectionString();
			Open("","");
		}

		/// <summary>
		/// connstr may be an ini path or a literal connection string; Open(path, section) chooses
		/// between them with File.Exists.
		/// </summary>
		public void Open(string connstr)
		{
			Open(connstr,"");
		}

		/// <summary>
		/// There are three cases. An existing file is loaded (an empty section means Main) and a
		/// string is generated from it. An empty path regenerates the string from the current
		/// fields. Any other text is used as the connection string itself.
		/// </summary>
		public void Open(string aIniFile,string section)
		{
			if (File.Exists(aIniFile) || aIniFile == "")
			{
				SqlcaInitializtion(aIniFile, section);
				ConnectionString = GenerateConnectionString();
			}
			else if (aIniFile != "")
				ConnectionString = aIniFile;
			// The provider object is created only here, after ConnectionString is final, so a
			// changed ConnectionType or DBMS takes effect on every Open.
			SetConnection();
		    try
		    {
                base.Open();
		    }
		    catch (Exception e)
		    {
		        // status becomes -1; the original exception survives only as text in the new
		        // message.
		        status = -1;
		        throw new Exception("数据库连接失败:"+e.Message);
		    }
		}

		/// <summary>
		/// Only OLEDB and ODBC produce text; any other ConnectionType returns "". Both variants
		/// pass the same eight fields in the same order: DBMS, server, database, login, password,
		/// DBParm, IP, port.
		/// </summary>
		public virtual string GenerateConnectionString()
		{
			string constr="";
			switch (ConnectionType.ToUpper())
			{
				case("OLEDB"):
					constr = base_function.GenarateOleDbConnectionString(DBMS, ServerName, Database , Logid, LogPass, DBParm, ServerIP, ServerPort);
					break;
				case("ODBC"):
					constr = base_function.GenarateConnectionString(DBMS, ServerName, Database , Logid, LogPass, DBParm, ServerIP, ServerPort);
					break;	
				
			}
			
			return constr;
		}

		public void SqlcaInitializtion(string iniFile)
		{
			SqlcaInitializtion(iniFile, "Main");
		}
		
		/// <summary>
		/// OptionCarry is built even when the path is missing, but no field changes unless the file
		/// exists. Server falls back to the ServerName key. A blank port gets a default from DBMS:
		/// for example, DBMS=MariaDB with no ServerPort gives 3306. An unknown DBMS leaves the port
		/// empty.
		/// </summary>
		public void SqlcaInitializtion(string aIniFile, string section)
		{

			OptionCarry option=new OptionCarry(aIniFile);
			if (File.Exists(aIniFile))
			{
				if (section == "")
				{
					section = "Main";
				}
				DBMS = option.GetString(section,"DBMS","");
				ServerName = option.GetString(section, "Server", option.GetString(section,"ServerName",""));
				Database = option.GetString(section, "Database", "wumis");
				Logid = option.GetString(section, "Logid", "sa");
				LogPass = option.GetString(section, "LogPass", "YOUR_PASSWORD");
				DBParm = option.GetString(section,"DBParm","");
				ServerIP = option.GetString(section,"ServerIP","");
				ServerPort = option.GetString(section,"ServerPort","");
				
				if (ServerPort == "")
				{
					switch (DBMS.ToUpper())
					{
						case("ASA"):
							ServerPort ="2638";
							break;
						case ("MYSQL"):
						case("MARIADB"):
							ServerPort ="3306";
							break;
						case ("MSS"):
						case ("MSSQL"):
						case ("SQLSERVER"):
							ServerPort = "1433";
							break;
						case ("SYBASE"):
						case("SYC"):
						case("ASE"):
							ServerPort = "5000";
							break;
						default:
							break;
					}	
				}
				
				// ConnectionType is read last and defaults to OLEDB, so loading an ini without
				// this key switches an ODBC instance back to OLEDB.
				ConnectionType = option.GetString(section, "ConnectionType", "OLEDB");
			    if (CryptType.ToLower() == "fenlavel")
			    {
			        Logid = base_function.SetCryption("", Logid, 2);
			        LogPass = base_function.SetCryption("", LogPass, 2);
			    }
			}
		}
		
		/// <summary>
		/// Returns the value that ExistsObject matches against the type column. That column is
		/// TABLE_TYPE in information_schema for MariaDB/MySQL, sqlite_master.type for SQLite, and
		/// sysobjects type 'U' otherwise.
		/// </summary>
		public virtual string GetTableTypeString()
		{
			switch(DBMS.ToUpper())
			{
				case("MARIADB"):
				case("MYSQL"):
					return "BASE TABLE";
				case("SQLITE"):
					return "table";
				default:
					return "U";
			}
		}
		
		public virtual bool DBObjectExists(string name)
		{
			// '%' is a LIKE wildcard, so an object of any type matches.
			return ExistsObject(name, "%");
		}
		
		public override bool ExistsObject(string name,string type)
		{
			return ExistsObject(name, type, "");
		}

		/// <summary>
		/// Builds one catalog query per DBMS and returns true when the first row's first column is
		/// non-null; no row gives false. MariaDB/MySQL limit the schema to Database. Other
		/// non-SQLite systems query &lt;db&gt;..sysobjects, using dbname or, when it is empty,
		/// Database. Name and type pass through ET, and type is matched with LIKE.
		/// </summary>
		public virtual bool ExistsObject(string name,string type,string dbname)
		{
			string sql = "";
			switch( DBMS.ToUpper())
			{
				case("MARIADB"):
				case("MYSQL"):
				    
				    sql = "SELECT TABLE_SCHEMA FROM information_schema.tables WHERE TABLE_NAME={0} and TABLE_SCHEMA='{3}' AND TABLE_TYPE like {1} {2}";
					sql = string.Format(sql,ET(name),ET(type), dbname == string.Empty ? " " : " and table_schema="+ET(dbname)+" ",Database);
					break;
				case("SQLITE"):
					sql = string.Format("select name from sqlite_master where type like {0} and name={1}",
					                    ET(type), ET(name));
					break;
 			    default:
					sql = string.Format("SELECT name FROM {2}..sysobjects WHERE NAME={0} AND TYPE like {1}", ET(name),ET(type), dbname==string.Empty ? Database : dbname);
					break;
			}

			// Errors from GetReader propagate. Only a close error is ignored, and the flag already
			// read is still returned.
			IDataReader reader = GetReader(sql);
			bool flag = false;
			if (reader.Read())
			{
				flag =!reader.IsDBNull(0);	  
			}
			try
			{
				reader.Close();
			}
			catch
			{
			}
			return flag;
		}
		
		public override bool ExistsTable(string name)
		{
			return ExistsObject(name, GetTableTypeString());
		}
		
		/// <summary>
		/// Turns one text value into a SQL literal based on a type name, compared lower-cased.
		/// Numeric and boolean names pass the text through unchanged. Every other name, listed or
		/// not, is escaped with base_function.EscapeSqlQuote and wrapped in quotes. Only an
		/// unquoted empty result becomes null: ("", "int") gives null, ("12.5", "system.decimal")
		/// gives 12.5, and ("", "system.string") gives ''.
		/// </summary>
		public static string DataGenerateSQL(string ls_data, string ls_colType)
		{
			switch (ls_colType.ToLower())
			{
				case("long"):
				case("decimal"):
				case("double"):
				case("money"):
				case("bit"):
				case("number"):
				case("numeric"):
				case("int"):
				case("signle"):
				case("short"):
				case("shortint"):
				case("ulong"):
				case("system.decimal"):
				case("system.int"):
				case("int16"):
				case("system.int16"):
				case("int32"):
				case("system.int32"):
				case("int64"):
				case("system.int64"):
				case("system.money"):
				case("float"):
				case("system.float"):
				case("system.double"):
				case("system.long"):
				case("system.ulong"):
				case("single"):
				case("system.single"):
				case("system.boolean"):
				case("boolean"):
				case("system.uint64"):
				case("uint64"):
				case("uint"):
				case("system.uint32"):
				case("uint32"):
					break;
				case("system.date"):
				case("date"):
				case("system.datetime"):
				case("datetime"):
				case ("char"):
				case ("varchar"):
				case ("text"):				
				case ("nchar"):
				case ("nvarchar"):
				default:
                    ls_data = "'" + base_function.EscapeSqlQuote(ls_data) + "'";
					break;
			}
			if (ls_data == "")
				ls_data = "null";
			return ls_data;
		}
		public string DataReaderToInsertSQL(IDataReader dr, string ls_tbname)
		{
			return DataReaderToInsertSQL(dr,ls_tbname,"");
		}
		
		public string DataReaderToInsertSQL(IDataReader dr, string ls_tbname,string as_option)
		{
			return DataReaderToInsertSQL(dr,ls_tbname,as_option,"");
		}
		
		public string DataReaderToInsertSQL(IDataReader dr, string ls_tbname,string as_option,string as_keys)
		{
			return DataReaderToInsertSQL(dr,ls_tbname,as_option,as_keys,"NO");
		}

		/// <summary>
		/// Reads dr to the end and returns one script with an insert per row. In UPDATE mode each
		/// insert is preceded by a delete keyed on keycolumn. keycolumn is wrapped in commas so
		/// names match whole: "corpid,code" becomes ",corpid,code,", which matches column code
		/// through ",code," but not codex. An empty table name returns "" before dr is read.
		/// </summary>
		public string DataReaderToInsertSQL(IDataReader dr, string tbname, string as_option, string keycolumn,string as_sqlite)
		{  
			string strb="";
			string strv="";
			string strt="";
			string values="";
			string ls_prepsql="";
			// The capacity is allocated up front because the script for the whole reader is built
			// in memory.
			StringBuilder sql = new StringBuilder(20480000);
			keycolumn = "," +keycolumn.Trim() + ",";
			if (tbname == "") return "";
			// For SQLite with UPDATE, "insert or replace" does the replacing, so the keys and the
			// delete step are cleared.
			if (as_option.ToUpper() == "UPDATE" && as_sqlite == "YES")
			{
				ls_prepsql = " or replace ";
				keycolumn = "";
				as_option = "";
			}
			while(dr.Read())
			{
				strb = "";
				strt = "";
				values ="";

				for(int i=0;i<dr.FieldCount;i++)
				{					
					// The lower-cased runtime type name, such as system.datetime, drives both the
					// formatting below and the quoting in DataGenerateSQL.
					string ls_col = dr.GetFieldType(i).ToString().ToLower();
					switch (ls_col)
					{
						case("system.datetime"):
						case("datetime"):
							strv =  dr.IsDBNull(i) ? "null":dr.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss");
							break;
						case("system.date"):
						case("date"):
							strv =  dr.IsDBNull(i) ? "null":dr.GetDateTime(i).ToString("yyyy-MM-dd");
							break;
						case("system.boolean"):
						case("boolean"):
							// A null boolean is written as 0, not null.
							strv = dr.IsDBNull(i)? "0":(dr.GetBoolean(i)?1:0).ToString();
							break;
						default:
							strv = dr.IsDBNull(i)? "null":dr[i].ToString();
							break;
					}
					// A value of any type whose text is exactly True or False becomes 1 or 0.
					if (strv == "True") strv = "1";
					if (strv == "False") strv= "0";
					// null stays an unquoted keyword. Dates get their quotes here, because their
					// type names fall into DataGenerateSQL's quoting branch.
					if (strv != "null") strv= DataGenerateSQL(strv, ls_col);
					// CR, LF and U+E813 are removed from every value, quoted or not, so each row's
					// statement stays on one line.
					strv = strv.Replace("\r","").Replace("\n","").Replace("\ue813","");
					strb += dr.GetName(i) + (i==dr.FieldCount-1?"":",");
					values += strv + (i==dr.FieldCount-1?"":",");
					if (keycolumn.ToLower().IndexOf("," + dr.GetName(i).ToLower().Trim()+",") >= 0)
					{
						// A null key is compared with "is null"; other keys reuse the finished
						// literal.
						strt += " and " + dr.GetName(i)+ (dr.IsDBNull(i) ? " is " : " = ")+ (dr.IsDBNull(i) ? "null" : strv);
					}
				}
				// When no key column matched, no delete is written and the row is only inserted.
				if (strt != "" && as_option.ToUpper() == "UPDATE")
					sql.Append("delete from ").Append(tbname).Append(" where 1=1 ").Append(strt).Append(";\n");
                sql.Append("insert").Append(ls_prepsql).Append(" into ").Append(tbname).Append("(" + strb).Append(") values(").Append(values).Append(");\n");
			}
			return sql.ToString();
		}
		
		public string DataReaderToDeleteAndInsertSQL(IDataReader dr, string tbname, string keycolumn)
		{
			return DataReaderToDeleteAndInsertSQL(dr,tbname,keycolumn,"NO");
		}
		
		public string DataReaderToDeleteAndInsertSQL(IDataReader dr, string tbname, string keycolumn,string as_sqlite)
		{
			// UPDATE turns on the delete before each insert; as_sqlite "YES" switches to insert or
			// replace instead.
			return DataReaderToInsertSQL(dr,tbname,"UPDATE",keycolumn,as_sqlite);
		}
		
		public string DataReaderToDeleteAndInsertSQLiteSQL(IDataReader dr, string tbname)
		{
			return DataReaderToDeleteAndInsertSQLiteSQL(dr,tbname,"");		
		}
		
		public string DataReaderToDeleteAndInsertSQLiteSQL(IDataReader dr, string tbname, string keycolumn)
		{
			// With an empty keycolumn and SQLite, rows become insert or replace with no delete.
			return DataReaderToDeleteAndInsertSQL(dr,tbname,keycolumn,"YES");		
		}
		
		public int DataReaderInsertToTable(IDataReader dr, string tbname)
		{
			return DataReaderInsertToTable(dr,tbname,DBMS);
		}
		
		public int DataReaderInsertToTable(IDataReader dr, string tbname,string as_dbms)
		{
			return DataReaderInsertToTable(dr,tbname,as_dbms,"");
		}
		
		public int DataReaderInsertToTable(IDataReader dr, string tbname,string as_dbms,string as_option)
		{
			return DataReaderInsertToTable(dr,tbname,as_dbms,as_option,"");
		}

		/// <summary>
		/// Executes the statements instead of returning text. Each row's statements run as one
		/// command inside a single transaction on Connection, which must already be open. A failing
		/// row rolls everything back, closes dr and throws with that row's SQL. On success the
		/// transaction is committed and the row count returned. A failed commit rolls back and
		/// returns -1. dr is closed on every one of these paths.
		/// </summary>
		public virtual int DataReaderInsertToTable(IDataReader dr, string tbname,string as_dbms,string as_option,string keycolumn)
		{
			StringBuilder sql = new StringBuilder(256);
			string ls_prepsql="";
			DbConnection idbConn=Connection;
			DbTransaction idbTran =idbConn.BeginTransaction();
			DbCommand command = idbConn.CreateCommand();
			command.Transaction = idbTran;
			command.CommandType = CommandType.Text;
			int i = 0;
			int rowcount = 0;
			string strt = "";
			// Tolerates null, unlike DataReaderToInsertSQL; the commas give whole-name matching.
			keycolumn = "," + (keycolumn ?? "").Trim() + ",";
			if (as_option.ToUpper() == "UPDATE") 
			{
				// Only SQLITE changes UPDATE mode: it uses insert or replace and clears as_option,
				// so no delete is sent. Every other DBMS deletes by key and then inserts.
				switch (as_dbms.ToUpper())
				{
					case ("SQLITE"):
						ls_prepsql = " or replace ";
						as_option = "";
						break;					
					default:
						break;
				}
			}
			
			while(dr.Read())
			{
				sql.Length = 0;
				string ls_columns="";
				string ls_values="";
				string ls_col="";
				strt = "";
				i=0;
				
				while (i < dr.FieldCount)
				{
					// Column names are lower-cased here, unlike in the script builder.
					ls_columns +=dr.GetName(i).ToLower();
					string values = "";
					ls_col = dr.GetFieldType(i).ToString().ToLower();
					switch (ls_col)
					{
						case("system.datetime"):
						case("datetime"):
							values =  dr.IsDBNull(i) ? "null":dr.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss");
							break;
						case("system.date"):
						case("date"):
							values =  dr.IsDBNull(i) ? "null":dr.GetDateTime(i).ToString("yyyy-MM-dd");
							break;
						case("system.boolean"):
						case("boolean"):
							values = dr.IsDBNull(i)? "0":(dr.GetBoolean(i)?1:0).ToString();
							break;
						default:
							values =dr.IsDBNull(i)? "null":dr[i].ToString();
							break;
					}
					if (values == "True") values = "1";
					if (values == "False") values= "0";
					// U+E813 is removed before quoting and line breaks are kept, which differs
					// from DataReaderToInsertSQL.
					values = values.Replace("\ue813","");
					if (values != "null") values = DataGenerateSQL(values, ls_col);
					ls_columns += (i==dr.FieldCount-1?"":",");
					ls_values +=  values + (i==dr.FieldCount-1?"":",");
					if (keycolumn.ToLower().IndexOf("," + dr.GetName(i).ToLower().Trim()+",") >= 0)
					{
						strt += " and " + dr.GetName(i)+ (dr.IsDBNull(i) ? " is " : " = ")+ (dr.IsDBNull(i) ? "null" : values);
					}
					i++;
				}
				if (strt != "" && as_option.ToUpper() == "UPDATE")
					sql.Append("delete from ").Append(tbname).Append(" where 1=1 ").Append(strt).Append(";\n");
                sql.Append("insert").Append(ls_prepsql).Append(" into ").Append(tbname).Append('(').Append(ls_columns).Append(") ").Append(" values(").Append(ls_values).Append(");\n");
                // The delete and the insert go out together as one command text, separated by a
                // semicolon and newline.
                command.CommandText = sql.ToString();
				try
				{
				    command.ExecuteNonQuery();
				}
				catch
				{
					idbTran.Rollback();
					dr.Close();
				    throw new Exception("语法错误:"+sql.ToString());
				}
				rowcount++;
			}
			try
			{
                idbTran.Commit();
				return rowcount;
			}
			catch
			{
				idbTran.Rollback();
				return -1;
			}
			finally
			{
				try
				{
					dr.Close();
				}
				catch
				{
				}
			}
		}
		
		public virtual int DataReaderDeleteAndInsertToTable(IDataReader dr, string tbname, string as_keys)
		{
			return DataReaderDeleteAndInsertToTable(dr,tbname,as_keys,DBMS);
		}
		
		public virtual int DataReaderDeleteAndInsertToTable(IDataReader dr, string tbname, string as_keys,string as_dbms)
		{
			// as_keys names the delete key; with an empty list only inserts run.
			return DataReaderInsertToTable(dr, tbname,as_dbms,"UPDATE", as_keys);
		}
		
		public virtual int DataReaderInsertToSQLiteTable(IDataReader dr, string tbname)
		{
			// SQLITE with UPDATE means insert or replace, so no key list is needed.
			return DataReaderInsertToTable(dr,tbname,"SQLITE","UPDATE");
		}
		
		/// <summary>
		/// Non-key columns become the SET list and key columns the WHERE conditions. If any row
		/// produces no SET part or no WHERE part, the whole result is "", including rows already
		/// built. Example: key "id" and a row with id 5 of type Int32 gives a where clause of
		/// "where 1=1 and id = 5".
		/// </summary>
		public string DataReaderToUpdateSQL(IDataReader dr, string tbname, string keycolumn)
		{
			string strc="";
			string strt="";
			string strv="";
			StringBuilder sql = new StringBuilder(20480000);
			
			keycolumn = "," + keycolumn.Trim().ToLower()+",";
			if (tbname == "") return "";
			while(dr.Read())
			{
				strc = "";
				strt = "";
				for(int i=0;i<dr.FieldCount;i++)
				{
					string ls_colType = dr.GetFieldType(i).ToString();
					if (dr.IsDBNull(i))
						strv = "null";
					else
						strv = dr[i].ToString();
					if (keycolumn.IndexOf("," + dr.GetName(i).ToLower().Trim()+",")<0)
					{
						strc += dr.GetName(i) + " = " + (strv == "null"?"null":DataGenerateSQL(strv, ls_colType)) + ",";
					}
					else
					{
						strt += " and " + dr.GetName(i)+ (dr.IsDBNull(i) ? " is " : " = ")+ (dr.IsDBNull(i) ? "null" : DataGenerateSQL(strv, ls_colType));	
					}
				}
				if ((strc == "") || (strt == ""))
					return "";
				// The Substring drops the trailing comma of the SET list.
				sql.Append("update ").Append(tbname).Append(" set ").Append(strc.Substring(0,strc.Length-1)).Append(" where 1=1 ").Append(strt).Append(";\r\n");
			}
			return sql.ToString();
		}
		
		public virtual string FormatSQLSyntax(string ls_sql)
		{
			return FormatSQLSyntax(ls_sql,DBMS);
		}

		public virtual string FormatSQLSyntax(string ls_sql,string as_dbms)
		{
			// DBMS is upper-cased, so MariaDB, MySQL and SQLite reach their converters. Every
			// other DBMS gets the text back unchanged; the SQL Server and Sybase converters are
			// not called from here.
			switch (as_dbms.ToUpper())
			{
				case("MARIADB"):
				case("MariaDB"):
				case("MYSQL"):
					return FormatMariaDBSQLSyntax(ls_sql);					
				case("SQLITE"):
				case("SQLite"):
					return FormatSQLiteSQLSyntax(ls_sql);
				default:
					break;
			}


			return ls_sql;
		}
		
		public virtual string FormatSQLiteSQLSyntax(string ls_sql)
		{
			// getdate() is replaced by a quoted literal of the local time when the text is
			// converted, formatted yyyy-MM-dd HH:mm:ss,fff, so the value is fixed then rather than
			// evaluated by the database.
			ls_sql = ls_sql.Replace("getdate()","'"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")+"'");
			ls_sql = ls_sql.Replace("GETDATE()","'"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")+"'");
			ls_sql = ls_sql.Replace("identity","AUTO_INCREMENT");
		    ls_sql = ls_sql.Replace("sum(","total(");
			return ls_sql;			
		}

		public virtual string FormatSQLServerSQLSyntax(string ls_sql)
		{			
			// Maps Sybase and MySQL spellings to SQL Server ones. WITH ENCRYPTION is inserted
			// before an "as" that stands alone between CRLFs, as in a procedure header.
			ls_sql = ls_sql.Replace("@@sqlstatus", "@@fetch_status");
			ls_sql = ls_sql.Replace("charlength", "datalength");
			ls_sql = ls_sql.Replace("now()","getdate()");
			ls_sql = ls_sql.Replace("ifnull(", "isnull(");	
			ls_sql = ls_sql.Replace("@@SQLSTATUS", "@@FETCH_STATUS");
			ls_sql = ls_sql.Replace("deallocate cursor","deallocate");
			ls_sql = ls_sql.Replace("deallocate  cursor","deallocate");
			ls_sql = ls_sql.Replace("\r\nas\r\n","\r\nWITH ENCRYPTION\r\nas\r\n");
			
			return ls_sql;
		}

		public virtual string FormatSybaseSQLSyntax(string ls_sql)
		{
			// The reverse mapping, for Sybase: @@fetch_status becomes @@sqlstatus, and now() and
			// ifnull( become their T-SQL forms.
			ls_sql = ls_sql.Replace("@@fetch_status","@@sqlstatus");
			ls_sql = ls_sql.Replace("now()","getdate()");
			ls_sql = ls_sql.Replace("ifnull(", "isnull(");
			return ls_sql;
		}

		/// <summary>
		/// Rewrites a T-SQL style statement for MariaDB by plain text replacement. A text
		/// containing lower-case "union all" is split there, each branch is converted recursively,
		/// and the branches are rejoined with CRLF union all CRLF. Otherwise the text is
		/// lower-cased outside quotes, dateadd calls become date_add, T-SQL types and functions are
		/// swapped, and + concatenations that involve a quoted literal become concat(...).
		/// </summary>
		public virtual string FormatMariaDBSQLSyntax(string ls_sql)
		{
			string ls_select="";
			string[] split1 = new string[] {"union all"};
			string[] res1 = ls_sql.Split(split1, StringSplitOptions.None);
			if (res1.Length>1)
			{
				for (int j=0;j<res1.Length;j++)
				{
					ls_select += FormatMariaDBSQLSyntax(res1[j])+(j==res1.Length-1 ?"":"\r\nunion all\r\n");
				}
				return ls_select;
			}

			string[] split = new string[] {" as "};
			string[] res=null;
			
			string colstate="",opertor="";
			int start=0,length=ls_select.Length;
			string value="";
			string ls_tmp="";
			
			//判断dateadd函数
			//小写只用于引号外的关键字与名称, 文本值保持原样
			res = ls_sql.Trim().Split('\'');
			for (int i=0;i<res.Length;i+=2)
				res[i] = res[i].ToLower();
			ls_sql = string.Join("'", res);
			res = ls_sql.Split(split, StringSplitOptions.None); 
			
			// Each pass rewrites the last remaining dateadd(, which for nested calls is the
			// innermost one. The replacement text says date_add, so the loop ends once no dateadd(
			// is left.
			while ((start=ls_sql.LastIndexOf("dateadd("))>=0)
			{
				length = ls_sql.Length;
				colstate= ls_sql.Substring(start,length-start)+"    ";
				// The count from base_function.gf_posdegree sets how many closing parentheses are
				// stepped over before the call text ls_tmp is cut at start1 + 2. If start1 is
				// still 0, the whole tail is taken.
				int count=base_function.gf_posdegree(colstate,"(");
				start = colstate.Length;
				value="";
				int start1=0;
				for (int i=1;i<=count;i++)
				{
					if (i!=count)
					{
						start = colstate.IndexOf(")",start1+1);
						start1 = start;
					}
					else
					{
						ls_tmp = colstate.Substring(0,start1 == 0 ? colstate.Length : start1 + 2);
					}
				}
				// Example: for ls_tmp "dateadd(dd,1,getdate()) " the comma split gives
				// [dateadd(dd, 1, getdate()) ]. The unit dd becomes day, the amount is 1, and the
				// date part loses its last character, giving date_add(getdate(), INTERVAL 1 day).
				// Pieces from index 2 on are joined without commas, and units other than dd stay
				// as written.
				res = ls_tmp.Split(new Char[] { ',' });
				opertor = res[0].Replace("dateadd(","");
				value = string.Empty;
				for (int i = 2; i < res.Length; i++)
				{
					value+=res[i];
				}
				value = value.Trim();
				switch (opertor)
				{
					case ("dd"):
						opertor = "day";
						break;
				}
				value =  "date_add("+value.Substring(0, value.Length-1) + 
						", INTERVAL " + res[1] + " "+ opertor + ")";
				ls_sql = ls_sql.Replace(ls_tmp.Trim(),value);
			}
			
			// The loop runs until no "numeric(18, " with a space is left, so the identity rewrite
			// below matches whatever the original spacing was.
			while (ls_sql.IndexOf("numeric(18, ")>=0) 
				ls_sql = ls_sql.Replace("numeric(18, ","numeric(18,");
			ls_sql = ls_sql.Replace("numeric(18,0) identity", "int identity");
			ls_sql = ls_sql.Replace("getdate()", "now()");
			// Order matters here. numeric(18,0) identity becomes int identity before identity
			// itself becomes AUTO_INCREMENT. getdate() becomes now() before the "datetime default
			// now()" clauses are stripped.
			ls_sql = ls_sql.Replace("identity", "AUTO_INCREMENT");
			ls_sql = ls_sql.Replace("isnull(", "ifnull(");	
			ls_sql = ls_sql.Replace("nd numeric(18,0)", "nd int");
			
			while ( ls_sql.IndexOf("datetime  ")>=0) 
				ls_sql = ls_sql.Replace("datetime  ","datetime ");
			
			while ( ls_sql.IndexOf("default  ")>=0) 
				ls_sql = ls_sql.Replace("default  ","default ");
			
			ls_sql = ls_sql.Replace("datetime default now()","datetime");
			ls_sql = ls_sql.Replace("datetime not null default now()","datetime null");
			ls_sql = ls_sql.Replace(" money "," numeric(12,2)");
			ls_sql = ls_sql.Replace("sysobjects", "information_schema.tables");
			
			ls_sql = ls_sql.Replace("name='information_schema.tables'", "TABLE_NAME='tables'");
			// convert(char(10),x,102) becomes date_format(x,'%Y-%m-%d'), and
			// convert(char(8),x,108) becomes date_format(x,'%H:%i:%s'). The style suffix and the
			// prefix are replaced independently.
			ls_sql = ls_sql.Replace(",102)",",'%Y-%m-%d')");
			ls_sql = ls_sql.Replace("convert(char(10),", "date_format(");
			ls_sql = ls_sql.Replace(",108)",",'%H:%i:%s')");
			ls_sql = ls_sql.Replace("convert(char(8),", "date_format(");
			
			// Splitting on " as " isolates each select-list expression before its alias. Example:
			// select a + '-' + b as name from t gives [select a + '-' + b, name from t]. With the
			// spaces around + removed, the first piece contains '+ and becomes select
			// concat(a,'-',b), so the result is select concat(a,'-',b)  as name from t.
			res = ls_sql.Split(split, StringSplitOptions.None); 
			if (res.Length>1)
			{		
				for (int i=0;i<res.Length;i++)
				{
					string ls_part = res[i];
					if (ls_part.IndexOf("+")<0)
					{
						ls_select += ls_part + (i==res.Length-1 ?"":" as ");
					}
					else
					{
						//转化+符号
						ls_tmp = ls_part;
						while(ls_tmp.IndexOf(" +")>=0 || ls_tmp.IndexOf("+ ")>=0)
						{
							ls_tmp = ls_tmp.Replace(" +","+");
							ls_tmp = ls_tmp.Replace("+ ", "+");
						}
						// A piece that contains + but has no quote next to it, such as a+b, is
						// kept as written, so + stays arithmetic.
						if (ls_tmp.IndexOf("+'")<0 && ls_tmp.IndexOf("'+")<0)
						{
							ls_select += ls_part + " as ";
						}
						else
						{
							if (ls_tmp.StartsWith("select"))
							{
								ls_select += "select ";
								ls_tmp = ls_tmp.Substring(6);
							} 
							ls_tmp = ls_tmp.Replace("\r\n","");
							ls_tmp = ls_tmp.Trim();
							ls_tmp = ls_tmp.Replace("'+", "',");
							ls_tmp = ls_tmp.Replace("+'", ",'");
							ls_select += "concat("+ls_tmp+") "+(i==res.Length-1 ?"":" as ");
						}
					}
				}
			}
			else
				ls_select = ls_sql;
			//去除 dateadd 函数
			start=ls_select.LastIndexOf("dateadd(");
			// The same dateadd and keyword rewrites run again over the reassembled ls_select,
			// which is the value returned.
			while (start>=0)
			{
				length = ls_select.Length;
				colstate= ls_select.Substring(start,length-start)+"    ";
				int count=base_function.gf_posdegree(colstate,"(");
				start = colstate.Length;
				value="";
				int start1=0;
				for (int i=1;i<=count;i++)
				{
					if (i!=count)
					{
						start = colstate.IndexOf(")",start1+1);
						start1 = start;
					}
					else
					{
						ls_tmp = colstate.Substring(0,start1 == 0 ? colstate.Length : start1 + 2);
					}
				}
				res = ls_tmp.Split(new Char[] { ',' });
				opertor = res[0].Replace("dateadd(","");
				value = string.Empty;
				for (int i = 2; i < res.Length; i++)
				{
					value+=res[i];
				}
				value = value.Trim();
				switch (opertor)
				{
					case ("dd"):
						opertor = "day";
						break;
				}
				value =  "date_add("+value.Substring(0, value.Length-1) + 
						", INTERVAL " + res[1] + " "+ opertor + ")";
				ls_select = ls_select.Replace(ls_tmp.Trim(),value);
				start=ls_select.LastIndexOf("dateadd(");
			}
			
			while (ls_select.IndexOf("numeric(18, ")>=0) 
				ls_select = ls_select.Replace("numeric(18, ","numeric(18,");
			ls_select = ls_select.Replace("numeric(18,0) identity", "int identity");
			ls_select = ls_select.Replace("getdate()", "now()");
			ls_select = ls_select.Replace("identity", "AUTO_INCREMENT");
			ls_select = ls_select.Replace("isnull(", "ifnull(");	
			ls_select = ls_select.Replace("nd numeric(18,0)", "nd int");
			
			while ( ls_select.IndexOf("datetime  ")>=0) 
				ls_select = ls_select.Replace("datetime  ","datetime ");
			
			while ( ls_select.IndexOf("default  ")>=0) 
				ls_select = ls_select.Replace("default  ","default ");
			
			ls_select = ls_select.Replace("datetime default now()","datetime");
			ls_select = ls_select.Replace("datetime not null default now()","datetime null");
			ls_select = ls_select.Replace(" money "," numeric(12,2)");
			ls_select = ls_select.Replace("sysobjects", "information_schema.tables");
			
			ls_select = ls_select.Replace("name='information_schema.tables'", "TABLE_NAME='tables'");
			ls_select = ls_select.Replace(",102)",",'%Y-%m-%d')");
			ls_select = ls_select.Replace("convert(char(10),", "date_format(");
			ls_select = ls_select.Replace(",108)",",'%H:%i:%s')");
			ls_select = ls_select.Replace("convert(char(8),", "date_format(");
			
			return ls_select;
		}
		
		/// <summary>
		/// Converts a T-SQL procedure script to MariaDB through an ordered chain of replacements.
		/// Each step relies on text left by earlier ones, so reordering changes the output. go
		/// separators become semicolons, the transaction commands get MariaDB forms, raiserror
		/// becomes signal sqlstate 'ZG001', and @ and # markers are stripped from names.
		/// </summary>
		public virtual string ConvertProcedureSyntaxToMariaDB (string ls_sql)
		{
			ls_sql = ls_sql.Replace("drop procedure ", "drop procedure if exists ");
			ls_sql = ls_sql.Replace("\r\ngo\r\n",";\r\n");
			ls_sql = ls_sql.Replace("\ngo\n",";\n");
			while (ls_sql.IndexOf("\t\traiserror ")>=0)
				ls_sql = ls_sql.Replace("\t\traiserror ","\traiserror ");
			ls_sql = ls_sql.Replace("\r\nbegin\r\n\traiserror ", " then\r\n\traiserror ");
			ls_sql = ls_sql.Replace("\r\nbegin\r\n\t\traiserror ", " then\r\n\t\traiserror ");
			ls_sql = ls_sql.Replace("\r\ncreate procedure",";\r\ncreate procedure");
			ls_sql = ls_sql.Replace("begin transaction", "start transaction;");
			ls_sql = ls_sql.Replace("rollback transaction", "rollback;");
			ls_sql = ls_sql.Replace("\r\ncommit\r\n","\r\ncommit;\r\n");
			ls_sql = ls_sql.Replace("\r\nreturn ",";\r\nreturn ");
			ls_sql = ls_sql.Replace("\r\n\treturn ",";\r\n\treturn ");
			ls_sql = ls_sql.Replace("\r\n\t\treturn ",";\r\n\t\treturn ");
			
			
			// declare @ becomes declare as before every @ is dropped, and @@error becomes _err
			// first so it is not reduced to error. A later step collapses a doubled asas back to
			// as.
			ls_sql = ls_sql.Replace("declare @", "declare as");
			ls_sql = ls_sql.Replace("@@error", "_err");	
			ls_sql = ls_sql.Replace("@", "");
			// Temp tables gain TEMPORARY and if not exists before the # prefix is removed from all
			// names.
			ls_sql = ls_sql.Replace("create table #", "create TEMPORARY table if not exists #");
			ls_sql = ls_sql.Replace("#", "");
			ls_sql = ls_sql.Replace("nonclustered", "");
			
			ls_sql = ls_sql.Replace("create  index", "create index");
			ls_sql = ls_sql.Replace(")\r\ncreate index",");\r\ncreate index");
			ls_sql = ls_sql.Replace(")\ncreate index",");\ncreate index");
			ls_sql = ls_sql.Replace("declare asas", "declare as");
			ls_sql = ls_sql.Replace("--", "-- ");
			
			ls_sql = ls_sql.Replace("\r\nif ",";\r\nif ");
			ls_sql = ls_sql.Replace(")\r\nif",");\r\nif");
			ls_sql = ls_sql.Replace("\r\nas\r\n","\r\nbegin\r\n");
			ls_sql = ls_sql.Replace("if _err<>0\r\nbegin","if _err<>0 then");
			ls_sql = ls_sql.Replace("\r\nend\r\n","\r\nend if;\r\n");
			
			ls_sql = ls_sql.Replace("\r\ndeclare",";\r\ndeclare");
			// After the last declare as line, when a line break follows it, a fixed block is
			// spliced in. It declares _row, _err and _count and adds a continue handler that sets
			// _err=1 on SQL exceptions, warnings or not found; the rewritten "if _err<>0" checks
			// read that flag.
			int start=ls_sql.LastIndexOf("declare as");
			if (start >= 0)
			{
				start = ls_sql.IndexOf("\r\n",start);
				string tmp=ls_sql.Substring(0,start);
				if (start > 0)
					ls_sql = tmp + "\r\ndeclare _row,_err,_count int default 0;\r\nDECLARE CONTINUE  HANDLER FOR SQLEXCEPTION,SQLWARNING,NOT FOUND set _err=1;\r\n" + ls_sql.Substring(start);
			}
			ls_sql = ls_sql.Replace("raiserror 50000 '","signal sqlstate 'ZG001' set mysql_errno=1234,message_text='");
			// Every "return " becomes a signal with message_text 'aaa', followed by the original
			// return commented out.
			ls_sql = ls_sql.Replace("return ","\tsignal sqlstate 'ZG001' set mysql_errno=1234,message_text='aaa';\r\n-- return ");
			ls_sql = ls_sql.Replace("\r\nif _err<>0",";\r\nif _err<>0");
			ls_sql = ls_sql.Replace(";;",";");
			ls_sql = ls_sql.Replace(";\r\n;",";\r\n");
			ls_sql = ls_sql.Replace(")\r\ndeclare _row", ");\r\ndeclare _row");
			ls_sql = ls_sql.Replace("if exists(select 1 from information_schema","-- if exists(select 1 from information_schema");	
			// The whole script gets a -- prefix, which comments out its first line, and ends with
			// end;. A leading create TEMPORARY is then restored by removing that prefix.
			ls_sql = "-- "+ls_sql+"\r\nend;\r\n";
			ls_sql = ls_sql.Replace("-- create TEMPORARY","create TEMPORARY");
			ls_sql = ls_sql.Replace("then;\r\n","then\r\n");
			ls_sql = ls_sql.Replace("begin;\r\n","begin\r\n");
			
			return ls_sql;
		}
		public virtual string GenerateIdentityString(string tbname)
		{
			return GenerateIdentityString(DBMS,tbname);
		}
		
		public virtual string GenerateIdentityString(string dbtype,string tbname)
		{
			string ls_do="";
			// Any unknown dbtype, like the SQL Server names, gets select @@IDENTITY.
			switch (dbtype.ToUpper())
			{
				case("SQLITE"):
					ls_do = "select last_insert_rowid();";
					break;
				case("MARIADB"):
				case("MYSQL"):
					ls_do = "select LAST_INSERT_ID(); ";
					break;
				case("MSS"):
				case("MSSQL"):
				case("SQLSERVER"):
				default:
					ls_do = "select  @@IDENTITY;";
					break;
			}			
			return ls_do;
		}

		public string DataReaderToTableCreateSQL(IDataReader dr,string as_tbname)
		{
			return DataReaderToTableCreateSQL(dr,as_tbname,"");
		}
		
		/// <summary>
		/// Builds a create table statement from dr's schema only; no rows are read. as_keys names a
		/// single column, compared case-insensitively, and an empty as_keys makes the first column
		/// the key. Example: a first column id of type Int32 gives "id int null  primary key ,",
		/// which the two replacements turn into "id int primary key not null ,".
		/// </summary>
		public string DataReaderToTableCreateSQL(IDataReader dr,string as_tbname, string as_keys)
		{
			string ls_col="";
			string ls_colType = "";
			string ls_do="";
			string ls_key="";
			for (int i=0;i<dr.FieldCount;i++)
			{
				ls_key = "";
				ls_col =  dr.GetName(i);
				ls_colType = dr.GetFieldType(i).ToString();
				if (as_keys == "" && i==0)
				{
					ls_key = " primary key ";
				}
				else
				{
					if (as_keys.ToLower() == ls_col.ToLower())
					   ls_key = " primary key ";						
				}

				ls_do += string.Format("{0} {1} {2}{3}\r\n", 
				                            ls_col, GenerateColumnTypeSQL(ls_colType), ls_key, i == dr.FieldCount-1 ? "":",");
			}
			// The table name is upper-cased.
			ls_do = "create table "+ as_tbname.ToUpper() + "(\r\n" + ls_do + ");";
			ls_do = ls_do.Replace("null  primary key","null primary key");
			ls_do = ls_do.Replace("null primary key","primary key not null");
			return ls_do;
		}
		
		/// <summary>
		/// Maps a .NET type name, compared lower-cased, to a nullable column type. Booleans become
		/// int. Unlisted names, such as system.string or system.int64, fall to varchar(50) null.
		/// </summary>
		public string GenerateColumnTypeSQL(string as_colType)
		{			
			string ls_colType="";
			switch (as_colType.ToLower())
			{
				case("system.int32"):
				case("int32"):
				case("int"):
				case("int64"):
				case("system.boolean"):
				case("boolean"):
				case("bool"):
					ls_colType = "int null";
					break;
				case("system.decimal"):
				case("decimal"):
				case("system.numeric"):
				case("numeric"):
					ls_colType = "numeric(12,4) null";
					break;					    
				case("system.date"):
				case("date"):
				case("system.datetime"):
				case("datetime"):
					ls_colType = "datetime null";
					break;					
				default:
					ls_colType = "varchar(50) null";
					break;
			}

			return ls_colType;
		}
		
		
		public string TextGenerateSQL(string atext, string tbname)
		{
			return TextGenerateSQL(atext, tbname, "insert");
		}
		
		public string TextGenerateSQL(string atext, string tbname, string as_type)
		{
			return TextGenerateSQL(atext, tbname, as_type, "");
		}
		
		/// <summary>
		/// The first line of atext holds tab-separated column names and each later line holds
		/// tab-separated values. A where 1&lt;&gt;1 query on those columns returns no rows but
		/// reports each column's type, which decides quoting. Example: a header code\tprice with
		/// price of type decimal and the row A1\t3.5 writes 3.5 unquoted, while the code cell is
		/// escaped and quoted. In update mode each row is preceded by a delete keyed on the as_key
		/// columns.
		/// </summary>
		public string TextGenerateSQL(string atext, string tbname, string as_type, string as_key)
		{
			string ls_sql = "";
			
			string[] lines = atext.Split('\n');
			IDataReader dr = null;
			StringBuilder sb = new StringBuilder();
			as_type = as_type.ToLower();
			as_key = "," + as_key.ToLower() + ",";
			// A table named provider is written as shop_provider, both in the probe query and in
			// the generated statements.
			if (tbname.ToLower() == "provider")
				tbname = "shop_provider";
			if (lines.Length > 0)
			{
				ls_sql = lines[0].Replace("\t",",");
				ls_sql = "select "+ ls_sql  + " from "+ tbname + " where 1<>1";
				dr = GetReader(ls_sql);
				string ls_update = "";
				// Starts at 1 to skip the header line; empty lines are skipped below.
				for (int i=1;i<lines.Length;i++)
				{
					if (as_type.ToLower() == "update")
					{
						ls_update = "";
					}
					if (lines[i]==string.Empty)
					{
						continue;						
					}
				    string[] values = lines[i].Split('\t');					
				    ls_sql = "values(";  
					for (int j=0;j<values.Length;j++)
				    {					    
					    // Cells beyond the probed column count are ignored.
					    if (j >= dr.FieldCount)
						    continue;						
					    switch (dr.GetFieldType(j).ToString().ToLower())
					    {
						    case("decimal"):
						    case("system.decimal"):
						    case("int"):
						    case("system.int"):
						    case("int16"):
						    case("system.int16"):
						    case("int32"):
						    case("system.int32"):
						    case("int64"):
						    case("system.int64"):
						    case("money"):
						    case("system.money"):
						    case("float"):
						    case("system.float"):
						    case("double"):
						    case("system.double"):
						    case("long"):
						    case("system.long"):
						    case("ulong"):
						    case("system.ulong"):
						    case("single"):
						    case("system.single"):					    
						    case("bit"):
						    	// An empty numeric cell becomes null, and a key condition on it
						    	// uses is null.
						    	if (values[j] != string.Empty && values[j] != null)
						        	ls_sql +=  NumericTextToSQL(values[j]);
							    else 
								    ls_sql +=  "null";
						    	
					        	if (as_type == "update" && as_key.IndexOf("," + dr.GetName(j).ToLower() + ",") >= 0)
						    	{
						        	if (values[j] == string.Empty || values[j] == null )
						        	{
						        		ls_update += " and "+dr.GetName(j)+" is null";
						        	}
							    	else
							    	{
									ls_update += " and "+dr.GetName(j)+" = " + NumericTextToSQL(values[j]);
							    	}
						    	}
						    	break;
						    default:
							    ls_sql += "'" + base_function.EscapeSqlQuote(values[j]) + "'";
						    	if (as_type == "update" && as_key.IndexOf("," + dr.GetName(j).ToLower() + ",") >= 0)//as_key = corpid,depart,code	
						    	{
							    	ls_update += " and "+dr.GetName(j)+" = '" + base_function.EscapeSqlQuote(values[j])+ "'";
						    	}
						    	break;
					    }
					    if (j < dr.FieldCount-1)
					    {
						    ls_sql += ",";
					    }					
				    }
				    
				    ls_sql = ls_sql+")\r\n";
				    ls_sql = "insert into "+tbname+"("+lines[0].Replace("\t",",")+") "+ls_sql+"\r\n";
					//没有主键条件时不删除, 以免清空整个表
					if (as_type == "update" && ls_update != "")
					{
						sb.Append("delete from "+tbname+" where 1=1 "+ls_update+"\r\n");
					}
					sb.Append(ls_sql);
			    }    
			}
			dr.Close();
			return sb.ToString();
		}		

		/// <summary>
		/// Text that parses as a decimal under NumberStyles.Float in the invariant culture is
		/// returned verbatim, such as 12.5 or -1e3. Anything else, such as 12,5, is escaped and
		/// quoted so it is still a valid literal.
		/// </summary>
		private static string NumericTextToSQL(string value)
		{
			decimal number;
			if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return value;
			return "'" + base_function.EscapeSqlQuote(value) + "'";
		}

		public string GetQuickSerach(string window_name, string QuickSearch)
		{

			// The xxxxxxxx marker is turned back into a semicolon. Only w_datum_batch_client
			// searches batch_client; every other window searches commodity.
			QuickSearch = QuickSearch.Replace("xxxxxxxx", ";");
			switch (window_name)
			{
				case("w_datum_batch_client"):
					return GetQuickQueryString("batch_client", QuickSearch);
				default:
					return GetQuickQueryString("commodity", QuickSearch);
			}
		}
		
		
		/// <summary>
		/// Returns a WHERE fragment starting with "and" for the first lookup that finds a row. The
		/// order is exact code, exact barcode, exact uncode, provider code, barcode prefix, code
		/// prefix, barcode substring, spell substring, then name substring. An empty as_data gives
		/// "" (no filter) and batch_client always gives "and 1=1". If nothing is found, or the item
		/// is unknown, the result is "and 1&lt;&gt;1", which matches no row.
		/// </summary>
		public string GetQuickQueryString(string as_item, string as_data)
		{
			string ls_sql = "";
			IDataReader dr =null;
			
			bool lb_result = false;
			string ls_qs = "";
			if (as_data == "")
				return ls_qs;
			switch (as_item)
			{
				case("commodity"):
					
					string[] ll_itmsplit = new string[]{"<splitstring>"};
					// as_data may carry a corpid prefix in the form corp<splitstring>text, and a
					// blank corp part adds no corpid filter. Example: 01<splitstring>6901 searches
					// for 6901 within corpid 01.
					string[] ll_split = as_data.Split(ll_itmsplit, StringSplitOptions.None);
					string ls_corpid="";
					if (ll_split.Length >1)
					{
						if (ll_split[0].Trim() != "")
							ls_corpid = " and corpid='"+base_function.EscapeSqlQuote(ll_split[0])+"' ";
						as_data = ll_split[1];
					}
					as_data = base_function.EscapeSqlQuote(as_data);
					//精确查找代码
					ls_sql = string.Format("select code from commodity where code='{0}' {1}",
					                       as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and commodity.code='{0}' {1} ", as_data,ls_corpid);

					//查找条码
					ls_sql = string.Format("select code from comm_barcode where barcode='{0}' {1}", as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and exists(select 1 from comm_barcode \r\n                    where comm_barcode.barcode='{0}' {1} and comm_barcode.code=commodity.code) ", as_data,ls_corpid);
					
					//查找厂商货号
					ls_sql = string.Format("select code from comm_uncode where uncode='{0}' {1}", as_data,ls_corpid);
					// comm_uncode and provider are queried only when ExistsTable finds them.
					if (ExistsTable("comm_uncode"))
					{
						dr = GetReader(ls_sql);
						lb_result = dr.Read();
						dr.Close();
						if (lb_result)
							return string.Format(" and exists(select 1 from comm_uncode \r\n                    where comm_uncode.uncode='{0}' {1} and comm_uncode.code=commodity.code) ", as_data,ls_corpid);
					}
					//查找供应商
					ls_sql = string.Format("select code from provider where code='{0}' {1}", as_data,ls_corpid);
					if (ExistsTable("provider"))
					{
						dr = GetReader(ls_sql);
						lb_result = dr.Read();
						dr.Close();
						if (lb_result)
							return string.Format(" and exists(select 1 from provider_price \r\n						where provider_price.provider='{0}' {1} and provider_price.code=commodity.code) ", as_data,ls_corpid);
					}
					//模糊查找条码
					ls_sql = string.Format("select code from comm_barcode where barcode like '{0}%' {1}", as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and exists(select 1 from comm_barcode \r\n                    where comm_barcode.barcode like '{0}%' {1} and comm_barcode.code=commodity.code) ", as_data,ls_corpid);
					//模糊查找代码
					ls_sql = string.Format("select code from commodity where code like '{0}%' {1}", as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and commodity.code like'{0}%' {1}", as_data,ls_corpid);
					//任意条码
					ls_sql = string.Format("select code from comm_barcode where barcode like '%{0}%' {1}", as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and exists(select 1 from comm_barcode \r\n                    where comm_barcode.barcode like '%{0}%' {1} and comm_barcode.code=commodity.code) ", as_data,ls_corpid);
					//任意拼音
					ls_sql = string.Format("select code from commodity where spell like '%{0}%' {1}", as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and commodity.spell like '%{0}%' {1} ", as_data,ls_corpid);
					//任意名称
					ls_sql = string.Format("select code from commodity where name like '%{0}%' {1}", as_data,ls_corpid);
					dr = GetReader(ls_sql);
					lb_result = dr.Read();
					dr.Close();
					if (lb_result)
						return string.Format(" and commodity.name like '%{0}%' {1} ", as_data,ls_corpid);					
					break;
				case("batch_client"):
					return " and 1=1";
				default:
					break;
			}
			return " and 1<>1";
		}

		public override int Execute(string sql)
		{
			// sql is passed as the argument for {0}, so braces inside it are not read as format
			// items.
			return Execute("{0}",sql);
		}
		
		/// <summary>
		/// Formats the text, splits it into batches at a go line between CRLFs, and runs each
		/// non-empty batch with base.Execute. A CRLF is appended first so that a trailing go line
		/// also splits: "create ... CRLF go" becomes [create ..., ""], and the empty batch is
		/// skipped. The return value is always 0.
		/// </summary>
		public override int Execute(string format, params object[] args)
		{
			int flag=0;
			string ls_sql = string.Format(format, args);
		    ls_sql +="\r\n";
			string[] split = new string[] { "\r\ngo\r\n" };
			string[] res = ls_sql.Split(split,StringSplitOptions.None); 
			for (int i=0;i<res.Length;i++)
			{
				if (res[i] == string.Empty)
					continue;
				base.Execute(res[i]);				
			}
			return flag;
		}

		/// <summary>
		/// Parses text such as "execute  p_x 'a', 'b'". Repeated spaces are collapsed and spaces
		/// beside commas removed, giving execute p_x 'a','b', which splits into three tokens. The
		/// third token becomes the arguments a and b with quotes dropped. The first token is not
		/// checked. Any token count other than two or three sets Errmsg and returns -1; with two
		/// tokens args stays null.
		/// </summary>
		public int ExecuteProc(string ls_sql)
		{
			int index = 1;
			string[] split = new string[] {"  ", ", ", " ," };
			for(int i=0;i<split.Length;i++)
			{
				index = 1;
				// Each pattern is replaced until IndexOf finds none, because one pass can leave
				// new matches: four spaces become two, which need a second pass.
				while (index >= 0)	
				{
					switch (split[i])
					{
						case("  "):
							ls_sql = ls_sql.Replace("  ", " ");
							break;
						default:
							ls_sql = ls_sql.Replace(split[i], split[i].Trim());
							break;
					}
					index = ls_sql.IndexOf(split[i]);
				}
			}
			ls_sql = ls_sql.Trim();
			string[] res = ls_sql.Split(' ');
			if (res.Length>3 || res.Length<2)
			{
				Errmsg = "存储过程参数错误！";
				return -1;
			}
			string[] args = null;
			if (res.Length==3)
			{
				args = res[2].Replace("'","").Split(",".ToCharArray());		
			}
			return ExecuteProcedure(res[1],args);
		}

		public override int ExecuteProcedure(string procname, params object[] args)
		{

			DbCommand cmd=Connection.CreateCommand();
			cmd.CommandType=CommandType.StoredProcedure;
		    cmd.CommandText=procname;
			
			DbParameter res = cmd.CreateParameter();
			res.ParameterName="@retval";
			res.DbType = DbType.Int32;
			res.Direction=ParameterDirection.ReturnValue;
			cmd.Parameters.Add(res);
			
			for (int i=0;i<args.Length;i++)
			{
				res = cmd.CreateParameter();
				res.ParameterName = string.Format("@param{0}",i);
				res.Value = args[i];
				cmd.Parameters.Add(res);
			}
			cmd.ExecuteNonQuery();
			return (int)cmd.Parameters["@retval"].Value;
		}

		/// <summary>
		/// Renders the procedure's rows as tab-separated lines, with values trimmed and CR/LF
		/// turned into spaces. When the text cannot be parsed the reader is null and "" is
		/// returned.
		/// </summary>
		public string GetProcResult(string ls_sql)
		{
			IDataReader res=GetProcReader(ls_sql);
			StringBuilder tmp = new StringBuilder();
			if (res != null)
			{
				while (res.Read())
				{
					for (int i=0;i<res.FieldCount;i++)
					{
						tmp.Append(res[i].ToString().Trim().Replace('\r',' ').Replace('\n',' '));
						if (i != res.FieldCount-1)
						{		
							tmp.Append('\t');
						}
					}
					tmp.Append('\n');
				}
			 if (res != null) res.Close();
			}
			return tmp.ToString();
		}

		public IDataReader GetProcReader(string ls_sql)
		{
			IDataReader res = null;
			int index = 1;
			string[] split = new string[] {"  ", ", ", " ," };
			for(int i=0;i<split.Length;i++)
			{
				index = 1;
				while (index >= 0)	
				{
					switch (split[i])
					{
						case("  "):
							ls_sql = ls_sql.Replace("  ", " ");
							break;
						default:
							ls_sql = ls_sql.Replace(split[i], split[i].Trim());
							break;
					}
					index = ls_sql.IndexOf(split[i]);
				}
			}
			ls_sql = ls_sql.Trim();
			if (!ls_sql.StartsWith("execute"))
			{
				Errmsg = "存储过程参数错误！";
				return res;
			}
			string ls_procname="";
			// The normalizing loops end with index at -1, so index + 8 is 7, the length of
			// execute, and the substring starts right after that word.
			ls_sql = ls_sql.Substring((index + 8)).Trim();
		    index = ls_sql.IndexOf(" ");	
			string[] args =null;
			if (index >=0)
			{
				ls_procname = ls_sql.Substring(0,index);
				ls_sql = ls_sql.Substring(index);
				// Arguments are comma-separated with quotes removed, and the word space stands for
				// a single blank. Example: execute p_y 'a',space gives the arguments a and " ".
				args = ls_sql.Trim().Replace("'","").Replace("space"," ").Split(",".ToCharArray());				
			}
			else
			{
				ls_procname = ls_sql;
			}

			return GetProcReader(ls_procname,args);
		}
		
		public virtual IDataReader GetProcReader(string procname, params object[] args)
		{
			IDataReader res=null;
			switch (ConnectionType)
			{
				case("OLEDB"):
					OleDbCommand cmd = 
						new OleDbCommand(procname,Connection as OleDbConnection);
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.Add("@retval",OleDbType.Integer).Direction=ParameterDirection.ReturnValue;
					for (int i = 0; i < args.Length; i++)
					{
						cmd.Parameters.AddWithValue(string.Format("@param{0}", i), args[i]);
					}
					res = cmd.ExecuteReader();
					break;				
				default:
					OdbcCommand cmd1 = new OdbcCommand();
					cmd1.Connection = Connection as OdbcConnection;
					cmd1.CommandTimeout = this.cmdTimeOut;
					cmd1.CommandType = CommandType.StoredProcedure;
					cmd1.CommandText = string.Format(procname);
					cmd1.Parameters.Add("@retval",OdbcType.Int).Direction = ParameterDirection.ReturnValue;
					for (int i=0;i<args.Length;i++)
					{
						cmd1.Parameters.AddWithValue(string.Format("@param{0}",i), args[i]);
					}
					res = cmd1.ExecuteReader();
					break;
			}
			return res;
		}

		/// <summary>
		/// Produces the next six-digit numeric code for company (prefix 5) or operator (prefix 2);
		/// any other table gives "". It reads the highest matching code, or the prefix padded to
		/// six digits when none exists, then adds 1 and left-pads with zeros. Example: company with
		/// no codes starts from 500000 and returns 500001; a maximum of 500123 returns 500124. A
		/// parse failure sets Errmsg and returns "".
		/// </summary>
		public string get_billid(string as_tbname)
		{
			int ln_len = 6;
			string ls_head="";
			string ls_sql="";
			IDataReader dr = null;
			string ls_result="";
			switch(as_tbname.ToLower())
			{
				case("company"):
					ls_head = "5";
					break;
				case("operator"):
					ls_head = "2";
					break;
			}
			if (ls_head != "")
			{
				// The bracket class in not like '%[^0-9]%' excludes codes that contain any
				// non-digit, on servers whose LIKE supports such classes.
				ls_sql = string.Format("select max(code) from {0} where code like '{1}%' and code not like '%[^0-9]%'", 
				             as_tbname,ls_head);
				dr = GetReader(ls_sql);
				if (dr.Read())
				{
					ls_result = dr.IsDBNull(0)?string.Empty:dr.GetString(0);	
				}
				dr.Close();
				if (ls_result == string.Empty)
					ls_result = (ls_head+"00000000").Substring(0,ln_len);
				try
				{
					ls_result = (int.Parse(ls_result)+1).ToString();
					// Prefixes eight zeros and keeps the last six characters, starting at 8 +
					// length - 6. Example: "123" becomes "00000000123", the start is 5, and the
					// result is "000123".
					ls_result = ("00000000"+ls_result).Substring(8+ls_result.Length-ln_len,ln_len);
				}
				catch (Exception e)
				{
					Errmsg = e.Message;
					ls_result = "";
				}
			}

			return ls_result;
		}
		
		public string ConvertToText(IDataReader dr)
		{
			return ConvertToText(dr,"");
		}
		
		/// <summary>
		/// Writes tab-separated rows, one per line, with a header line of column names first when
		/// as_option is withheader. Nulls become empty strings, and values are trimmed with CR/LF
		/// turned into spaces so each row stays on one line. ls_value collects the raw values read
		/// so far, for the message if a field fails.
		/// </summary>
		public string ConvertToText(IDataReader dr,string as_option)
		{
		
			StringBuilder result = new StringBuilder();		
			if (as_option == "withheader")
			{
				for (int i=0; i<dr.FieldCount; i++)
				{
				    result.Append(dr.GetName(i));
				    if (i != dr.FieldCount-1)
					    result.Append("\t");					
				}
				result.Append("\n");
			}
			string ls_value="";
			while (dr.Read())
			{
				ls_value = "";
				try{			    
					for (int i=0; i<dr.FieldCount; i++)
					{
					    ls_value += dr[i].ToString();
						string this_value=string.Empty;
					    if (!dr.IsDBNull(i))
							this_value = dr[i].ToString(); 
							    
					    
					    result.Append(this_value.Trim().Replace('\r',' ').Replace('\n',' '));
					    if (i!=dr.FieldCount-1)
						    result.Append("\t");
				    }
					result.Append("\n");
				}
				catch(Exception e)
				{
					throw new Exception(ls_value+":"+e.Message);
				}
			}			
			
			return result.ToString();
		}
		
		public virtual string GetTableKeycolumn(string ls_table,string firstcol)
		{
			// Returns a comma-separated key list, in the form the keycolumn parameters above
			// expect, for known tables; any other table gets firstcol.
			switch (ls_table.ToLower())
			{
				case ("comm_barcode"):
					return "corpid,barcode";
				case ("comm_uncode"):
					return "corpid,uncode";			
				case ("commodity"):
				case ("sys_depart"):
				case ("sys_organ"):
				case ("sh_scale"):
				case ("receiver"):
				case ("receiver_pur"):
					return "corpid,code";			
				case ("poslist") :
					return "corpid,posid";			
				case ("pop_info"):
					return "CORPID,BILLID,DEPART,CODE,BILL_TYPE";
				case ("d_datadel"):
					return "CORPID,TBNAME,DEPART,CODE";
				default:
					return firstcol;		    	
			}		
		}

		/// <summary>
		/// Runs a script one line per statement inside one transaction on the open Connection;
		/// empty lines are skipped, so a statement cannot span lines. The first failing line closes
		/// the file, rolls back and throws with that line appended. Returns false for a missing
		/// file or a failed commit, and true after a commit.
		/// </summary>
		public virtual bool ExecuteSQLFile(string SQLFile)
		{
			if (!File.Exists(SQLFile))
				return false;
			string ls_do="";
			string ls_log="";
			DbConnection idbConn=Connection;
			DbTransaction idbTran =idbConn.BeginTransaction();
			DbCommand command = idbConn.CreateCommand();
			command.Transaction = idbTran;
			command.CommandType = CommandType.Text;
			StreamReader readFile=new StreamReader(SQLFile);
			
			while (readFile.Peek()>=0)
			{
				ls_do = readFile.ReadLine();
				command.CommandText=ls_do;
				try
				{
				    if (ls_do != string.Empty)
				        command.ExecuteNonQuery();
				}
				catch(Exception e)
				{
					readFile.Close();
					idbTran.Rollback();
					throw new Exception("错误:"+e.Message+"\r\n"+ls_do);
				}
			}
			readFile.Close();				
			try
			{
                idbTran.Commit();
			}
			catch
			{
				idbTran.Rollback();
				return false;
			}
			return true;
		}
	}
}	
