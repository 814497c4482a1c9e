/*
 * Adds a configurable right-click menu to a DataWindow control and moves rows in and out as xdic
 * entries. The RightMenu setter builds the grid's context menu and sends each click to
 * RightMenuClick, which copies, searches, writes a CSV from the bound table, or presses a
 * same-text button on the parent form. ExportJson turns a 1-based row range into xdic entries, and
 * UpdateOrImportFromJson merges entries back by key columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest
{
    /// <summary>
    /// 项目的 DataWindow 控件: 行导出为 xdic，按键列从 xdic 更新或导入
    /// </summary>
    public class n_dwobject : DataWindowControl
    {
        private string is_rightmenu = string.Empty;

        /// <summary>
        /// 右键菜单项，逗号分隔，"-" 为分隔线；复制、查找、Excel导出由本控件处理，其余项交给所在窗口上文字相同的按钮
        /// </summary>
        public string RightMenu
        {
            get { return is_rightmenu; }
            set
            {
                // Null is stored as empty, and each assignment replaces the grid's menu with a
                // newly built one.
                is_rightmenu = value ?? string.Empty;
                ContextMenuStrip menu = new ContextMenuStrip();
                foreach (string ls_item in is_rightmenu.Split(','))
                {
                    // Items are taken verbatim, so spaces around commas become part of the text
                    // that must match the case labels or button text.
                    if (ls_item == "-") menu.Items.Add(new ToolStripSeparator());
                    else menu.Items.Add(ls_item, null, (sender, e) => RightMenuClick(ls_item));
                }
                grid.ContextMenuStrip = menu;
            }
        }

        /// <summary>
        /// 复制: 选中的单元格放入剪贴板；查找: 从当前行的下一行起找含有输入文字的行；Excel导出: 全部行存为 CSV；
        /// 其余项: 点击所在窗口上文字相同的按钮 (如 数据重传)
        /// </summary>
        public void RightMenuClick(string as_item)
        {
            switch (as_item)
            {
                case "复制":
                    DataObject lo_data = grid.GetClipboardContent();
                    if (lo_data != null) Clipboard.SetDataObject(lo_data);
                    break;
                case "查找":
                    string ls_find = Microsoft.VisualBasic.Interaction.InputBox("查找内容:", as_item, "", -1, -1);
                    // InputBox also returns an empty string on cancel, so cancelling ends the
                    // search too.
                    if (ls_find == string.Empty) break;
                    int li_current = grid.CurrentRow == null ? -1 : grid.CurrentRow.Index;
                    for (int i = 1; i <= grid.Rows.Count; i++)
                    {
                        // The search wraps around from the row after the current one. With 5 rows
                        // and current row 3 it checks rows 4, 0, 1, 2 and then 3. With no current
                        // row it starts at row 0.
                        int li_row = (li_current + i) % grid.Rows.Count;
                        if (!grid.Rows[li_row].Cells.Cast<DataGridViewCell>().Any(c => Convert.ToString(c.Value).IndexOf(ls_find, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                        grid.CurrentCell = grid.Rows[li_row].Cells[0];
                        break;
                    }
                    break;
                case "Excel导出":
                    SaveFileDialog dlg = new SaveFileDialog { Filter = "Excel (CSV)|*.csv", FileName = DataWindowObject + ".csv" };
                    if (dlg.ShowDialog() != DialogResult.OK) break;
                    StringBuilder sb = new StringBuilder();
                    // Every field is quoted and inner quotes are doubled, so commas and quotes in
                    // the data stay inside one field.
                    sb.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => CsvField(c.Caption))));
                    foreach (DataRow dr in table.Rows)
                        sb.AppendLine(string.Join(",", dr.ItemArray.Select(o => CsvField(Convert.ToString(o)))));
                    // The UTF-8 byte-order mark lets Excel read non-ASCII text correctly.
                    File.WriteAllText(dlg.FileName, sb.ToString(), new UTF8Encoding(true));
                    break;
                default:
                    Button lb_button = FindButton(FindForm(), as_item);
                    if (lb_button != null) lb_button.PerformClick();
                    break;
            }
        }

        /// <summary>
        /// Each child is tested before its own children, so the first matching button in control
        /// order is returned.
        /// </summary>
        private static Button FindButton(Control ac_parent, string as_text)
        {
            if (ac_parent == null) return null;
            foreach (Control lc_child in ac_parent.Controls)
            {
                if (lc_child is Button && lc_child.Text == as_text) return (Button)lc_child;
                Button lb_button = FindButton(lc_child, as_text);
                if (lb_button != null) return lb_button;
            }
            return null;
        }

        private static string CsvField(string as_value)
        {
            return "\"" + as_value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 第 al_start 到 al_end 行导出为 xdic 列表；as_columns 为空时导出全部列，as_dropcolumn 中的列不导出
        /// </summary>
        public List<g.xdic> ExportJson(int al_start, int al_end, string as_columns, string as_dropcolumn)
        {
            List<g.xdic> list = new List<g.xdic>();
            // Wrapping the lists in commas matches whole names. With "id,name", the column "id"
            // matches ",id," but a column "i" does not.
            string ls_columns = "," + as_columns + ",";
            string ls_drop = "," + as_dropcolumn + ",";
            // Rows are 1-based: the start is raised to 1, the end is capped at RowCount, and row i
            // reads table.Rows[i - 1].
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
                // A row matches only when every key column, compared as text, equals the entry's
                // value.
                foreach (DataRow dr in table.Rows)
                {
                    bool lb_match = true;
                    foreach (string ls_key in as_keys.Split(','))
                        if (Convert.ToString(dr[ls_key]) != row.GetString(ls_key)) lb_match = false;
                    if (lb_match) { found = dr; break; }
                }
                // Both branches give a 1-based row number, which is why one is subtracted when
                // writing.
                int li_row = found == null ? InsertRow(0) : table.Rows.IndexOf(found) + 1;
                // Keys the table lacks are skipped, and null values are written as DBNull.
                foreach (KeyValuePair<string, object> item in row)
                    if (table.Columns.Contains(item.Key)) table.Rows[li_row - 1][item.Key] = item.Value ?? DBNull.Value;
            }
            // Returns the number of entries processed, whether they were updated or inserted.
            return list.Count;
        }
    }
}
