/*
 * Extension methods that move data between PowerBuilder DataWindow objects and lists of ConfigRow
 * dictionaries, using Describe, Modify and the item getters and setters of the Sybase.DataWindow
 * API. LoadConfig asks the control for every object's properties and builds one ConfigRow per
 * object. ImportJson reuses that list to decide which keys are columns and which typed setter to
 * call. ExportJson goes the other way, turning a range of rows into ConfigRows keyed by column
 * name, with optional filtering by a find expression and by column lists. The two DataStore
 * readers format one cell as text, FindAndDeleteRow removes rows matching an expression, and
 * CreateFromJson derives column definitions from the first data row. LoadConfig also changes some
 * object properties with Modify while it reads them, so ImportJson changes them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sybase.DataWindow;
using ConfigModels;
using Maxshop;
using System.Windows.Forms;

namespace Jalmevik.Forest
{
	/// <summary>
	/// Holds no state; each method works only on the control, store or data passed to it.
	/// </summary>
	public static class n_dwobject_ext
    {
        /// <summary>
        /// 从DW控件中获取配置信息
        /// </summary>
        public static List<ConfigRow> LoadConfig(this DataWindowChild idwc_child,string objname="ALL")
        {
            string ls_objects = string.Empty;
            List<ConfigRow> adw_objconfig = new List<ConfigRow>();
            string ls_objtype = string.Empty;
            string ls_band = string.Empty;
            string ls_value = string.Empty;
            // The object list comes back separated by tabs or spaces. It is turned into one comma
            // list with a comma at each end, so any single name can be found later as ",name,"
            // without matching part of a longer name.
            ls_objects = "," + idwc_child.Describe("DataWindow.Objects").Replace("\t", ",").Replace(" ", ",") + ",";
            // A null objname skips the whole loop and returns an empty list. Any other value,
            // including the default, reads every object.
            if (objname != null)
            {
                foreach (string ls_obj in ls_objects.Split(','))
                {
                    // The wrapping commas leave empty entries at both ends of the split, and these
                    // are skipped here.
                    if (ls_obj == string.Empty) continue;
                    ConfigRow dw_key = new ConfigRow();
                    try
                    {
                        ls_objtype = idwc_child.Describe(ls_obj + ".type").ToLower();
                        ls_band = idwc_child.Describe(ls_obj + ".band").ToLower();
                    }
                    catch //not include some objecttype
                    {
                        // An object whose type or band cannot be described is left out of the
                        // result entirely.
                        continue;
                    }
                    // Objects reporting no band ("?") are treated as belonging to the detail band.
                    if (ls_band == "?") ls_band = "detail";
                    // Lines and rectangles are pure drawing objects and get no ConfigRow.
                    if (ls_objtype == "line" || ls_objtype == "rectangle" ) continue;
                    dw_key["name"] = ls_obj;
                    dw_key["columnname"] = ls_obj;
                    dw_key["type"] = ls_objtype;
                    dw_key["band"] = ls_band;
                    ls_value = idwc_child.Describe(ls_obj + ".visible").ToLower();
                    // The literal "1", or a quoted value beginning with 1, counts as visible.
                    // Anything else, such as "0" or "?", is stored as 0.
                    ls_value = (ls_value == "1" || ls_value.StartsWith ("\"1") || ls_value.StartsWith ("'1"))? "1" : "0";
                    dw_key["visible"] = ls_value== "1" ? 1:0;
                    try
                    {
                        ls_value = idwc_child.Describe(ls_obj + ".alignment");
                        dw_key["alignment"] = ls_value;
                    }catch {  }
                    try
                    {
                        ls_value =ls_obj + "_t";
                        // The column title comes from a companion text object named with a "_t"
                        // suffix when one exists. For column "qty", the text of "qty_t" is used;
                        // otherwise the title falls back to the object name.
                        if (ls_objects.IndexOf("," + ls_value + ",") > 0)
                        {
                            ls_value = idwc_child.Describe(ls_obj + "_t.text");
                        }
                        else
                        {
                            ls_value = ls_obj;
                        }
                    }
                    catch
                    {
                        ls_value =ls_obj;
                    }
                    dw_key["coltitle"] = ls_value;
                    try
                    {
                        ls_value = idwc_child.Describe(ls_obj + ".x");
                        // Position and size are each stored under two keys, such as colx and x. A
                        // value that is not numeric, or is "?", leaves both keys unset.
                        if (base_function.IsNumber(ls_value)) { dw_key["colx"] = double.Parse(ls_value); dw_key["x"] = double.Parse(ls_value); }
                    }
                    catch { };
                    try
                    {
                        ls_value = idwc_child.Describe(ls_obj + ".y");
                        if (ls_value != "?" && ls_value != string.Empty) { dw_key["coly"] = double.Parse(ls_value); dw_key["y"] = double.Parse(ls_value); }
                    }
                    catch { }
                    try
                    {
                        ls_value = idwc_child.Describe(ls_obj + ".width");
                        if (ls_value != "?" && ls_value != string.Empty) { dw_key["dw_width"] = double.Parse(ls_value); dw_key["width"] = double.Parse(ls_value); }
                    }
                    catch { }
                    try
                    {
                        ls_value = idwc_child.Describe(ls_obj + ".height");
                        if (ls_value != "?" && ls_value != string.Empty) { dw_key["dw_height"] = double.Parse(ls_value); dw_key["height"] = double.Parse(ls_value); }
                    }
                    catch { }
                    try
                    {
                        ls_value = idwc_child.Describe(ls_obj + ".tag");
                        if (ls_value != "?" && ls_value != string.Empty)
                            dw_key["tag"] = ls_value;
                    }
                    catch { }
                    if (ls_objtype == "column")
                    {
                        ls_value = string.Empty;
                        // Only the base type is kept. "char(20)" becomes "char" and "decimal(2)"
                        // becomes "decimal", and the same string is stored under three keys.
                        try { ls_value = idwc_child.Describe(ls_obj + ".coltype"); if (ls_value.IndexOf("(") > 0) ls_value = ls_value.Substring(0,ls_value.IndexOf("(")); }catch { };
                        dw_key["ColumnType"] = ls_value;
                        dw_key["coltype"] = ls_value;
                        dw_key["DataType"] = ls_value;
                        try
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".key").ToLower();
                            // Yes/no flags are normalised, so any value other than "yes",
                            // including "?", is stored as "no".
                            dw_key["KeyColumn"] = (ls_value == "yes") ? "yes" : "no";
                        }
                        catch { }
                        try
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".identity").ToLower();
                            dw_key["identity"] = (ls_value == "yes") ? "yes" : "no";
                        }
                        catch { }
                        try
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".update").ToLower();
                            dw_key["updateenabled"] = (ls_value == "yes") ? "yes" : "no";
                            dw_key["update"] = (ls_value == "yes") ? "yes" : "no";
                        }
                        catch { }
                        try
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".tabsequence");
                            if (ls_value != "?" && ls_value != string.Empty) dw_key["tabsequence"] = double.Parse(ls_value);
                        }
                        catch
                        {       }
                        try
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".DDDW.name").ToLower();
                            // A drop-down name of two characters or fewer, such as "?" or a quoted
                            // empty string, means the column has no drop-down.
                            if (ls_value.Trim().Length > 2)
                            {
                                dw_key["d_dddw_name"] = ls_value;
                                ls_value = idwc_child.Describe(ls_obj + ".DDDW.AutoRetrieve").ToLower();
                                if (ls_value.ToLower() == "yes") dw_key["autoretreive"] = ls_value;
                                ls_value = idwc_child.Describe(ls_obj + ".dddw.vscrollbar").ToLower();
                                // This writes to the control. Every drop-down column found is
                                // switched to show a vertical scroll bar.
                                if (ls_value != "yes") idwc_child.Modify(ls_obj + ".dddw.vscrollbar=yes");
                            }
                        }
                        catch { }
                        try
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".format").ToLower();
                            switch (ls_value)
                            {
                                case "[general]":
                                    // The default "[general]" format is stored as an empty string,
                                    // so only explicit formats carry a value.
                                    ls_value = string.Empty;
                                    break;
                            }
                            dw_key["format"] = ls_value;
                        }
                        catch { }
                    }
                    else
                    {
                        try
                        {
                            if (ls_objtype == "compute")
                            {
                                ls_value = idwc_child.Describe(ls_obj + ".expression");
                                // A compute with a real expression is recorded, and its
                                // tabsequence is set to 3800 on the control.
                                if (ls_value.Length > 2)
                                {
                                    dw_key["expression"] = ls_value;
                                    try { idwc_child.Modify(ls_obj + ".tabsequence=3800"); }
                                    catch { }
                                }
                                //字段选择中显示序号增加处理
                                if (ls_value.ToLower().StartsWith("getrow("))
                                {
                                    // A compute whose expression starts with getrow( shows the row
                                    // number. It gets a fixed title meaning sequence number and
                                    // tabsequence 1.
                                    dw_key["coltitle"] = "序号";
                                    try { idwc_child.Modify(ls_obj + ".tabsequence=1");
                                    }
                                    catch { }
                                }
                            }
                        }catch { }

                    }
                    try
                    {
                        if (ls_objtype == "text")
                        {
                            ls_value = idwc_child.Describe(ls_obj + ".text").ToLower();
                            dw_key["text"] = ls_value;
                        }
                    }catch { }
                    adw_objconfig.Add(dw_key);
                } //for
                // Entries are ordered left to right by their x position before they are returned.
                adw_objconfig.Sort((ConfigRow row1, ConfigRow row2) => row1.GetInt32("x").CompareTo(row2.GetInt32("x")));
            }
            return adw_objconfig;
        }
        /// <summary>
        /// Returns one cell as text, chosen by the column's base type; a null cell gives an empty
        /// string. Date gives "yyyy-MM-dd", datetime gives "yyyy-MM-dd HH:mm:ss", and long gives a
        /// whole number, so 12 becomes "12".
        /// </summary>
        public static string DataStoreGetItemData(this DataStore myds, int li_current_row, string colname)
        {
            string ls_coltype = myds.Describe(colname + ".coltype");
            // The length suffix is stripped first, so "char(30)" matches the char case.
            if (ls_coltype.IndexOf("(") > 0) ls_coltype = ls_coltype.Substring(0, ls_coltype.IndexOf("("));
            string ls_ret = string.Empty;
            switch (ls_coltype)
            {
                case "date":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDate(li_current_row, colname).ToString("yyyy-MM-dd"); }
                    else { ls_ret = string.Empty; };
                    break;
                case "datetime":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDateTime(li_current_row, colname).ToString("yyyy-MM-dd HH:mm:ss"); }
                    else { ls_ret = string.Empty; };
                    break;
                case "long":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDecimal(li_current_row, colname).ToString("0"); }
                    else { ls_ret = string.Empty; };
                    break;
                case "decimal":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDouble(li_current_row, colname).ToString(); }
                    else { ls_ret = string.Empty; };
                    break;
                case "double":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDecimal(li_current_row, colname).ToString(); }
                    else { ls_ret = string.Empty; };
                    break;
                case "char":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemString(li_current_row, colname); }
                    else { ls_ret = string.Empty; };
                    break;
                default:
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemString(li_current_row, colname); }
                    else { ls_ret = string.Empty; };
                    break;
            }
            return ls_ret;
        }
        /// <summary>
        /// Has the same body as DataStoreGetItemData, so both return identical text for every
        /// column type.
        /// </summary>
        public static string DataStoreGetData(this DataStore myds, int li_current_row, string colname)
        {
            string ls_coltype = myds.Describe(colname + ".coltype");
            if (ls_coltype.IndexOf("(") > 0) ls_coltype = ls_coltype.Substring(0, ls_coltype.IndexOf("("));
            string ls_ret = string.Empty;
            switch (ls_coltype)
            {
                case "date":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDate(li_current_row, colname).ToString("yyyy-MM-dd"); }
                    else { ls_ret = string.Empty; };
                    break;
                case "datetime":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDateTime(li_current_row, colname).ToString("yyyy-MM-dd HH:mm:ss"); }
                    else { ls_ret = string.Empty; };
                    break;
                case "long":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDecimal(li_current_row, colname).ToString("0"); }
                    else { ls_ret = string.Empty; };
                    break;
                case "decimal":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDouble(li_current_row, colname).ToString(); }
                    else { ls_ret = string.Empty; };
                    break;
                case "double":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemDecimal(li_current_row, colname).ToString(); }
                    else { ls_ret = string.Empty; };
                    break;
                case "char":
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemString(li_current_row, colname); }
                    else { ls_ret = string.Empty; };
                    break;
                default:
                    if (!myds.IsItemNull(li_current_row, colname)) { ls_ret = myds.GetItemString(li_current_row, colname); }
                    else { ls_ret = string.Empty; };
                    break;
            }
            return ls_ret;
        }
        /// <summary>
        /// Start and end rows are 1-based. With both at 0, every row is exported. With only an end
        /// of 0, the single start row is exported; for example, start 5 gives row 5. An end of -1
        /// runs to the last row. An end past RowCount is cut back to RowCount.
        /// </summary>
        public static List<ConfigRow> ExportJson(this DataWindowChild idwc_child, int li_startrow, int li_endrow = 0, string option = "")
        {
            List<ConfigRow> adw_json = new List<ConfigRow>();
            xdicstring adw_option = new xdicstring();
            string ls_drop = string.Empty;
            string ls_export = string.Empty;
            // Null cells are written as null keys only when the option text contains
            // exportnull=yes, checked without regard to case. Otherwise null non-char cells are
            // left out of the row.
            bool lb_export_null = option.ToLower().IndexOf("exportnull=yes") >= 0;
            string ls_findstr = string.Empty;
            int li_findrow = 0;
            if (li_startrow == 0 && li_endrow == 0)
            {
                li_startrow = 1;
                li_endrow = idwc_child.RowCount;
            }
            else
            {
                if (li_endrow == 0) li_endrow = li_startrow;
                else if (li_endrow == -1) li_endrow = idwc_child.RowCount;
            }
            if (li_endrow > idwc_child.RowCount) li_endrow = idwc_child.RowCount;
            if (option != string.Empty)
            {
                try
                {
                    // The option is read as a query string for ExportColumn, DropColumn and
                    // FindStr. Colons in FindStr become equals signs, so "status:1" becomes
                    // "status=1".
                    ForestJson.ImportQueryString(adw_option, option);
                    ls_export = "," + adw_option["ExportColumn"] + ",";
                    ls_drop = "," + adw_option["DropColumn"] + ",";
                    ls_findstr = adw_option["FindStr"].Replace(":", "=");
                }
                catch
                {
                    // If parsing or any key lookup fails, the whole option text is used as the
                    // find expression.
                    ls_findstr = option;
                }
            }
            string is_object = idwc_child.Describe("DataWindow.Column.Count");
            string ls_column = string.Empty;
            string ls_temp = string.Empty;
            // li_findrow holds the column count here and is reused later for find results. The
            // column names are gathered by number ("#1.name", "#2.name", ...) into a comma list.
            if (base_function.IsNumber(is_object))
            {
                li_findrow = int.Parse(is_object);
                for (int li_col = 1; li_col <= li_findrow; li_col++)
                {
                    is_object = idwc_child.Describe("#" + li_col.ToString() + ".name");
                    ls_column = ls_column + is_object + ",";
                }
            }
            for (int li_row = li_startrow; li_row <= li_endrow; li_row++)
            {
                if (li_row > idwc_child.RowCount) break;
                // With a find expression, each row is tested alone by searching only that row. A
                // row that does not match is skipped, while an expression that throws lets the row
                // through.
                if (ls_findstr != string.Empty)
                {
                    try
                    {
                        li_findrow = idwc_child.FindRow(ls_findstr, li_row, li_row);
                    }
                    catch
                    {
                        li_findrow = li_row;
                    }
                    if (li_findrow <= 0) continue;
                }
                ConfigRow adw_key = new ConfigRow();
                foreach (string ls_col in ls_column.Split(','))
                {
                    // A list of two characters or fewer (",," when the option leaves it out)
                    // counts as not given; a wrapped single name like ",abc," is longer.
                    if (ls_export.Length > 2 )
                    {
                        if (ls_export.IndexOf("," + ls_col + ",") < 0)
                        {
                            continue;
                        }
                    }
                    // A column named in DropColumn is skipped even if ExportColumn lists it.
                    if(ls_drop.Length > 2 && ls_drop.IndexOf("," + ls_col + ",") >= 0)
                    {
                        continue;
                    }
                    try
                    {
                        ls_temp = idwc_child.Describe(ls_col + ".type").ToLower();
                    }
                    catch
                    {
                        continue; //ignore 
                    }
                    // Only data columns and computes are exported. The empty entry left by the
                    // trailing comma, and any other object type, is skipped here.
                    if (ls_temp != "column" && ls_temp != "compute") //非框架数据列跳过
                    {
                        continue;
                    }
                    string ls_coltype = idwc_child.Describe(ls_col+ ".coltype");
                    // Null char columns do not take the null branch. They reach the char case
                    // below and are exported as an empty string rather than null.
                    if (idwc_child.IsItemNull(li_row,ls_col) && !ls_coltype.StartsWith("char"))
                    {
                        if(lb_export_null) adw_key[ls_col] = null;
                    }else
                    {
                        int li_find = ls_coltype.IndexOf("(");
                        if (li_find > 0) ls_coltype = ls_coltype.Substring(0, li_find);
                        switch (ls_coltype)
                        {
                            case "date":
                            case "datetime":
                                // Both date and datetime are written with milliseconds, for
                                // example "2000-01-02 03:04:05.000".
                                adw_key[ls_col] = idwc_child.GetItemDateTime(li_row,ls_col).ToString("yyyy-MM-dd HH:mm:ss.fff");
                                break;
                            case "char":
                                adw_key[ls_col] = idwc_child.IsItemNull (li_row,ls_col) ? string.Empty:idwc_child.GetItemString (li_row,ls_col);
                                break;
                            default:
                                try
                                {
                                    // Any other type is tried as a decimal first. If that throws,
                                    // it is read as a string, and if that also throws, the key is
                                    // left out.
                                    adw_key[ls_col] = idwc_child.GetItemDecimal(li_row,ls_col);
                                }catch
                                {
                                    try
                                    {
                                        adw_key [ls_col] = idwc_child.IsItemNull (li_row , ls_col)?string.Empty:idwc_child.GetItemString(li_row ,ls_col);
                                    }
                                    catch { }
                                }
                                break;
                        }
                    }
                }
                // A row that passes the filter is added even when no column survives, giving an
                // empty ConfigRow.
                adw_json.Add(adw_key);
            }
            return adw_json;
        }
        /// <summary>
        /// 导入JSON到数据窗口
        /// </summary>
        /// <param name="li_row">&lt;=0追加在尾部 &gt;=1在li_row前插入</param>
        public static void ImportJson(this DataWindowChild idwc_child, object obj , int li_row)
        {
            IEnumerable<object> adw_json = null;
            string ls_column = string.Empty;
            int li_newrow = 0;
            // A single dictionary is wrapped as a one-item list. When no row is given, the target
            // row is taken from its CurrentImportRow value, or 0 if it is not a ConfigRow. Input
            // that is neither a dictionary nor an enumerable does nothing.
            if (obj is IDictionary<string, object>)
            {
                if (li_row <= 0) li_row = (obj as ConfigRow)?.GetInt32("CurrentImportRow") ?? 0;
                adw_json = new object[] { obj };
            }
            else if (obj is IEnumerable<object>)
            {
                adw_json = (obj as IEnumerable<object>);
            }else
            {
                return;
            }
            li_newrow = li_row;
            // The column definitions come from LoadConfig, so importing also applies that method's
            // Modify changes to the control.
            List<ConfigRow> adw_col_def = idwc_child.LoadConfig ("ALL");
            foreach (object o in adw_json)
            {
                ConfigRow row = o as ConfigRow;
                // Items that are not ConfigRow are skipped without inserting a row.
                if (row == null) continue;
                // InsertRow(0) appends at the end, and the returned row number becomes the target
                // for the setters below.
                if (li_row <= 0) li_row = idwc_child.InsertRow(0);
                else li_row = idwc_child.InsertRow(li_newrow);

                foreach (ConfigRow k in adw_col_def)
                {
                    ls_column = k.GetString("name");
                    if (k.GetString("Type") != "column") continue;
                    // Keys with no matching column are ignored, and columns missing from the item
                    // keep the new row's defaults.
                    if (!row.ContainsKey(ls_column)) {  continue; }
                    // A null value sets the cell to null instead of calling a typed setter.
                    if (row[ls_column] == null)
                        idwc_child.SetItemNull(li_row, ls_column);
                    else
                        switch (k.GetString("ColumnType").ToLower())
                        {
                            case "datetime":
                            case "date":
                                idwc_child.SetItemDateTime(li_row, ls_column, row.GetDateTime(ls_column));
                                break;
                            case "int":
                            case "int32":
                            case "double":
                            case "decimal":
                            case "long":
                            case "number":
                            case "int64":
                            case "short":
                                // All numeric type names are written through the double setter.
                                idwc_child.SetItemDouble(li_row, ls_column, row.GetDouble(ls_column));
                                break;
                            default:
                                idwc_child.SetItemString(li_row, ls_column, row.GetString(ls_column));
                                break;
                        }
                }
                li_row = 0;
            }
        }
        public static void FindAndDeleteRow(this DataWindowChild idwc_child, string ls_findstr)
        {
            int li_row = 0;
            // The search restarts from row 1 after each delete, because deleting shifts later rows
            // up. The loop ends once FindRow returns 0 or less.
            li_row = idwc_child.FindRow(ls_findstr, 1, idwc_child.RowCount);
            while (li_row > 0)
            {
                idwc_child.DeleteRow(li_row);
                li_row = idwc_child.FindRow(ls_findstr, 1, idwc_child.RowCount);
            }
        }
        /// <summary>
        /// 根据查询数据生成数据窗口列定义
        /// </summary>
        public static List<ConfigRow> CreateFromJson(this DataWindowControl dwo, List<ConfigRow> data)
        {
            List<ConfigRow> ret = new List<ConfigRow>();
            string ls_column = string.Empty;
            ConfigRow d = null;
            d = data.FirstOrDefault();
            // Only the first row's keys and value types are used, and an empty list returns null
            // rather than an empty list.
            if (d == null) return null;
            foreach (KeyValuePair<string,object> k in d)
            {
                // Names are lowercased and used as the column name. Each column starts with
                // defaults of decimal(4), width 300 and font size 9.
                ls_column = k.Key.ToLower();
                if (ls_column == string.Empty) continue;
                ConfigRow dwobject = new ConfigRow();
                dwobject["title"] = ls_column;
                dwobject["name"] = ls_column;
                dwobject["title"] = ls_column;
                dwobject["coltype"] = "column";
                dwobject["datatype"] = "decimal(4)";
                dwobject["width"] = 300;
                dwobject["fontsize"] = 9;
                dwobject["total"] = 0;
                // A few known column names get a char type and a drop-down data window name.
                switch (ls_column)
                {
                    case "organ":
                        dwobject["datatype"] = "char(100)";
                        dwobject["dddw"] = "d_dddw_sys_organ";
                        break;
                    case "provider":
                        dwobject["datatype"] = "char(100)";
                        dwobject["dddw"] = "d_dddw_provider";
                        break;
                    case "sort":
                        dwobject["datatype"] = "char(100)";
                        dwobject["dddw"] = "d_dddw_comm_sort";
                        break;
                    case "receid":
                        dwobject["datatype"] = "char(100)";
                        dwobject["dddw"] = "d_dddw_receiver";
                        break;
                    case "busdate":
                        dwobject["datatype"] = "datetime";
                        break;
                }
                // The runtime type of the first row's value then sets the alignment and format,
                // and for dates and other non-numbers it also replaces the datatype. A string in
                // "organ" keeps its drop-down but is aligned left. A long in "qty" keeps
                // decimal(4) with centre alignment and format "0". A double gets right alignment
                // and "0.00".
                if (k.Value is Int32 || k.Value is long)
                {
                    dwobject["align"] = "C";
                    dwobject["format"] = "0";
                }else if(k.Value is decimal || k.Value is double)
                {
                    dwobject["align"] = "R";
                    dwobject["format"] = "0.00";
                }else if(k.Value is DateTime )
                {
                    dwobject["datatype"] = "datetime";
                    dwobject["align"] = "L";
                }else
                {
                    dwobject["datatype"] = "char(100)";
                    dwobject["align"] = "L";
                }
                ret.Add(dwobject);
            }
            return ret;
        }

    }

}
