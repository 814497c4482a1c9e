/*
 * Builds an in-memory result set from column names and value arrays: one shared column array and
 * one JsonRow per supplied array.
 */
using System.Collections.Generic;

namespace Jalmevik.Data
{
    // 一个查询结果: 字段信息与只读的数据行
    public class JsonTable : List<JsonRow>
    {
        public JsonColumnSchema[] Columns { get; private set; }

        // 以字段名与各行的值构造
        public JsonTable(string[] names, IEnumerable<object[]> rows)
        {
            Columns = new JsonColumnSchema[names.Length];
            for (int i = 0; i < names.Length; i++)
                Columns[i] = new JsonColumnSchema { Name = names[i].ToLower() };
            foreach (object[] values in rows)
            {
                JsonRow row = new JsonRow(Columns);
                row._dataFields = values;
                Add(row);
            }
        }
    }
}
