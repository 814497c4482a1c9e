/*
 * Three holders of public fields: str_column describes one column's type, sizes and nullability,
 * ShopeeDown pairs a table name with SQL text, and DbTable keeps a name, creation SQL and key
 * column.
 */
using System.Data.SqlClient;
namespace Jalmevik.Forest
{
    public class str_column
    {
        public string name = string.Empty;
        public int usertype = 0;
        public string coltype = string.Empty;
        public int length = 0;
        public int prec = 0;
        public int scale = 0;
        /// <summary>
        /// Defaults to true, so a column counts as nullable unless this is cleared.
        /// </summary>
        public bool alow_null = true;
    }
    public class ShopeeDown
    {
        public string tbname = string.Empty;
        public string sql = string.Empty;
        /// <summary>
        /// Sets only tbname; sql stays empty until assigned.
        /// </summary>
        public ShopeeDown(string name)
        {
            tbname = name;
        }
    }
    public class DbTable
    {
        public string name = string.Empty;
        public string CreateSQL = string.Empty;
        public string KeyColumn = string.Empty;
    }
}
