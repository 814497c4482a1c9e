// Stand-in for DataWindow .NET (Sybase.DataWindow): the DataWindowControl members and enums the
// code calls, as a small working control on a DataGridView. A DataWindow object is read from a
// plain definition file "<DataWindowObject>.dw" beside the program: a line "select=<SQL>" and one
// line "column=<name>,<char|number>,<heading>" per column, in the order of the SELECT.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Sybase.DataWindow
{
    [Flags]
    public enum DataWindowScrollBars { None = 0, HScrollBar = 1, VScrollBar = 2, Horizontal = 1, Vertical = 2, Both = 3 }

    public enum FileSaveAsType { Text, Csv }

    public class DataWindowControl : UserControl
    {
        protected readonly DataGridView grid = new DataGridView();
        protected DataTable table = new DataTable();
        private string is_dataobject = string.Empty;
        private string is_select = string.Empty;

        public DataWindowControl()
        {
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.RowHeadersVisible = false;
            grid.ColumnAdded += (s, e) => e.Column.HeaderText = table.Columns[e.Column.DataPropertyName].Caption;
            Controls.Add(grid);
        }

        /// <summary>
        /// LibraryList is only stored here; the real control loads DataWindow objects from the
        /// libraries it lists, while this stub reads a .dw file instead.
        /// </summary>
        public string LibraryList { get; set; }
        public Icon Icon { get; set; }

        public DataWindowScrollBars ScrollBars
        {
            get { return (DataWindowScrollBars)(int)grid.ScrollBars; }
            set { grid.ScrollBars = (ScrollBars)(int)value; }
        }

        /// <summary>
        /// 读取对象的定义文件，建立各列；空名或找不到定义时没有列
        /// </summary>
        public string DataWindowObject
        {
            get { return is_dataobject; }
            set
            {
                is_dataobject = value ?? string.Empty;
                is_select = string.Empty;
                table = new DataTable();
                string ls_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, is_dataobject + ".dw");
                if (is_dataobject != string.Empty && File.Exists(ls_file))
                {
                    foreach (string ls_line in File.ReadAllLines(ls_file, Encoding.UTF8))
                    {
                        if (ls_line.StartsWith("select=")) is_select = ls_line.Substring(7);
                        if (!ls_line.StartsWith("column=")) continue;
                        string[] ls_col = ls_line.Substring(7).Split(',');
                        DataColumn col = table.Columns.Add(ls_col[0], ls_col[1] == "number" ? typeof(double) : typeof(string));
                        col.Caption = ls_col.Length > 2 ? ls_col[2] : ls_col[0];
                    }
                }
                grid.DataSource = table;
            }
        }

        public int RowCount
        {
            get { return table.Rows.Count; }
        }

        /// <summary>
        /// 只认 DataWindow.Table.Select，其余属性返回 "?"
        /// </summary>
        public string Describe(string as_property)
        {
            // The real Describe returns "!" for an invalid property and "?" only for a property
            // with no value; this stub returns "?" for every property except the SELECT.
            return as_property == "DataWindow.Table.Select" ? is_select : "?";
        }

        /// <summary>
        /// 按列的顺序导入 CSV 文本，返回导入的行数
        /// </summary>
        public int ImportString(string as_text, FileSaveAsType as_type)
        {
            int li_rows = 0;
            foreach (string ls_line in as_text.Replace("\r\n", "\n").Split('\n'))
            {
                if (ls_line == string.Empty) continue;
                List<string> ls_fields = SplitCsv(ls_line, as_type == FileSaveAsType.Csv ? ',' : '\t');
                DataRow row = table.NewRow();
                for (int i = 0; i < ls_fields.Count && i < table.Columns.Count; i++)
                    if (ls_fields[i] != string.Empty) row[i] = ls_fields[i];
                table.Rows.Add(row);
                li_rows++;
            }
            return li_rows;
        }

        private static List<string> SplitCsv(string as_line, char ac_sep)
        {
            List<string> ls_fields = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool lb_quoted = false;
            for (int i = 0; i < as_line.Length; i++)
            {
                char c = as_line[i];
                if (c == '"' && lb_quoted && i + 1 < as_line.Length && as_line[i + 1] == '"') { sb.Append('"'); i++; }
                else if (c == '"') lb_quoted = !lb_quoted;
                else if (c == ac_sep && !lb_quoted) { ls_fields.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            ls_fields.Add(sb.ToString());
            return ls_fields;
        }

        /// <summary>
        /// 在第 al_start 到 al_end 行中找第一个符合表达式的行，行号从 1 起，找不到返回 0
        /// </summary>
        public int FindRow(string as_expression, int al_start, int al_end)
        {
            // The expression goes to DataTable.Select, so it uses ADO.NET filter syntax rather
            // than DataWindow expressions. Only forward ranges match here, whereas the real
            // FindRow searches backward when al_end is below al_start.
            int li_found = 0;
            foreach (DataRow row in table.Select(as_expression))
            {
                int li_row = table.Rows.IndexOf(row) + 1;
                if (li_row >= al_start && li_row <= al_end && (li_found == 0 || li_row < li_found)) li_found = li_row;
            }
            return li_found;
        }

        public string GetItemString(int al_row, string as_column)
        {
            return IsItemNull(al_row, as_column) ? null : Convert.ToString(table.Rows[al_row - 1][as_column]);
        }

        public double GetItemDouble(int al_row, string as_column)
        {
            return IsItemNull(al_row, as_column) ? 0 : Convert.ToDouble(table.Rows[al_row - 1][as_column]);
        }

        public bool IsItemNull(int al_row, string as_column)
        {
            return table.Rows[al_row - 1].IsNull(as_column);
        }

        public int SetItemDouble(int al_row, string as_column, double adb_value)
        {
            table.Rows[al_row - 1][as_column] = adb_value;
            return 1;
        }

        public int InsertRow(int al_row)
        {
            DataRow row = table.NewRow();
            if (al_row <= 0 || al_row > table.Rows.Count) table.Rows.Add(row);
            else table.Rows.InsertAt(row, al_row - 1);
            return table.Rows.IndexOf(row) + 1;
        }

        public void SetRedrawOff()
        {
            grid.SuspendLayout();
            table.BeginLoadData();
        }

        public void SetRedrawOn()
        {
            table.EndLoadData();
            grid.ResumeLayout();
            grid.Invalidate();
        }

        public int Reset()
        {
            table.Rows.Clear();
            return 1;
        }
    }
}
