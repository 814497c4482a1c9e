/*
 * Declares the contract for a database and service connection. It has settable configuration, such
 * as server, port, driver, database and version, and read-only connection and error state. Its
 * operations connect, open and close, and run SQL statements and procedures. They return results
 * as strings, JSON objects, tables or file lists, and they also build insert scripts, print bills
 * and move files. Most operations come as overload families, where each longer form adds one more
 * parameter such as a database, window name or option. Because it extends IDisposable, callers can
 * hold an implementation in a using block.
 */
using System; 
  

using Jalmevik.Data;
using System.Collections.Generic;

namespace Jalmevik.Forest { 
	/// <summary>
	/// Callers program against this interface, so adding a member here forces every implementing
	/// class to add it too, and changing an existing overload's parameters breaks the call sites
	/// that use it.
	/// </summary>
	public interface IForestConnection : IDisposable
    {  
        #region PROPERTIES
        string Version { get; set; }
        string ConnectionType { get; set; }
        /// <summary>
        /// IsConnected and the three Error properties have only getters here, so callers can read
        /// connection and failure state, but changing that state is left to the implementing class.
        /// </summary>
        bool IsConnected { get; }
        string ErrorType { get; }
        string ErrorMessage { get; }
        string ErrorStack { get; }
        /// <summary>
        /// IsCompleted is an int rather than a bool, so callers compare it against values the
        /// implementation defines instead of testing it as true or false.
        /// </summary>
        int IsCompleted { get; }
        string LibraryList { get; set; }
        string DBMS { get; set; }
        string Driver { get; set; }
        string OdbcDriver { get; set; }
        string OleDBDriver { get; set; }
        string ServerName { get; set; }
        string ServerIP { get; set; }
        string ServerPort { get; set; }
        string Logid { get; set; }
        string LogPass { get; set; }
        string Database { get; set; }
        /// <summary>
        /// DbReturnCode and RowsAffected are settable ints, unlike the read-only error properties
        /// above, so code outside the implementation can also write them.
        /// </summary>
        int DbReturnCode { get; set; }
        int RowsAffected { get; set; }
        bool DbRequired { get; set; }
        bool IsBackground { get; set; }
        bool IsShowAlert { get; set; }
        string CorpID { get; set; }
        string Parm { get; set; }
        string iniFile { get; set; }
        string Tips { get; set; }
        /// <summary>
        /// ex is a settable Exception object that sits beside the read-only string error
        /// properties.
        /// </summary>
        Exception ex { get; set; }
        #endregion

