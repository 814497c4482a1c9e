using System;
using System.Collections.Generic;
using System.Data;
using Sybase.DataWindow;

namespace Jalmevik.Forest
{
    /// <summary>
    /// 项目的 DataWindow 控件: 行导出为 xdic，按键列从 xdic 更新或导入
    /// </summary>
    public class n_dwobject : DataWindowControl
    {
        /// <summary>
        /// 右键菜单项，逗号分隔，"-" 为分隔线
        /// </summary>
        public string RightMenu { get; set; }

        /// <summary>
        /// 第 al_start 到 al_end 行导出为 xdic 列表；as_columns 为空时导出全部列，as_dropcolumn 中的列不导出
        /// </summary>
        public List<g.xdic> ExportJson(int al_start, int al_end, string as_columns, string as_dropcolumn)
        {
            List<g.xdic> list = new List<g.xdic>();
            string ls_columns = "," + as_columns + ",";
            string ls_drop = "," + as_dropcolumn + ",";
            for (int i = Math.Max(al_start, 1); i <= al_end && i <= RowCount; i++)
            {
                g.xdic row = new g.xdic();
                foreach (DataColumn col in table.Columns)
                {
                    if (as_columns != string.Empty && ls_columns.IndexOf("," + col.ColumnName + ",") < 0) continue;
                    if (ls_drop.IndexOf("," + col.ColumnName + ",") >= 0) continue;
                    row[col.ColumnName] = table.Rows[i - 1].IsNull(col) ? null : table.Rows[i - 1][col];
                }
                list.Add(row);
            }
            return list;
        }

        /// <summary>
        /// 按键列(逗号分隔)找到的行更新其各列，找不到的插入新行；只写本对象有的列
        /// </summary>
        public int UpdateOrImportFromJson(List<g.xdic> list, string as_keys)
        {
            foreach (g.xdic row in list)
            {
                DataRow found = null;
                foreach (DataRow dr in table.Rows)
                {
                    bool lb_match = true;
                    foreach (string ls_key in as_keys.Split(','))
                        if (Convert.ToString(dr[ls_key]) != row.GetString(ls_key)) lb_match = false;
                    if (lb_match) { found = dr; break; }
                }
                int li_row = found == null ? InsertRow(0) : table.Rows.IndexOf(found) + 1;
                foreach (KeyValuePair<string, object> item in row)
                    if (table.Columns.Contains(item.Key)) table.Rows[li_row - 1][item.Key] = item.Value ?? DBNull.Value;
            }
            return list.Count;
        }
    }
}
