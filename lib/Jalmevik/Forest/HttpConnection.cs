using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using g;
using Jalmevik.Data;

namespace Jalmevik.Forest
{
    /// <summary>
    /// 应用服务器客户端的公共部分: 最后一次调用的错误
    /// </summary>
    public class ForestClient
    {
        /// <summary>
        /// Cleared at the start of every Request, so it only describes the latest call and stays
        /// empty after a success.
        /// </summary>
        public string ErrorMessage { get; protected set; } = string.Empty;
    }

    /// <summary>
    /// 通过 HTTP 连接 Forest 应用服务器。接口中没有调用方的成员抛出 NotSupportedException。
    /// </summary>
    public class HttpConnection : ForestClient, IForestConnection
    {
        /// <summary>
        /// Static, so one key is shared by every HttpConnection and sent with each request; it must
        /// be set before the first call.
        /// </summary>
        public static string ApplicationKey = string.Empty;

        public string Version { get; set; }
        public string ConnectionType { get; set; }
        public bool IsConnected { get; protected set; }
        public string ErrorType { get; protected set; }
        public string ErrorStack { get; protected set; }
        /// <summary>
        /// Holds 0 or 1 rather than a bool: Request sets it to 0 when it starts and to 1 only when
        /// the server answers without an error.
        /// </summary>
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
        /// <summary>
        /// Taken from the reply's rowsaffected entry on every successful request, queries included;
        /// a failed request leaves the previous value in place.
        /// </summary>
        public int RowsAffected { get; set; }
        public bool DbRequired { get; set; }
        public bool IsBackground { get; set; }
        public bool IsShowAlert { get; set; }
        public string CorpID { get; set; }
        public string Parm { get; set; }
        public string iniFile { get; set; }
        public string Tips { get; set; }
        /// <summary>
        /// Holds the exception caught by the last failed Request, or null; server-reported errors
        /// leave it null and set only ErrorMessage.
        /// </summary>
        public Exception ex { get; set; }
        /// <summary>
        /// Sends a connect action as a ping, and IsConnected records only whether an answer came
        /// back. No other method reads IsConnected, so later requests go out whether it is true or
        /// not.
        /// </summary>
        public bool Connect()
        {
            IsConnected = Request("connect", new xdic()) != null;
            return IsConnected;
        }
        /// <summary>
        /// ConnectionString: "host:port"
        /// </summary>
        public bool Connect(string ConnectionString)
        {
            // Expects exactly "host:port", so "srv:8080" becomes Connect("srv", 8080). Without a
            // colon, ls_parts[1] does not exist, and a non-numeric port makes int.Parse throw;
            // either way this happens before any request is sent.
            string[] ls_parts = ConnectionString.Split(':');
            return Connect(ls_parts[0], int.Parse(ls_parts[1]));
        }
        public bool Connect(string ls_host, int li_port)
        {
            ServerName = ls_host;
            // Stored as text because Request only formats it into the URL.
            ServerPort = li_port.ToString();
            return Connect();
        }
        public bool Connect(string ls_host, int li_port, bool iRequired) { throw new NotSupportedException(); }
        public void Open() { throw new NotSupportedException(); }
        public void Open(string aIniFile, string section) { throw new NotSupportedException(); }
        /// <summary>
        /// 从 ini 的 section 读取 Server/Port(或 ServerName/ServerPort) 与 Database, db 非空时优先, 然后连接
        /// </summary>
        public void Open(string aIniFile, string section, string db)
        {
            OptionCarry option = new OptionCarry(aIniFile);
            iniFile = aIniFile;
            // The Server key wins and ServerName is only its fallback default; if both are
            // missing, the host is empty.
            ServerName = option.GetString(section, "Server", option.GetString(section, "ServerName", ""));
            ServerPort = option.GetString(section, "Port", option.GetString(section, "ServerPort", ""));
            // Only an exact empty string falls back to the ini value. A null db is not equal to
            // string.Empty, so Database becomes null and Request then sends an empty database.
            Database = db != string.Empty ? db : option.GetString(section, "Database", "");
            // The result is not returned; callers check IsConnected and ErrorMessage.
            Connect();
        }
        public void Close()
        {
            // Only clears the flag; there is no open connection to release, because each request
            // uses its own WebClient.
            IsConnected = false;
        }