        #region METHODS
        /// <summary>
        /// Every Connect overload returns bool. The host forms take the port as an int, and the
        /// four-argument form adds a bool required flag.
        /// </summary>
        bool Connect();
        bool Connect(string ConnectionString);
        bool Connect(string ls_host, int li_port);
        bool Connect(string ls_host, int li_port, bool iRequired);
        /// <summary>
        /// Open and Close return nothing, so callers learn the result only from exceptions or from
        /// state properties such as IsConnected and the Error ones.
        /// </summary>
        void Open();
        void Open(string aIniFile, string section);
        void Open(string aIniFile, string section, string db);
        void Close();
        int GetDbConnectionInfo();
        string GetSQLResult(string as_sql);
        string GetSQLResult(string as_sql, string as_database, string as_window_name, string as_quick);
        string GetSQLString(string as_sql);
        /// <summary>
        /// GetSQLJSon returns object, so callers must cast the result. Its cfg argument is untyped
        /// as well, and the longest form adds retType as a string.
        /// </summary>
        object GetSQLJSon(string as_sql);
        object GetSQLJSon(string as_sql, object cfg);
        object GetSQLJSon(string as_sql, object cfg, string retType);
        /// <summary>
        /// GetSQLJSonFile takes the same arguments as GetSQLJSon but returns a list of strings
        /// instead of a single object.
        /// </summary>
        List<string> GetSQLJSonFile(string as_sql);
        List<string> GetSQLJSonFile(string as_sql, object cfg);
        List<string> GetSQLJSonFile(string as_sql, object cfg, string retType);
        /// <summary>
        /// GetProcJson returns a list of g.xdic. Three overloads take SQL text with optional window
        /// and database strings, and the last takes a procedure name with a g.xdic argument.
        /// </summary>
        List<g.xdic> GetProcJson(string ls_sql);
        List<g.xdic> GetProcJson(string ls_sql, string ls_window_name);
        List<g.xdic> GetProcJson(string ls_sql, string ls_window_name, string as_database);
        List<g.xdic> GetProcJson(string ls_proc, g.xdic parm);
        bool GetExcelTemplate(string as_corpid);
        bool GetExcelTemplate(string as_corpid, string as_lastdate);
        bool GetExcelTemplate(string as_corpid, string as_lastdate, string as_path);
        bool ExecuteSQLTransaction(string as_sql);
        bool ExecuteSQLTransaction(string as_sql, string as_database);
        bool ExecuteSQLTransaction(string as_sql, string as_database, string as_window);
        string GetProcResult(string as_sql);
        string GetProcResult(string as_proc, g.xdic parm);
        string GetProcResult(string as_sql, string as_database);
        string GetProcResult(string as_sql, string as_database, string as_window);
        string GetQueryResult(g.xdic dic);
        /// <summary>
        /// The four-argument DbDateAddString takes the DBMS as its first parameter, and the
        /// three-argument form leaves it out.
        /// </summary>
        string DbDateAddString(string colname, string ls_unit, int li_value);
        string DbDateAddString(string as_dbms, string colname, string ls_unit, int li_value);
        bool ExecuteSQL(string as_sql);
        bool ExecuteSQL(string as_sql, string as_database);
        bool ExecuteSQL(string ls_sql, string as_database, string ls_window_name);
        bool ExecuteSQL(string ls_sql, string as_database, string ls_window_name, string as_trans);
        bool ExecuteProc(string ls_sql);
        bool ExecuteProc(string ls_sql, string as_database);
        bool ExecuteProc(string ls_sql, string as_database, string as_window);
        object GetSystemProperty(string as_corpid, string as_item);
        string GetServerBillid(string ls_Corpid, string ls_bill_code);
        string GetServerBillid(string ls_Corpid, string ls_bill_code, string ls_code_title);
        string GetServerBillid(string ls_Corpid, string ls_bill_code, string ls_code_title, int li_bill_len);
        string GetServerBillid(string ls_Corpid, string ls_bill_code, string ls_code_title, int li_bill_len, string as_database);
        string GetString(string sql);
        JsonTable GetSQLTable(string ls_sql);
        JsonTable GetSQLTable(string as_sql, string as_database);
        JsonTable GetSQLTable(string ls_sql, string ls_database, string ls_window_name);
        JsonTable GetSQLTable(string ls_sql, string ls_database, string ls_window_name, string ls_QuickSearch);
        List<string> SQLBuildInsertFile(string as_dbms, string sql, string tbname, string filename, string as_dropcolumn, int ai_rows);
        string SQLToInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys);
        string SQLToInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys, string as_database);
        string SQLToInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys, string as_database, string as_type);
        string GetTableColumns(string as_tbname);
        string GetTableColumns(string as_tbname, string as_without);
        string GetTableColumns(string as_dbname, string as_tbname, string as_without);
        string GetTableSyntax(string as_tbname);
        string GetTableSyntax(string as_database, string as_tbname);
        string SQLToDeleteAndInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys);
        string SQLToDeleteAndInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys, string as_database);
        string GetServiceProperty(string as_item);
        string GetServiceProperty(string as_item, string as_key);
        object GetAlertNum(string op_code, object obj);
        bool GetDirectoryFileList(string as_path);
        bool GetDirectoryFileList(string as_path, string as_filter);
        bool GetDirectoryFileList(string as_path, string as_filter, string as_lastdate);
        string ServerProFileString(string iniFile, string sec, string item, string defval);
        /// <summary>
        /// ServiceInvoke takes a function name and an optional untyped argument that defaults to
        /// null, so it can be called with the name alone.
        /// </summary>
        object ServiceInvoke(string func, object obj = null);
        string GetCommodityList(g.xdic js);
        string GetCommodityInfo(g.xdic js);
        string GetVipCardsList(g.xdic js);
        bool PrintBill(string ls_window_name, string ls_tbname, string ls_dataobjects, string ls_billid);
        bool PrintBill(string ls_window_name, string ls_tbname, string ls_dataobjects, string ls_corpid, string ls_billid);
        bool PrintBill(string ls_window_name, string ls_tbname, string ls_dataobjects, string ls_corpid, string ls_billid, string as_database);
        string GetRetrieveFile(string as_window_name, string as_Library, string as_dwname, string as_database, string as_parm);
        string GetRetrieveFile(string as_window_name, string as_Library, string as_dwname, string as_database, string as_parm, string as_target_file);
        /// <summary>
        /// Each longer SQLBuildMariaDBInsertFile overload adds one more string after the row count,
        /// first as_dropcolumn and then as_includeND.
        /// </summary>
        List<string> SQLBuildMariaDBInsertFile(string sql, string tbname, string filename, string as_option, int ai_rows);
        List<string> SQLBuildMariaDBInsertFile(string sql, string tbname, string filename, string as_option, int ai_rows, string as_dropcolumn);
        List<string> SQLBuildMariaDBInsertFile(string sql, string tbname, string filename, string as_option, int ai_rows, string as_dropcolumn, string as_includeND);
        string SQLToXmlFile(string sql, string id_column, string filename);
        string SendHeartbeat(g.xdic rq);
        bool UploadFile(string LocalFile);
        bool UploadFile(string LocalFile, string as_type, object parm);
        bool GetFile(string filename, string localfilename);
        bool GetFile(string filetype, string filename, string localfilename);
        /// <summary>
        /// as_lastdate defaults to an empty string, so callers may pass only the workstation and
        /// table name.
        /// </summary>
        string UpdateTableInfo(string as_workstation, string as_tbname, string as_lastdate = "");
        /// <summary>
        /// Clone returns object, so callers must cast it back to IForestConnection or to the
        /// implementing type.
        /// </summary>
        object Clone();
        #endregion
    }
}
