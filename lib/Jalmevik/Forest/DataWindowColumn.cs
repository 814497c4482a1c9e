/*
 * Holds one column's settings as plain public fields with defaults, so a caller sets only what it
 * knows and the rest stay empty strings, zeros, or true for Visible.
 */
using System;
using System.Data.SqlClient;
using Jalmevik;
namespace Jalmevik.Forest
{
    public class DataWindowColumn
    {
        public string ColumnName = string.Empty;
        public string ColTitle = string.Empty;
        public string ColumnType = string.Empty;
        public string Type = string.Empty;
        public int ColumnLength = 0;
        public int ColumnDot = 0;
        public int UserType = 0;
        public bool Visible = true;
        public string TypeName = string.Empty;
        public string KeyColumn = string.Empty;
        public string Identity = string.Empty;
        /// <summary>
        /// UpdateEnabled is a string flag rather than a bool and starts as "no" until assigned.
        /// </summary>
        public string UpdateEnabled = "no";
        public string withfh = string.Empty;
        public int dw_width = 0;
        public int dw_height = 0;
        public int x = 0;
        public int y = 0;
    }
}
