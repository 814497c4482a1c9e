/*
 * Extension helpers over xdic dictionaries and lists of them. They read values with fallbacks,
 * parse query strings and form posts, and copy or merge entries. They also turn rows into
 * tab-separated text, DataTables, ListView items and insert, replace or update SQL text. A few
 * methods go the other way, turning reader rows and XML into xdic values. Signing pairs
 * GenerateSign with CheckSign: both strip the sign entries and hash the same xjson serialization,
 * so the entries must be unchanged between the two calls.
 */
using g;
using Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Jalmevik.Forest;

namespace Jalmevik.Forest
{
    /// <summary>
    /// ForestJson 扩展
    /// </summary>
    public static class ForestJson
    {
        /// <summary>
        /// 验证对象是否存在
        /// </summary>
        /// <param name="req">请求的参数</param>
        /// <param name="key">请求键值</param>
        /// <returns></returns>
        public static string GetItemString(this xdic req, string key)
        {
            // First looks up the key exactly, then its lower-case form, so "UserId" also finds a
            // value stored under "userid"; a value still null gives an empty string rather than
            // null.
            object value = req[key];
            if (value == null) value = req[key.ToLower()];
            if (value == null)
                return string.Empty;
            else
                return value.ToString();
        }
        /// <summary>
        /// 验证对象是否存在
        /// </summary>
        /// <param name="req">请求的参数</param>
        /// <param name="key">请求键值</param>
        /// <returns></returns>
        public static string GetItem(this xdic req, string key)
        {
            // Same two-step lookup as GetItemString; GetListValue depends on this lower-case
            // fallback for its result column.
            object value = req[key];
            if (value == null) value = req[key.ToLower()];
            if (value == null)
                return string.Empty;
            else
                return value.ToString();
        }
        /// <summary>
        /// Copies only the comma-listed keys into a new xdic; an empty keys string returns null
        /// instead of an empty dictionary.
        /// </summary>
        public static xdic GetColumn(this xdic req, string keys)
        {
            xdic res = new xdic();
            if (keys == string.Empty) return null;
            string[] kys = keys.Split(',');
            foreach (string kz in kys)
            {
                // Empty pieces from doubled or trailing commas are skipped, so "a,,b," copies just
                // a and b, each holding whatever req's indexer yields for that key.
                if (kz == string.Empty) continue;
                res[kz] = req[kz];
            }
            return res;
        }
        /// <summary>
        /// 获取int32
        /// </summary>
        /// <param name="req">请求</param>
        /// <param name="key">请求键值</param>
        /// <returns></returns>
        public static int GetItemInt32(this xdic req, string key)
        {
            string value = string.Empty;
            // Returns -1 both for a null entry and for text that base_function.IsNumber rejects; a
            // stored -1 comes back the same way.
            if (req[key] == null) return -1;

            value = req[key].ToString();
            if (base_function.IsNumber(value)) return int.Parse(value);

            return -1;
        }
        /// <summary>
        /// 获取界面传参
        /// </summary>
        /// <param name="req"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static double GetItemDouble(this xdic req, string key)
        {
            // Uses GetValue rather than the indexer and has no lower-case fallback. Boxed Int32,
            // Int64, double and decimal are unboxed directly; any other type goes through its
            // string form.
            object value = req.GetValue(key);
            if (value is Int32) return (Int32)value;
            if (value is Int64) return (Int64)value;
            if (value is double) return (double)value;
            if (value is decimal) return (double)(decimal)value;
            // Null or empty text reads as 0; other text goes to Double.Parse under the current
            // culture, which throws a FormatException on text such as "abc".
            if (value == null || value.ToString() == string.Empty) return 0;
            return Double.Parse(value.ToString());
        }
        /// <summary>
        /// 设置请求
        /// </summary>
        /// <param name="req">请求字典</param>
        /// <param name="key">键值</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static bool SetItem(this xdic req, string key, object value)
        {
            // Overwrites any existing entry; the result is always true.
            req[key] = value;
            return true;
        }
        /// <summary>
        /// 清除字典值
        /// </summary>
        /// <param name="req">请求</param>
        public static bool ClearData(this xdic req)
        {
            // Enumerates a ToList snapshot so that assigning to req does not alter the collection
            // being enumerated; keys stay and every value becomes an empty string.
            foreach (var d in req.ToList())
            {
                req[d.Key] = string.Empty;
            }
            return true;
        }
        public static List<xdic> to_xdiclist(string text)
        {
            List<xdic> res = new List<xdic>();
            // Elements that are not xdic become null entries through the "as" cast, so the list is
            // as long as the parsed array.
            object[] objs = xjson.to_list(text);
            foreach (object c in objs)
            {
                res.Add(c as xdic);
            }
            return res;
        }
        /// <summary>
        /// 数据转换成网格数据
        /// </summary>
        /// <param name="req"></param>
        /// <param name="ExportColumn"></param>
        /// <returns></returns>
        public static string to_result(this object req, string ExportColumn = "ALL", string SplitStr = "\t")
        {
            string write = string.Empty;
            object[] objlist = null;
            StringBuilder sb = new StringBuilder();
            string[] cs = null;
            int ki = 0;
            // Normalizes the four accepted input shapes to one array; any other type yields an
            // empty string.
            if (req is xdic)
            {
                objlist = new xdic[] { req as xdic };
            }
            else if (req is object[])
            {
                objlist = req as object[];
            }
            else if (req is List<object>)
            {
                objlist = (req as List<object>).ToArray();
            }
            else if (req is List<xdic>)
            {
                objlist = (req as List<xdic>).ToArray();
            }
            else
            {
                return string.Empty;
            }

            // Any value other than "ALL" (case-insensitive) is a column list; leading and trailing
            // commas are stripped so they add no empty columns at either end.
            if (ExportColumn.ToUpper() != "ALL")
            {
                while (ExportColumn.StartsWith(","))
                {
                    ExportColumn = ExportColumn.Substring(1);
                }
                while (ExportColumn.EndsWith(","))
                {
                    ExportColumn = ExportColumn.Substring(0, ExportColumn.Length - 1);
                }
                cs = ExportColumn.Split(',');
            }
            // Each xdic becomes one line ending in "\r\n"; non-xdic elements write nothing at all.
            foreach (object v in objlist)
            {
                if (!(v is xdic)) continue;
                ki = 0;
                xdic vx = v as xdic;
                if (ExportColumn.ToUpper() != "ALL")
                {
                    foreach (string sz in cs)
                    {
                        // A blank name writes nothing and does not advance ki.
                        if (sz.Trim() == string.Empty) continue;
                        // A missing key, null or DBNull writes an empty cell, but the separator
                        // below is still written so later columns stay aligned. Example: columns
                        // ",a,b," and row {a:1} give "1\t\r\n".
                        if (!vx.ContainsKey(sz))
                        {
                        }
                        else
                        {
                            if (!(vx[sz] == DBNull.Value || vx[sz] == null))
                                sb.Append(vx[sz].ToString());
                        }

                        if (ki < cs.Length - 1) sb.Append(SplitStr);
                        ki++;
                    }
                }
                else
                {
                    // In ALL mode the columns follow each row's own key order, so rows with
                    // different keys do not line up.
                    foreach (string xz in vx.Keys.ToList())
                    {
                        if (vx[xz] != null) sb.Append(vx.GetString(xz));
                        if (ki < vx.Keys.Count - 1) sb.Append(SplitStr);
                        ki++;
                    }
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
        public static string JsonToInsertSQL(this xdic req, string tbname)
        {
            // Shorthand that uses "insert" as the statement verb.
            return JsonToInsertSQL(req, tbname, "insert");
        }
        /// <summary>
        /// 将xdic转为Insertsql语句
        /// </summary>
        /// <param name="req"></param>
        /// <param name="tbname"></param>
        /// <param name="as_option">insert或update</param>
        /// <returns></returns>
        public static string JsonToInsertSQL(this xdic req, string tbname, string as_option)
        {
            string cols = string.Empty;
            string values = string.Empty;
            string res = string.Empty;
            // Columns follow the dictionary's enumeration order, and every key becomes a column.
            // Example: {id:1,name:"O'K"} with table t gives insert into t(id,name)
            // values(1,'O''K');
            foreach (var d in req)
            {
                cols = cols + d.Key + ",";
                // Null and DBNull become an unquoted null; strings are quoted with inner quotes
                // doubled; DateTime uses a fixed millisecond format. Other values use ToString
                // unquoted, so decimals follow the current culture.
                if (d.Value is DBNull || d.Value == null)
                {
                    values += "null,";
                }
                else if (d.Value is string)
                {
                    values = values + "'" + d.Value.ToString().Replace("'", "''") + "',";
                }
                else if (d.Value is DateTime)
                {
                    values = values + "'" + ((DateTime)d.Value).ToString("yyyy-MM-dd HH:mm:ss.fff") + "',";
                }
                else
                {
                    values = values + d.Value.ToString() + ",";
                }
            }

            // Drops the trailing comma; an empty dictionary makes Substring throw
            // ArgumentOutOfRangeException.
            cols = cols.Substring(0, cols.Length - 1);
            values = values.Substring(0, values.Length - 1);

            // as_option is written as the first word unchanged, so "replace" gives "replace into
            // ...".
            res = as_option + " into " + tbname + "(" + cols + ") values(" + values + ");";
            return res;
        }
        /// <summary>
        /// 从列表中表称一行
        /// </summary>
        /// <param name="req">请求</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static object GetListItem(this List<xdic> req, string key, object value)
        {
            foreach (xdic d in req)
            {
                // Uses the static object.Equals, so a null value matches a null entry and a boxed
                // int 1 does not match a boxed long 1; the first match wins and no match gives
                // null.
                if (Equals(d[key], value)) return d;
            }
            return null;
        }
        /// <summary>
        /// 从列表中取值
        /// </summary>
        /// <param name="req">请求</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <param name="Column">返回键值</param>
        /// <returns></returns>
        public static object GetListValue(this List<xdic> req, string key, object value, string Column)
        {
            foreach (xdic d in req)
            {
                // Only string-to-string pairs are compared, exactly and case-sensitively. No match
                // returns an empty string rather than null, and a match returns GetItem's text for
                // Column.
                if (value is string && d[key] is string)
                {
                    if (d[key].ToString() == value.ToString()) return d.GetItem(Column);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// //?ewr=&wtw='2011w'&daieg=34
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static object from_qs(string text)
        {
            // Defaults to returning the parsed xdic.
            return from_qs(text, "xdic");
        }
        /// <summary>
        /// 按类型返回结果
        /// </summary>
        /// <param name="text">请求</param>
        /// <param name="rettype">类型:xdic 或 arrar</param>
        /// <returns></returns>
        public static object from_qs(string text, string rettype)
        {
            xdic res = new xdic();
            // Pieces without exactly one '=' are dropped, so "a=1&b=&c&d=x=y" keeps a:"1" and
            // b:"". Values are not URL-decoded, and a repeated key keeps its last value.
            string[] ms = text.Split('&');
            foreach (string c in ms)
            {
                string[] xc = c.Split('=');
                if (xc.Length != 2) continue;
                res[xc[0]] = xc[1];
            }
            if (rettype == "xdic")
            {
                return res;
            }
            else if (rettype == "arrar")
            {
                // "arrar" returns only the values, in the xdic's enumeration order; any other
                // rettype returns null.
                string[] resc = new string[res.Count];
                int cnt = 0;
                foreach (var d in res)
                {
                    resc[cnt] = d.Value.ToString();
                    cnt++;
                }
                return resc;
            }
            return null;
        }
        /// <summary>
        /// 两个请求拼接
        /// </summary>
        /// <param name="req"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static object Add(this xdic req, xdic dic)
        {
            // Entries of dic overwrite same-named entries in req; the return value is always null.
            foreach (KeyValuePair<string, object> c in dic)
            {
                req[c.Key] = c.Value;
            }
            return null;
        }
        /// <summary>
        /// 从请求字符中导入
        /// </summary>
        /// <param name="req"></param>
        /// <param name="as_str"></param>
        /// <returns></returns>
        public static object ImportQueryString(this xdicstring req, string as_str)
        {
            // Same splitting rule as from_qs: only pieces with exactly one '=' are imported, later
            // duplicates overwrite, and the result is always null.
            string[] ms = as_str.Split('&');
            foreach (string c in ms)
            {
                string[] k = c.Split('=');
                if (k.Length != 2) continue;
                req[k[0]] = k[1];
            }
            return null;
        }
        public static object xjsonAdd(this List<xdic> req, object obj1)
        {
            object[] arr1 = null;
            // Lists and arrays are appended element by element; a single xdic is appended as is,
            // and any other type is ignored.
            if (obj1 is List<object>)
            {
                arr1 = (obj1 as List<object>).ToArray();
            }
            else if (obj1 is List<xdic>)
            {
                arr1 = (obj1 as List<xdic>).ToArray();
            }
            else if (obj1 is object[])
            {
                arr1 = (object[])obj1;
            }
            else if (obj1 is xdic)
            {
                req.Add(obj1 as xdic);
                return null;
            }
            if (arr1 == null) return null;
            foreach (object c in arr1)
            {
                // Nulls and non-xdic elements are skipped, so the appended count can be smaller
                // than the input count.
                if (c == null) continue;
                if (c is xdic) req.Add(c as xdic);
            }
            return null;
        }
        /// <summary>
        /// 对象类型转 xdic
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static object FromQueryString(this object obj1)
        {
            string key = string.Empty;
            string colname = string.Empty;
            string colvalue = string.Empty;
            string vtype = string.Empty;
            xdic res = new xdic();
            if (obj1 is string)
            {
                // The loop below repeats the replacement because one pass over "&&&" leaves "&&",
                // so runs of any length must collapse to one '&'.
                colname = obj1 as string;

                while (colname.IndexOf("&&") >= 0) colname = colname.Replace("&&", "&");

                // An empty piece (a trailing '&') is skipped, a key without '=' gets an empty value,
                // and a repeated key keeps its last value.
                Dictionary<string, string> dic1 = new Dictionary<string, string>();
                foreach (string y in colname.Split('&'))
                {
                    // The key is the text before the first '='. The value is the text between the
                    // first and second '=', so "a=1=2" stores "1". The appended "=" guarantees a
                    // second split element exists.
                    if (y != string.Empty) dic1[y.Split('=')[0]] = (y + "=").Split('=')[1];
                }
                foreach (KeyValuePair<string, string> d in dic1)
                {
                    res[d.Key] = d.Value;
                }
            }
            else if (obj1 is System.Collections.Specialized.NameValueCollection)
            {
                var jx = obj1 as System.Collections.Specialized.NameValueCollection;
                foreach (string ckey in jx)
                {
                    // A null or blank key means the body was posted as raw text. Its parsed object
                    // replaces everything collected so far and ends the loop; if the parse is not
                    // an xdic, the result is null.
                    if (ckey == null || ckey.Trim() == string.Empty)//直接提交文本Request.From
                    {
                        res = xjson.to_object(jx[ckey]) as xdic;
                        break;
                    }
                    else
                    {
                        res[ckey] = jx[ckey];
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// 字典，集合，IDataReader转insert的sql语句
        /// </summary>
        /// <param name="obj1">数据</param>
        /// <param name="as_table">表名</param>
        /// <returns></returns>
        public static string to_sql(this object obj1, string as_table, string as_option, string as_includecolumn, string as_dropcolumn, string as_jw, int ai_length = 0)
        {
            #region
            // Dictionary input and IDataReader input take different paths. Reader input builds one
            // multi-row statement, or batch files when ai_length is positive. Dictionary input
            // builds one statement per row, or a single multi-row statement for MariaDB. as_option
            // picks both the verb in lx and the column quote character in ao.
            string sql = string.Empty;
            string value = string.Empty;
            string cols = string.Empty;
            string lx = "insert";
            StringBuilder sbsql = new StringBuilder();
            string[] columns = null;
            int i = 0;
            string cs = string.Empty;
            string csvalue = string.Empty;
            int fino = 0;
            string finame = string.Empty;
            List<string> filenames = new List<string>();
            string guids = string.Empty;
            string ao = string.Empty;
            string path = string.Empty;
            string guid = Jalmevik.Forest.base_function.GenerateGUID().Replace("-", "");
            // The GUID with a six-digit random suffix gives each call's batch files their own name
            // stem.
            guids = guid + "_" + (new Random()).Next(999999).ToString().PadLeft(6, '0');
            IEnumerable rows = null;
            if (as_table == string.Empty) return string.Empty;
            if (as_option == string.Empty) as_option = "insert";

            if (as_jw == string.Empty) as_jw = ";";

            // These first two markers are matched case-sensitively, unlike the later checks; they
            // select "replace" with backtick-quoted columns.
            if (as_option.IndexOf("insertfs=replace") >= 0 || as_option.IndexOf("dbms=mariadb") >= 0)
            {
                lx = "replace";
                ao = "`";
            }
            else if (as_option.ToLower().IndexOf("or replace") >= 0)
            {
                lx = "insert or replace";
            }
            else if (as_option.ToLower() == "replace" || as_option.ToLower() == "mysql-replace")
            {
                lx = "replace";
                ao = "`";
            }
            else if (as_option.StartsWith("{"))
            {
                lx = "replace";
                ao = "`";


                try
                {
                    xdic cs1 = xjson.to_object(as_option.Replace("'", "\"")) as xdic;
                    path = cs1.GetString("path");
                }
                catch
                {
                }
            }

            // The folder is created whenever this point is reached, even when no file will be
            // written and even for dictionary input.
            if (path == string.Empty)
                path = NoName.ApplicationPath + "\\Temp\\";
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            if (obj1 is IDataReader)
            {
                // The using block disposes the caller's reader, so it cannot be read again after
                // this call.
                using (IDataReader v = obj1 as IDataReader)
                {
                    // Wrapping the lists in commas lets ",name," lookups match whole names only;
                    // an empty drop list becomes ",,", which matches no non-empty name.
                    as_dropcolumn = "," + as_dropcolumn.ToLower() + ",";
                    if (as_includecolumn != string.Empty)
                        as_includecolumn = "," + as_includecolumn.ToLower() + ",";
                    while (v.Read())//数据行
                    {
                        i++;
                        csvalue = string.Empty;
                        for (int ki = 0; ki < v.FieldCount; ki++)//数据列
                        {
                            if (as_includecolumn != string.Empty)
                            {
                                if (as_includecolumn.IndexOf("," + v.GetName(ki).ToLower() + ",") < 0) continue;
                            }

                            // The drop list wins over the include list; both compare lower-cased
                            // names, so "Id" matches "id".
                            if (as_dropcolumn.IndexOf("," + v.GetName(ki).ToLower() + ",") >= 0) continue;

                            // The type name such as "system.datetime" selects the SQL literal
                            // form.
                            cs = v.GetFieldType(ki).ToString().ToLower();

                            switch (cs)
                            {
                                case "system.datetime":
                                case "datetime":
                                    {
                                        sql = v.IsDBNull(ki) ? "null" : "'" + v.GetDateTime(ki).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
                                        break;
                                    }
                                case "system.date":
                                case "date":
                                    {
                                        sql = v.IsDBNull(ki) ? "null" : "'" + v.GetDateTime(ki).ToString("yyyy-MM-dd") + "'";
                                        break;
                                    }
                                case "bit":
                                case "system.boolean":
                                case "boolean":
                                    {
                                        // A null boolean becomes 0 rather than null; true and
                                        // false become 1 and 0.
                                        sql = v.IsDBNull(ki) ? "0" : ((v.GetBoolean(ki)) ? 1 : 0).ToString();
                                        break;
                                    }

                                case "int":
                                case "system.int":
                                case "system.uint64":
                                case "system.int64":
                                case "system.int32":
                                case "uint64":
                                case "int64":
                                case "system.double":
                                case "double":
                                case "system.decimal":
                                case "decimal":
                                    {
                                        // Numbers are written unquoted from ToString, so decimal
                                        // separators follow the current culture.
                                        sql = v.IsDBNull(ki) ? "null" : v[ki].ToString().Trim();
                                        break;
                                    }
                                default:
                                    {
                                        // Text is quoted with single quotes doubled, backslashes
                                        // removed and surrounding spaces trimmed.
                                        sql = v.IsDBNull(ki) ? "null" : "'" + v[ki].ToString().Replace("'", "''").Replace("\\", "").Trim() + "'";
                                        break;
                                    }
                            }

                            // Column names come from the first row only, since every row of a
                            // reader has the same fields.
                            if (i == 1)
                                cols = cols + v.GetName(ki) + ",";
                            csvalue = csvalue + sql + "," + "";
                        }

                        if (cols.EndsWith(","))
                            cols = cols.Substring(0, cols.Length - 1);
                        if (csvalue.EndsWith(","))
                            csvalue = csvalue.Substring(0, csvalue.Length - 1);


                        #region
                        // Rows collect as "(v1,v2)," tuples; the trailing comma is cut off when a
                        // statement is closed.
                        sbsql.Append("(" + csvalue + "),");
                        #endregion

                        // Every ai_length rows form one statement saved to its own numbered UTF-8
                        // file. Example: ai_length 2 and 5 rows give files 00001 (rows 1-2), 00002
                        // (rows 3-4) and 00003 (row 5).
                        if (ai_length > 0 && i > 0 && i % ai_length == 0)
                        {
                            sbsql.Length -= 1;
                            sql = lx + " into " + as_table + "(" + cols + ") values";
                            sql = sql + sbsql.ToString() + as_jw;

                            fino++;
                            finame = path + "\\" + as_table + "_" + guids + "_" + fino.ToString().PadLeft(5, '0') + ".sql";
                            using (FileStream fs = File.OpenWrite(finame))
                            {
                                byte[] bets = Encoding.UTF8.GetBytes(sql);
                                fs.Write(bets, 0, bets.Length);
                            }
                            filenames.Add(finame);

                            sbsql = new StringBuilder();
                        }
                    }//数据读取

                    // Rows left over after the last full batch go into one more file; without
                    // batching they become the single returned statement.
                    if (ai_length > 0 && i > 0 && sbsql.Length > 0)
                    {
                        sbsql.Length -= 1;
                        sql = lx + " into " + as_table + "(" + cols + ") values";
                        sql = sql + sbsql.ToString() + as_jw;

                        fino++;
                        finame = path + "\\" + as_table + "_" + guids + "_" + fino.ToString().PadLeft(5, '0') + ".sql";
                        using (FileStream fs = File.OpenWrite(finame))
                        {
                            byte[] bets = Encoding.UTF8.GetBytes(sql);
                            fs.Write(bets, 0, bets.Length);
                        }
                        filenames.Add(finame);
                    }
                    else if (sbsql.Length > 0)
                    {
                        sbsql.Length -= 1;
                        sql = lx + " into " + as_table + "(" + cols + ") values";
                        sql = sql + sbsql.ToString() + as_jw;
                    }
                }

                // Without batching the statement text is returned; with batching the result is the
                // file paths joined by ';'.
                if (ai_length <= 0) return sql;
                return string.Join(";", filenames);
            }
            // A single dictionary is wrapped as a one-row sequence. Each element below is cast to
            // xdic by the foreach, so other element types throw InvalidCastException; nulls are
            // skipped.
            if (obj1 is IDictionary)
            {
                rows = new object[] { obj1 };
            }
            else if (obj1 is IEnumerable)
            {
                rows = obj1 as IEnumerable;
            }
            else
            {
                return string.Empty;
            }
            if (rows == null) return string.Empty;



            // The lists are comma-wrapped twice, giving ",,a,b,,"; ",a," lookups still match
            // because only whole names sit between commas.
            as_dropcolumn = "," + as_dropcolumn + ",";
            if (as_includecolumn != string.Empty)
                as_includecolumn = "," + as_includecolumn + ",";

            as_dropcolumn = "," + as_dropcolumn.ToLower() + ",";
            if (as_includecolumn != string.Empty)
                as_includecolumn = "," + as_includecolumn.ToLower() + ",";


            foreach (xdic v in rows)
            {
                if (v == null) continue;
                cols = string.Empty;
                value = string.Empty;
                // Here ai_length is a required key count: rows with any other number of keys are
                // skipped, and no files are written on this path.
                if (ai_length > 0 && v.Keys.Count != ai_length) continue;
                if (as_includecolumn != string.Empty)
                {
                    // With an include list the columns follow that list's order. Its names were
                    // lower-cased above, so both the column names and the row lookups use lower
                    // case.
                    columns = as_includecolumn.Split(',');
                    foreach (string ssz in columns)
                    {
                        if (ssz == string.Empty) continue;
                        if (as_dropcolumn.IndexOf("," + ssz.ToLower() + ",") >= 0) continue;

                        if (as_includecolumn != string.Empty)
                        {
                            if (as_includecolumn.IndexOf("," + ssz.ToLower() + ",") < 0) continue;
                        }
                        cols = cols + ao + ssz + ao + ",";
                        if (v[ssz] is DBNull || v[ssz] == null)
                        {
                            value += "null,";
                        }
                        else if (v[ssz] is string)
                        {
                            // On this path a single quote inside text is replaced by '#' rather
                            // than doubled, and the text is trimmed.
                            value = value + "'" + v[ssz].ToString().Replace("'", "#").Trim() + "'" + ",";
                        }
                        else if (v[ssz] is DateTime)
                        {
                            value = value + "'" + ((DateTime)v[ssz]).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'" + ",";
                        }
                        else if (v[ssz] is TimeSpan)
                        {
                            value = value + "'" + v[ssz].ToString() + "'" + ",";
                        }
                        else if (v[ssz] is xdic || v[ssz] is List<xdic> || v[ssz] is xdic[] || v[ssz] is List<object> || v[ssz] is object[])
                        {
                            // Nested dictionaries, lists and arrays are stored as quoted JSON text
                            // with single quotes doubled.
                            value = value + "'" + xjson.to_string(v[ssz]).Replace("'", "''") + "',";
                        }
                        else
                        {
                            value = value + v[ssz].ToString().Trim() + ",";
                        }

                    }
                }
                else
                {
                    foreach (KeyValuePair<string, object> c in v)
                    {
                        if ((as_dropcolumn.IndexOf("," + c.Key.ToLower() + ",") >= 0)) continue;

                        if (as_includecolumn != string.Empty)
                        {
                            if (as_includecolumn.IndexOf("," + c.Key.ToLower() + ",") < 0) continue;
                        }
                        // Without an include list the columns follow the row's key order, with
                        // their original case, wrapped in ao (a backtick for replace modes).
                        cols = cols + ao + c.Key + ao + ",";

                        if (c.Value is DBNull || c.Value == null)
                        {
                            value += "null,";
                        }
                        else if (c.Value is string)
                        {
                            value = value + "'" + c.Value.ToString().Replace("'", "#").Trim() + "'" + ",";
                        }
                        else if (c.Value is DateTime)
                        {
                            value = value + "'" + ((DateTime)c.Value).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'" + ",";
                        }
                        else if (c.Value is xdic || c.Value is List<xdic> || c.Value is xdic[] || c.Value is List<object> || c.Value is object[])
                        {
                            value = value + "'" + xjson.to_string(c.Value).Replace("'", "''") + "',";
                        }
                        else
                        {
                            value = value + c.Value.ToString().Trim() + ",";
                        }
                    }
                }


                // A row whose columns were all excluded makes Substring throw
                // ArgumentOutOfRangeException.
                cols = cols.Substring(0, cols.Length - 1);
                value = value.Substring(0, value.Length - 1);


                // MariaDB mode emits the header once (i is 0 only for the first emitted row) and
                // then one "(values)," line per row. Example: rows a=1 and a=2 give "replace into
                // t(`a`) values", "(1),", "(2)" followed by as_jw.
                if (as_option.ToLower().IndexOf("dbms=mariadb") >= 0 || as_option.ToLower() == "mariadb")
                {
                    if (i == 0)
                    {
                        sql = lx + " into " + as_table + "(" + cols + ") values";
                        sbsql.AppendLine(sql);
                    }

                    sql = "(" + value + ")," + "";
                    sbsql.AppendLine(sql);
                }
                else if (as_option.ToLower().IndexOf("keycolumn=") >= 0)
                {
                    // Everything except "keycolumn=" is taken as the key name, so the option must
                    // contain nothing else; "keycolumn=id" guards each insert with where not
                    // exists(select 1 from t where t.id='5').
                    string kolname = as_option.ToLower().Replace("keycolumn=", "");
                    sql = lx + " into " + as_table + "(" + cols + ") select " + value;
                    sql += string.Format(" where not exists(select 1 from {0} where {0}.{1}='{2}')", as_table, kolname, v[kolname] == null ? null : v[kolname].ToString().Replace("'", "''"));
                    sql += as_jw;
                    sbsql.AppendLine(sql);
                }
                else
                {
                    sql = lx + " into " + as_table + "(" + cols + ") values(" + value + ")" + as_jw;
                    sbsql.AppendLine(sql);
                }

                // i counts emitted rows and drives the once-only MariaDB header.
                i++;
            }

            sql = sbsql.ToString();
            // Cuts the last tuple's trailing comma and newline and appends as_jw; both newline
            // forms are checked because AppendLine writes Environment.NewLine.
            if (sql.EndsWith("),\r\n")) sql = sql.Substring(0, sql.Length - 3) + as_jw;
            if (sql.EndsWith("),\n")) sql = sql.Substring(0, sql.Length - 2) + as_jw;

            return sql;


            #endregion
        }
        /// <summary>
        /// 字典，集合转update的sql语句
        /// </summary>
        /// <param name="obj1">数据</param>
        /// <param name="as_table">表名</param>
        /// <returns></returns>
        public static string to_updatesql(this object obj1, string as_table, string as_keycolumn, string as_includecolumn, string as_dropcolumn, string as_jw)
        {
            #region
            // Builds one "update ... set ... where 1=1 and key=..." statement per row, each
            // followed by as_jw and "\r\n"; as_jw gets no default here.
            string sql = string.Empty;
            string mkeyvalue = string.Empty;
            StringBuilder sbsql = new StringBuilder();
            IEnumerable rows = null;
            if (as_table == string.Empty) return string.Empty;
            if (as_keycolumn == string.Empty) return string.Empty;
            if (as_table == string.Empty) return string.Empty;

            if (obj1 is IDictionary)
            {
                rows = new object[] { obj1 };
            }
            else if (obj1 is IEnumerable)
            {
                rows = obj1 as IEnumerable;
            }
            else
            {
                return string.Empty;
            }

            // Key, include and drop lists are comma-wrapped and lower-cased for whole-name,
            // case-insensitive matching.
            as_keycolumn = "," + as_keycolumn.ToLower() + ",";
            if (as_includecolumn != string.Empty)
                as_includecolumn = "," + as_includecolumn.ToLower() + ",";
            if (as_dropcolumn != string.Empty)
                as_dropcolumn = "," + as_dropcolumn.ToLower() + ",";

            foreach (xdic v in rows)
            {
                if (v == null) continue;
                mkeyvalue = "";
                sql = "";
                foreach (KeyValuePair<string, object> c in v)
                {
                    // With an include list, key columns are kept even when they are not listed, so
                    // the where clause can still be built.
                    if (as_includecolumn != string.Empty)
                    {
                        if ((as_includecolumn.IndexOf("," + c.Key.ToLower() + ",") < 0)
                            && (as_keycolumn.IndexOf("," + c.Key.ToLower() + ",") < 0)) continue;
                    }
                    //代表要排除的键值
                    if (as_dropcolumn != string.Empty)
                        if ((as_dropcolumn.IndexOf("," + c.Key.ToLower() + ",") >= 0)) continue;
                    //代表主键列
                    if (as_keycolumn.IndexOf("," + c.Key.ToLower() + ",") >= 0)
                    {
                        // A null key value becomes "is null". Ints, Int16, Int64, double and
                        // decimal are unquoted; everything else, including DateTime through its
                        // culture-dependent ToString, is quoted with quotes doubled.
                        if (c.Value == null)
                        {
                            mkeyvalue += string.Format(" and {0} is null ", c.Key);
                        }
                        else
                        {
                            mkeyvalue += string.Format(" and {0}={2}{1}{2} ", c.Key, c.Value.ToString().Replace("'", "''"), (((c.Value is int) || (c.Value is Int16) || (c.Value is Int32) || (c.Value is Int64) || (c.Value is double) || (c.Value is decimal)) ? "" : "'"));
                        }
                    }
                    else
                    {
                        // A non-key column named "nd" in any case is never written to the set
                        // list.
                        if (c.Key.ToLower() == "nd") continue;

                        sql = sql + string.Format("{0}={2}{1}{2},", c.Key, c.Value == null ? "null" : c.Value.ToString().Replace("'", "''"), ((c.Value == null || (c.Value is int) || (c.Value is Int16) || (c.Value is Int32) || (c.Value is Int64) || (c.Value is double)) || (c.Value is decimal)) ? "" : "'");
                    }
                }

                // A row with no set columns or no key condition is skipped; any real condition is
                // longer than 5 characters.
                if (sql == string.Empty) continue;
                if (mkeyvalue.Length < 5) continue;
                mkeyvalue = " where 1=1 " + mkeyvalue;
                sql = sql.Substring(0, sql.Length - 1);

                // Example: {id:5,name:"A"} with key "id" gives "update t set name='A' where 1=1
                // and id=5 " plus as_jw and "\r\n".
                sql = "update " + as_table + " set " + sql + mkeyvalue + as_jw + "\r\n";
                sbsql.Append(sql);
            }
            return sbsql.ToString();
            #endregion
        }
        /// <summary>
        /// 字典，集合，IDataReader转insert的sql语句
        /// </summary>
        /// <param name="obj1">数据</param>
        /// <param name="as_table">表名</param>
        /// <returns></returns>
        public static string to_insertsql(this object obj1, string as_table, string as_keycolumn, string as_includecolumn, string as_dropcolumn, string as_jw)
        {
            #region
            string sql = string.Empty;
            string cols = string.Empty;
            string values = string.Empty;
            string bz = string.Empty;
            string mkeyvalue = string.Empty;
            StringBuilder sbsql = new StringBuilder();
            IEnumerable rows = null;
            if (as_table == string.Empty) return string.Empty;
            if (as_keycolumn == string.Empty) return string.Empty;
            if (as_table == string.Empty) return string.Empty;

            if (obj1 is IDictionary)
            {
                rows = new object[] { obj1 };
            }
            else if (obj1 is IEnumerable)
            {
                rows = obj1 as IEnumerable;
            }
            else
            {
                return string.Empty;
            }

            // Matching rules are the same as in to_updatesql, but key columns are also inserted as
            // ordinary columns.
            as_keycolumn = "," + as_keycolumn.ToLower() + ",";
            if (as_includecolumn != string.Empty)
                as_includecolumn = "," + as_includecolumn.ToLower() + ",";
            if (as_dropcolumn != string.Empty)
                as_dropcolumn = "," + as_dropcolumn.ToLower() + ",";

            foreach (xdic v in rows)
            {
                if (v == null) continue;
                cols = "";
                values = "";
                mkeyvalue = "";
                sql = "";
                foreach (KeyValuePair<string, object> c in v)
                {
                    if (as_includecolumn != string.Empty)
                    {
                        if ((as_includecolumn.IndexOf("," + c.Key.ToLower() + ",") < 0)
                            && (as_keycolumn.IndexOf("," + c.Key.ToLower() + ",") < 0)) continue;
                    }
                    //代表要排除的键值
                    if (as_dropcolumn != string.Empty)
                        if ((as_dropcolumn.IndexOf("," + c.Key.ToLower() + ",") >= 0)) continue;
                    //代表主键列
                    if (as_keycolumn.IndexOf("," + c.Key.ToLower() + ",") >= 0)
                    {
                        if (c.Value == null)
                        {
                            mkeyvalue += string.Format(" and {0} is null ", c.Key);
                        }
                        else
                        {
                            mkeyvalue += string.Format(" and {0}={2}{1}{2} ", c.Key, c.Value.ToString().Replace("'", "''"), (((c.Value is int) || (c.Value is Int16) || (c.Value is Int32) || (c.Value is Int64) || (c.Value is double) || (c.Value is decimal)) ? "" : "'"));
                        }
                    }
                    // "nd" is left out of the inserted columns, though as a key column it still
                    // joins the not-exists condition above.
                    if (c.Key.ToLower() == "nd") continue;
                    cols = cols + c.Key + ",";
                    if (c.Value == null)
                    {
                        values += "null,";
                    }
                    else
                    {
                        // The same numeric types as the key test are unquoted; null becomes null
                        // and everything else is quoted with quotes doubled.
                        if (((c.Value is int) || (c.Value is Int16) || (c.Value is Int32) || (c.Value is Int64) || (c.Value is double)) || (c.Value is decimal))
                        {
                            bz = "";
                        }
                        else
                        {
                            bz = "'";
                        }
                        values = values + bz + c.Value.ToString().Replace("'", "''") + bz + ",";
                    }
                }

                if (cols == string.Empty) continue;
                if (values == string.Empty) continue;
                cols = cols.Substring(0, cols.Length - 1);
                values = values.Substring(0, values.Length - 1);

                // Example: {id:5,name:"A"} with key "id" gives insert into t(id,name) select 5,'A'
                // where not exists(select 1 from t where 1=1  and id=5 ). Statements are joined
                // with no newline. A row holding no key leaves only 1=1, so the insert runs only
                // into an empty table.
                sql = string.Format("insert into {0}({1}) select {2} where not exists(select 1 from {0} where 1=1 {3}){4}", as_table, cols, values, mkeyvalue, as_jw);

                sbsql.Append(sql);
            }
            return sbsql.ToString();
            #endregion
        }
        /// <summary>
        /// 转为DataTable
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static DataTable to_datatable(this xdic obj1)
        {
            // Wraps the single dictionary as a one-row list.
            return to_datatable(new List<xdic>() { obj1 });
        }
        /// <summary>
        /// 列表转datatable
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable to_datatable(this List<xdic> list)
        {
            // Columns are the union of all keys, added by name alone in first-seen order, so the
            // DataTable gives each one its default string type.
            DataTable dt = new DataTable();
            foreach (xdic js in list)
            {
                DataRow dr = dt.NewRow();
                foreach (KeyValuePair<string, object> jz in js)
                {
                    if (!dt.Columns.Contains(jz.Key))
                    {
                        dt.Columns.Add(jz.Key);
                    }
                    dr[jz.Key] = jz.Value;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
        /// <summary>
        /// 分组合计
        /// </summary>
        /// <param name="list"></param>
        /// <param name="rowkeys"></param>
        /// <param name="colkey"></param>
        /// <param name="valuekey"></param>
        /// <returns></returns>
        public static List<xdic> SumByGroup(this List<xdic> list, string rowkeys, string colkey, string valuekey)
        {
            xdic rs = new xdic();
            List<xdic> rslist = new List<xdic>();
            // Rows are grouped by their rowkeys values joined with commas, so rows with r="n"
            // share the group "n"; groups keep their first-appearance order.
            string[] sss = rowkeys.Split(',');
            var result = list.GroupBy(d =>
            {
                xdic rows = new xdic();
                foreach (string d1 in sss)
                {
                    rows[d1] = d[d1];
                }
                return string.Join(",", sss.Select(a1 => d[a1]));
            });

            foreach (var item in result)
            {
                rs = new xdic();
                // Pivots each group into one row holding the row keys plus one column per colkey
                // value. Example: {r:n,m:jan,v:3} and {r:n,m:feb,v:4} grouped by "r" give
                // {r:n,jan:3,feb:4}. Values are assigned, not added, so a repeated colkey value
                // keeps the last.
                item.Select(d =>
                {
                    foreach (string ds in sss)
                    {
                        rs[ds] = d[ds];
                    }
                    // The column is named by d.str's text for the row's colkey entry.
                    rs[d.str(colkey)] = d[valuekey];
                    return d.str(colkey) + ":" + d[colkey];
                }).Count();
                // The Count call only forces the lazy Select to run; without it nothing is written
                // into rs.
                rslist.Add(rs);
            }
            return rslist;
        }
        /// <summary>
        /// 需要验签的接口，统一格式化生成签名
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="SecrectKey">AK/SK验证，SecrectKey为SK，AK在Token中传递</param>
        /// <returns></returns>
        public static object GenerateSign(this xdic obj1, string SecrectKey = "")
        {
            string req = string.Empty;
            string sign = string.Empty;

            // Earlier sign entries are removed first so they are never part of the hashed text;
            // the object itself is changed and returned.
            obj1.Remove("sign");
            obj1.Remove("SignKeys");
            // The sorted key names go only into SignKeys; the hashed text is the xjson
            // serialization in the dictionary's own order, plus "&AppSecrect=" and the key when
            // one is given.
            var result1 = obj1.OrderBy(s => s.Key);
            string keys = string.Join(",", result1.Select(d => d.Key));

            req = g.xjson.to_string(obj1) + (SecrectKey == string.Empty ? string.Empty : "&AppSecrect=" + SecrectKey);
            sign = xapi.md5(req);
            obj1["sign"] = sign;
            obj1["SignKeys"] = keys;
            return obj1;
        }
        /// <summary>
        /// 检测是否可以通过
        /// </summary>
        /// <param name="obj1"></param>
        public static void CheckSign(this xdic obj1, string SecrectKey = "")
        {
            string req = string.Empty;
            string sign = string.Empty;
            string signorg = string.Empty;
            string keys = string.Empty;
            string keysorg = string.Empty;
            string appid = string.Empty;

            // The received values are read before removal, because the removal below strips them
            // from obj1 and they are not put back.
            signorg = obj1.GetString("sign");
            keysorg = obj1.GetString("SignKeys");

            obj1.Remove("sign");
            obj1.Remove("SignKeys");
            var result1 = obj1.OrderBy(s => s.Key);
            keys = string.Join(",", result1.Select(d => d.Key));

            req = xjson.to_string(obj1) + (SecrectKey == string.Empty ? string.Empty : "&AppSecrect=" + SecrectKey);
            sign = xapi.md5(req);

            // The hash is checked first, then the sorted key list; either mismatch throws a
            // WarningException and a match returns normally.
            if (sign != signorg)
                throw new WarningException("签名错误1");
            if (keys != keysorg)
                throw new WarningException("签名错误2!");
        }
        public static object GetSQLJSon(this Json.SqlDataAccess sqlcn, string as_sql)
        {
            List<xdic> rs1 = new List<xdic>();
            // Every row becomes an xdic keyed by column name, with DBNull turned into null; a null
            // reader gives an empty list.
            using (IDataReader vx = sqlcn.get_reader(as_sql))
            {
                while (vx != null && vx.Read())
                {
                    xdic rs2 = new xdic();
                    for (int ki = 0; ki < vx.FieldCount; ki++)
                    {
                        if (vx[ki] is DBNull || vx[ki] == null)
                        {
                            rs2[vx.GetName(ki)] = null;
                        }
                        else if (vx[ki] is DateTime)
                        {
                            rs2[vx.GetName(ki)] = vx.GetDateTime(ki);
                        }
                        else
                        {
                            rs2[vx.GetName(ki)] = vx[ki];
                        }
                    }
                    rs1.Add(rs2);
                }
            }
            return rs1;
        }
        /// <summary>
        /// 复制我队象
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static xdic Clone(this xdic obj1)
        {
            // Deep copy by a round trip through xjson text, so each value comes back as
            // xjson.to_object parses it.
            string text = g.xjson.to_string(obj1);
            return g.xjson.to_object(text) as xdic;
        }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static IEnumerable Clone(this IEnumerable obj1)
        {
            string text = g.xjson.to_string(obj1);
            // Returns null when the parsed text is not an object array.
            return g.xjson.to_object(text) as object[];
        }
        /// <summary>
        /// 返回是否是DateTime
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="as_key"></param>
        /// <returns></returns>
        public static bool IsDateTime(this xdic obj1, string as_key)
        {
            if (obj1 == null) return false;
            if (!obj1.ContainsKey(as_key)) return false;
            if (obj1[as_key] is DateTime) return true;
            // A DateTime is accepted as is; a non-empty string counts when DateTime.Parse accepts
            // it under the current culture; any other type gives false.
            if (obj1[as_key] is string && obj1[as_key].ToString() != string.Empty)
            {
                try
                {
                    DateTime f1 = DateTime.Parse(obj1[as_key].ToString());
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 创建listview
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="sColumn"></param>
        /// <returns></returns>
        public static ListView CreateListView(this Form obj1, List<xdic> sColumn)
        {
            // The details view has a fixed first column for the checkbox and row number, then one
            // column per spec entry.
            ListView list = new ListView();
            list.View = View.Details;

            ColumnHeader ck = null;
            ck = new ColumnHeader(); ck.Text = "选择"; ck.Width = 60; ck.TextAlign = HorizontalAlignment.Right;
            list.Columns.Add(ck);
            foreach (xdic d in sColumn)
            {
                ck = new ColumnHeader();
                ck.Text = d.GetString("text") == string.Empty ? d.GetString("name") : d.GetString("text"); ;
                // The header uses "text", falling back to "name"; a width of zero or less becomes
                // 120. Each header's Tag holds its spec for ImportJson.
                ck.Width = d.GetInt32("width") <= 0 ? 120 : d.GetInt32("width");
                ck.TextAlign = HorizontalAlignment.Left;
                ck.Tag = d;
                list.Columns.Add(ck);
            }
            list.Tag = sColumn;
            return list;
        }
        /// <summary>
        /// 根据json传入
        /// </summary>
        /// <param name="listView1"></param>
        /// <param name="data"></param>
        public static void ImportJson(this ListView listView1, List<xdic> data)
        {
            int ino = 1;
            string name = string.Empty;
            string desc = string.Empty;
            if (data == null) return;
            // One item per data row, numbered from 1; the item's Tag holds its row.
            foreach (xdic cvx1 in data)
            {
                ListViewItem item1 = new ListViewItem();
                foreach (ColumnHeader cs1 in listView1.Columns)
                {
                    // Headers without an xdic Tag, such as the fixed first column, get no
                    // sub-item, so sub-items line up with the spec columns after the item's own
                    // text.
                    xdic dd = cs1.Tag as xdic;
                    if (dd == null) continue;
                    item1.Text = ino.ToString();
                    // The spec's "display" entry names the row key to show; without it the cell is
                    // empty.
                    desc = dd.GetString("display");
                    if (desc == string.Empty)
                    {
                        name = "";
                    }
                    else
                    {
                        name = cvx1.GetString(desc);
                    }
                    // The item is checked when the row's "ifchoosed" value is 1.
                    item1.Checked = cvx1.GetInt32("ifchoosed") == 1;
                    item1.SubItems.Add(name);
                }
                item1.Tag = cvx1;
                listView1.Items.Add(item1);
                ino++;
            }
        }
        /// <summary>
        /// xml转json
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static xdic ConvertXmlToJson(this XmlDocument doc)
        {
            // Each top-level node with children becomes a nested xdic under its name. Example:
            // <r><a>1</a><b><c>2</c></b></r> gives {r:{a:"1",b:{c:"2"}}}.
            xdic o = new xdic();

            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    xdic rs2 = ConvertXmlToJson(node);
                    o[node.Name] = rs2;
                }
                else
                {
                    // A childless top-level node stores its InnerText under the document node's
                    // name.
                    o[node.ParentNode.Name] = node.InnerText;
                }
            }
            return o;
        }
        /// <summary>
        /// XML 转换为JSON格式
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static xdic ConvertXmlToJson(this XmlNode doc)
        {
            // Attributes are not in ChildNodes, so they are ignored; repeated sibling names
            // overwrite, so <a>1</a><a>2</a> keeps a:"2".
            xdic o = new xdic();
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    xdic rs2 = ConvertXmlToJson(node);
                    // A node with child elements keeps its whole dictionary; a text-only node
                    // keeps its text, which its own call stored under its name.
                    o[node.Name] = node.SelectSingleNode("*") == null ? rs2[node.Name] : rs2;
                }
                else
                {
                    // A text node stores its text under its parent's name; an empty element such
                    // as <e/> also lands here and writes an empty string under its parent's name.
                    o[node.ParentNode.Name] = node.InnerText;
                }
            }
            return o;
        }
    }
}
