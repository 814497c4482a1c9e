using System;
using System.Collections.Generic;
using g;
using Jalmevik.Data;

namespace Jalmevik.Forest
{
    /// <summary>
    /// 应用服务器客户端的公共部分: 最后一次调用的错误
    /// </summary>
    public class ForestClient
    {
        public string ErrorMessage { get; protected set; } = string.Empty;
    }

    /// <summary>
    /// 通过 HTTP 连接 Forest 应用服务器。接口中没有调用方的成员抛出 NotSupportedException。
    /// </summary>
    public class HttpConnection : ForestClient, IForestConnection
    {
        public static string ApplicationKey = string.Empty;

        public string Version { get; set; }
        public string ConnectionType { get; set; }
        public bool IsConnected { get; protected set; }
        public string ErrorType { get; protected set; }
        public string ErrorStack { get; protected set; }
        public int IsCompleted { get; protected set; }
        public string LibraryList { get; set; }
        public string DBMS { get; set; }
        public string Driver { get; set; }
        public string OdbcDriver { get; set; }
        public string OleDBDriver { get; set; }
        public string ServerName { get; set; }
        public string ServerIP { get; set; }
        public string ServerPort { get; set; }
        public string Logid { get; set; }
        public string LogPass { get; set; }
        public string Database { get; set; }
        public int DbReturnCode { get; set; }
        public int RowsAffected { get; set; }
        public bool DbRequired { get; set; }
        public bool IsBackground { get; set; }
        public bool IsShowAlert { get; set; }
        public string CorpID { get; set; }
        public string Parm { get; set; }
        public string iniFile { get; set; }
        public string Tips { get; set; }
        public Exception ex { get; set; }
        public bool Connect() { throw new NotSupportedException(); }
        public bool Connect(string ConnectionString) { throw new NotSupportedException(); }
        public bool Connect(string ls_host, int li_port) { throw new NotSupportedException(); }
        public bool Connect(string ls_host, int li_port, bool iRequired) { throw new NotSupportedException(); }
        public void Open() { throw new NotSupportedException(); }
        public void Open(string aIniFile, string section) { throw new NotSupportedException(); }
        public void Open(string aIniFile, string section, string db) { throw new NotSupportedException(); }
        public void Close() { throw new NotSupportedException(); }
        public int GetDbConnectionInfo() { throw new NotSupportedException(); }
        public string GetSQLResult(string as_sql) { throw new NotSupportedException(); }
        public string GetSQLResult(string as_sql, string as_database, string as_window_name, string as_quick) { throw new NotSupportedException(); }
        public string GetSQLString(string as_sql) { throw new NotSupportedException(); }
        public object GetSQLJSon(string as_sql) { throw new NotSupportedException(); }
        public object GetSQLJSon(string as_sql, object cfg) { throw new NotSupportedException(); }
        public object GetSQLJSon(string as_sql, object cfg, string retType) { throw new NotSupportedException(); }
        public List<string> GetSQLJSonFile(string as_sql) { throw new NotSupportedException(); }
        public List<string> GetSQLJSonFile(string as_sql, object cfg) { throw new NotSupportedException(); }
        public List<string> GetSQLJSonFile(string as_sql, object cfg, string retType) { throw new NotSupportedException(); }
        public List<g.xdic> GetProcJson(string ls_sql) { throw new NotSupportedException(); }
        public List<g.xdic> GetProcJson(string ls_sql, string ls_window_name) { throw new NotSupportedException(); }
        public List<g.xdic> GetProcJson(string ls_sql, string ls_window_name, string as_database) { throw new NotSupportedException(); }
        public List<g.xdic> GetProcJson(string ls_proc, g.xdic parm) { throw new NotSupportedException(); }
        public bool GetExcelTemplate(string as_corpid) { throw new NotSupportedException(); }
        public bool GetExcelTemplate(string as_corpid, string as_lastdate) { throw new NotSupportedException(); }
        public bool GetExcelTemplate(string as_corpid, string as_lastdate, string as_path) { throw new NotSupportedException(); }
        public bool ExecuteSQLTransaction(string as_sql) { throw new NotSupportedException(); }
        public bool ExecuteSQLTransaction(string as_sql, string as_database) { throw new NotSupportedException(); }
        public bool ExecuteSQLTransaction(string as_sql, string as_database, string as_window) { throw new NotSupportedException(); }
        public string GetProcResult(string as_sql) { throw new NotSupportedException(); }
        public string GetProcResult(string as_proc, g.xdic parm) { throw new NotSupportedException(); }
        public string GetProcResult(string as_sql, string as_database) { throw new NotSupportedException(); }
        public string GetProcResult(string as_sql, string as_database, string as_window) { throw new NotSupportedException(); }
        public string GetQueryResult(g.xdic dic) { throw new NotSupportedException(); }
        public string DbDateAddString(string colname, string ls_unit, int li_value) { throw new NotSupportedException(); }
        public string DbDateAddString(string as_dbms, string colname, string ls_unit, int li_value) { throw new NotSupportedException(); }
        public bool ExecuteSQL(string as_sql) { throw new NotSupportedException(); }
        public bool ExecuteSQL(string as_sql, string as_database) { throw new NotSupportedException(); }
        public bool ExecuteSQL(string ls_sql, string as_database, string ls_window_name) { throw new NotSupportedException(); }
        public bool ExecuteSQL(string ls_sql, string as_database, string ls_window_name, string as_trans) { throw new NotSupportedException(); }
        public bool ExecuteProc(string ls_sql) { throw new NotSupportedException(); }
        public bool ExecuteProc(string ls_sql, string as_database) { throw new NotSupportedException(); }
        public bool ExecuteProc(string ls_sql, string as_database, string as_window) { throw new NotSupportedException(); }
        public object GetSystemProperty(string as_corpid, string as_item) { throw new NotSupportedException(); }
        public string GetServerBillid(string ls_Corpid, string ls_bill_code) { throw new NotSupportedException(); }
        public string GetServerBillid(string ls_Corpid, string ls_bill_code, string ls_code_title) { throw new NotSupportedException(); }
        public string GetServerBillid(string ls_Corpid, string ls_bill_code, string ls_code_title, int li_bill_len) { throw new NotSupportedException(); }
        public string GetServerBillid(string ls_Corpid, string ls_bill_code, string ls_code_title, int li_bill_len, string as_database) { throw new NotSupportedException(); }
        public string GetString(string sql) { throw new NotSupportedException(); }
        public JsenTable GetSQLTable(string ls_sql) { throw new NotSupportedException(); }
        public JsenTable GetSQLTable(string as_sql, string as_database) { throw new NotSupportedException(); }
        public JsenTable GetSQLTable(string ls_sql, string ls_database, string ls_window_name) { throw new NotSupportedException(); }
        public JsenTable GetSQLTable(string ls_sql, string ls_database, string ls_window_name, string ls_QuickSearch) { throw new NotSupportedException(); }
        public List<string> SQLBuildInsertFile(string as_dbms, string sql, string tbname, string filename, string as_dropcolumn, int ai_rows) { throw new NotSupportedException(); }
        public string SQLToInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys) { throw new NotSupportedException(); }
        public string SQLToInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys, string as_database) { throw new NotSupportedException(); }
        public string SQLToInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys, string as_database, string as_type) { throw new NotSupportedException(); }
        public string GetTableColumns(string as_tbname) { throw new NotSupportedException(); }
        public string GetTableColumns(string as_tbname, string as_without) { throw new NotSupportedException(); }
        public string GetTableColumns(string as_dbname, string as_tbname, string as_without) { throw new NotSupportedException(); }
        public string GetTableSyntax(string as_tbname) { throw new NotSupportedException(); }
        public string GetTableSyntax(string as_database, string as_tbname) { throw new NotSupportedException(); }
        public string SQLToDeleteAndInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys) { throw new NotSupportedException(); }
        public string SQLToDeleteAndInsertIntoTable(string ls_sql, string DBMS, string ls_table, string as_keys, string as_database) { throw new NotSupportedException(); }
        public string GetServiceProperty(string as_item) { throw new NotSupportedException(); }
        public string GetServiceProperty(string as_item, string as_key) { throw new NotSupportedException(); }
        public object GetAlertNum(string op_code, object obj) { throw new NotSupportedException(); }
        public bool GetDirectoryFileList(string as_path) { throw new NotSupportedException(); }
        public bool GetDirectoryFileList(string as_path, string as_filter) { throw new NotSupportedException(); }
        public bool GetDirectoryFileList(string as_path, string as_filter, string as_lastdate) { throw new NotSupportedException(); }
        public string ServerProFileString(string iniFile, string sec, string item, string defval) { throw new NotSupportedException(); }
        public object ServiceInvoke(string func, object obj = null) { throw new NotSupportedException(); }
        public string GetCommodityList(g.xdic js) { throw new NotSupportedException(); }
        public string GetCommodityInfo(g.xdic js) { throw new NotSupportedException(); }
        public string GetVipCardsList(g.xdic js) { throw new NotSupportedException(); }
        public bool PrintBill(string ls_window_name, string ls_tbname, string ls_dataobjects, string ls_billid) { throw new NotSupportedException(); }
        public bool PrintBill(string ls_window_name, string ls_tbname, string ls_dataobjects, string ls_corpid, string ls_billid) { throw new NotSupportedException(); }
        public bool PrintBill(string ls_window_name, string ls_tbname, string ls_dataobjects, string ls_corpid, string ls_billid, string as_database) { throw new NotSupportedException(); }
        public string GetRetrieveFile(string as_window_name, string as_Library, string as_dwname, string as_database, string as_parm) { throw new NotSupportedException(); }
        public string GetRetrieveFile(string as_window_name, string as_Library, string as_dwname, string as_database, string as_parm, string as_target_file) { throw new NotSupportedException(); }
        public List<string> SQLBuildMariaDBInsertFile(string sql, string tbname, string filename, string as_option, int ai_rows) { throw new NotSupportedException(); }
        public List<string> SQLBuildMariaDBInsertFile(string sql, string tbname, string filename, string as_option, int ai_rows, string as_dropcolumn) { throw new NotSupportedException(); }
        public List<string> SQLBuildMariaDBInsertFile(string sql, string tbname, string filename, string as_option, int ai_rows, string as_dropcolumn, string as_includeND) { throw new NotSupportedException(); }
        public string SQLToXmlFile(string sql, string id_column, string filename) { throw new NotSupportedException(); }
        public string SendHeartbeat(g.xdic rq) { throw new NotSupportedException(); }
        public bool UploadFile(string LocalFile) { throw new NotSupportedException(); }
        public bool UploadFile(string LocalFile, string as_type, object parm) { throw new NotSupportedException(); }
        public bool GetFile(string filename, string localfilename) { throw new NotSupportedException(); }
        public bool GetFile(string filetype, string filename, string localfilename) { throw new NotSupportedException(); }
        public string UpdateTableInfo(string as_workstation, string as_tbname, string as_lastdate = "") { throw new NotSupportedException(); }
        public object Clone() { throw new NotSupportedException(); }
        public void Dispose() { Close(); }
    }
}