        /// <summary>
        /// 向应用服务器发出一个请求: POST http://ServerName:ServerPort/as_action, 内容为 json,
        /// 带上 ApplicationKey 与 Database. 失败时返回 null, 错误在 ErrorMessage 中
        /// </summary>
        private xdic Request(string as_action, xdic request)
        {
            // Reset first, so a failure leaves no stale result from an earlier call.
            ErrorMessage = string.Empty;
            IsCompleted = 0;
            ex = null;
            // These two entries are written into the caller's own dictionary and overwrite any key
            // or database entries it already had.
            request["key"] = ApplicationKey;
            request["database"] = Database ?? string.Empty;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    string ls_url = string.Format("http://{0}:{1}/{2}", ServerName, ServerPort, as_action);
                    // UploadString sends a POST by default; the JSON reply is decoded and used as
                    // a dictionary.
                    xdic answer = xjson.to_object(client.UploadString(ls_url, xjson.to_string(request))) as xdic;
                    // A non-empty error entry means the server refused the call: the reply is
                    // dropped, only the message is kept, and ex stays null.
                    if (answer.GetString("error") != string.Empty)
                    {
                        ErrorMessage = answer.GetString("error");
                        return null;
                    }
                    RowsAffected = answer.GetInt32("rowsaffected");
                    IsCompleted = 1;
                    return answer;
                }
            }
            catch (Exception e)
            {
                // Network, HTTP and decoding failures all end here, so Request never throws and
                // callers see only null.
                ex = e;
                ErrorMessage = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 执行查询, 返回字段名与数据行; 失败时为 null
        /// </summary>
        private object[] Query(string as_sql, out object[] columns)
        {
            // On failure, columns is set to an empty array rather than null and the rows result is
            // null, which is how callers tell a failure from an empty result set.
            xdic answer = Request("query", new xdic("sql", as_sql));
            columns = answer == null ? new object[0] : answer["columns"] as object[];
            return answer == null ? null : answer["rows"] as object[];
        }

        /// <summary>
        /// Quotes a value only when it holds a comma, quote or line break, doubling any inner
        /// quotes. So say "hi" becomes "say ""hi""", a,b becomes "a,b", and null becomes an empty
        /// field.
        /// </summary>
        private static string CsvValue(object value)
        {
            string ls_value = value == null ? string.Empty : value.ToString();
            if (ls_value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0) return ls_value;
            return "\"" + ls_value.Replace("\"", "\"\"") + "\"";
        }
        public int GetDbConnectionInfo() { throw new NotSupportedException(); }
        /// <summary>
        /// 查询结果为 CSV 文本: 值以逗号分隔, 行以 "\r\n" 分隔
        /// </summary>
        public string GetSQLResult(string as_sql)
        {
            object[] columns;
            object[] rows = Query(as_sql, out columns);
            // No header line is written and columns is ignored; a failure and an empty result both
            // give an empty string.
            if (rows == null) return string.Empty;
            List<string> ls_lines = new List<string>();
            // Each row is expected to be an object[] of field values, so rows [1,"a"] and [2,null]
            // give "1,a\r\n2,".
            foreach (object[] row in rows)
                ls_lines.Add(string.Join(",", Array.ConvertAll(row, CsvValue)));
            return string.Join("\r\n", ls_lines);
        }
        public string GetSQLResult(string as_sql, string as_database, string as_window_name, string as_quick) { throw new NotSupportedException(); }
        /// <summary>
        /// 第一行第一列的值, 没有时为空字符串
        /// </summary>
        public string GetSQLString(string as_sql)
        {
            object[] columns;
            object[] rows = Query(as_sql, out columns);
            // An empty result and a failed query look the same to the caller; only ErrorMessage
            // tells them apart.
            if (rows == null || rows.Length == 0) return string.Empty;
            // Reads column 0 of row 0; a null database value also becomes an empty string.
            object value = (rows[0] as object[])[0];
            return value == null ? string.Empty : value.ToString();
        }
        /// <summary>
        /// 返回 List&lt;xdic&gt;, 每行一个以字段名为键的 xdic; 失败时为空列表
        /// </summary>
        public object GetSQLJSon(string as_sql)
        {
            object[] columns;
            object[] rows = Query(as_sql, out columns);
            List<xdic> list = new List<xdic>();
            // A failed query leaves rows null, which is treated as no rows, so the caller gets an
            // empty list.
            foreach (object[] row in rows ?? new object[0])
            {
                xdic dic = new xdic();
                // Fields are matched to names by position, so row [7,"x"] with columns [id,name]
                // becomes {id:7, name:"x"}.
                for (int i = 0; i < columns.Length; i++) dic[columns[i].ToString()] = row[i];
                list.Add(dic);
            }
            return list;
        }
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
        /// <summary>
        /// 在一个事务中执行, 全部成功才提交
        /// </summary>
        public bool ExecuteSQLTransaction(string as_sql)
        {
            // Goes to the same execute action as ExecuteSQL; the two differ only in the
            // transaction flag, which is true here.
            return Request("execute", new xdic("sql", as_sql, "transaction", true)) != null;
        }
        public bool ExecuteSQLTransaction(string as_sql, string as_database) { throw new NotSupportedException(); }
        public bool ExecuteSQLTransaction(string as_sql, string as_database, string as_window) { throw new NotSupportedException(); }
        public string GetProcResult(string as_sql) { throw new NotSupportedException(); }
        public string GetProcResult(string as_proc, g.xdic parm) { throw new NotSupportedException(); }
        public string GetProcResult(string as_sql, string as_database) { throw new NotSupportedException(); }
        public string GetProcResult(string as_sql, string as_database, string as_window) { throw new NotSupportedException(); }
        public string GetQueryResult(g.xdic dic) { throw new NotSupportedException(); }
        public string DbDateAddString(string colname, string ls_unit, int li_value) { throw new NotSupportedException(); }
        public string DbDateAddString(string as_dbms, string colname, string ls_unit, int li_value) { throw new NotSupportedException(); }
        public bool ExecuteSQL(string as_sql)
        {
            // Same execute action with the transaction flag off; true means only that the server
            // reported no error.
            return Request("execute", new xdic("sql", as_sql, "transaction", false)) != null;
        }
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
        public string GetString(string sql)
        {
            // Plain alias of GetSQLString.
            return GetSQLString(sql);
        }
        /// <summary>
        /// 返回 JsonTable; 失败时为 null
        /// </summary>
        public JsonTable GetSQLTable(string ls_sql)
        {
            object[] columns;
            object[] rows = Query(ls_sql, out columns);
            // Unlike GetSQLJSon, a failure yields null rather than an empty result.
            if (rows == null) return null;
            // Column names are converted to strings and each row is cast to object[] before the
            // table is built.
            return new JsonTable(Array.ConvertAll(columns, column => column.ToString()), Array.ConvertAll(rows, row => row as object[]));
        }
        public JsonTable GetSQLTable(string as_sql, string as_database) { throw new NotSupportedException(); }
        public JsonTable GetSQLTable(string ls_sql, string ls_database, string ls_window_name) { throw new NotSupportedException(); }
        public JsonTable GetSQLTable(string ls_sql, string ls_database, string ls_window_name, string ls_QuickSearch) { throw new NotSupportedException(); }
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
        /// <summary>
        /// 调用应用服务器的函数 func, 参数 obj; 返回其结果, 失败时为 null
        /// </summary>
        public object ServiceInvoke(string func, object obj = null)
        {
            // obj is sent as parm and may be null. Only the reply's result entry is returned, so a
            // null result and a failure both come back as null.
            xdic answer = Request("invoke", new xdic("func", func, "parm", obj));
            return answer == null ? null : answer["result"];
        }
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
        /// <summary>
        /// Disposing only calls Close, which clears IsConnected.
        /// </summary>
        public void Dispose() { Close(); }
    }
}
