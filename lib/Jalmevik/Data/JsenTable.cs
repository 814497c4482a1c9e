using System.Collections.Generic;

namespace Jalmevik.Data
{
    // 一个查询结果: 字段信息与只读的数据行
    public class JsenTable : List<JsenRow>
    {
        public JsenColumnSchema[] Columns { get; private set; }

        // 以字段名与各行的值构造
        public JsenTable(string[] names, IEnumerable<object[]> rows)
        {
            Columns = new JsenColumnSchema[names.Length];
            for (int i = 0; i < names.Length; i++)
                Columns[i] = new JsenColumnSchema { Name = names[i].ToLower() };
            foreach (object[] values in rows)
            {
                JsenRow row = new JsenRow(Columns);
                row._dataFields = values;
                Add(row);
            }
        }
    }
}
