/*
 * Holds one result row as an array of boxed values paired with a same-length array of column
 * descriptions. Each name-based accessor passes the name through GetOrdinal and then calls its
 * index-based twin, so every lookup ends in a read of the same array. The typed getters either
 * cast the stored object, which throws on a mismatched type, or use as, which yields null instead.
 */
using System;

namespace Jalmevik.Data
{
    // 用于构造 JsonRow 对象。
    public class JsonColumnSchema
    {
        // 字段名，全小写
        public string Name { get; internal set; }

        // 基于数据库字段的动态类型
        public string JsonTypeName { get; internal set; }

        // 基于数据库原始字段的类型名
        public string DbTypeName { get; internal set; }

        // 基于动态类型转换后的CLR类型名
        public string ClrTypeName { get; internal set; }

        // 禁止构造
        protected internal JsonColumnSchema() { }
    }




    // 记录一个数据行
    //
    // 这是一个只读数据结构
    public class JsonRow
    {
        // 禁止初始化
        protected internal JsonRow(JsonColumnSchema[] columns)
        {
            // The schema array is kept by reference, and the value array gets one slot per column;
            // every slot starts null, so IsDBNull is true for each field until a value is stored.
            _schemaColumns = columns;
            _dataFields = new object[columns.Length];
        }

        // 获得字段数
        public int FieldCount { get { return _dataFields.Length; } }

        // 索引器属性

        public object this[int index]
        {
            get { return GetValue(index); }
        }

        public object this[string name]
        {
            get { return GetValue(name); }
        }


        // 字段个性
        internal JsonColumnSchema[] _schemaColumns { get; set; }         // 数据库字段信息
        internal object[] _dataFields { get; set; }

        // 获得 字段顺序，根据提供的字段名
        public int GetOrdinal(string name)
        {
            // Lowercasing with the current culture means a lookup only matches a column whose
            // stored Name is lowercase; when nothing matches, FindIndex returns -1 and the callers
            // fail with IndexOutOfRangeException.
            name = name.ToLower();
            return Array.FindIndex(_schemaColumns, delegate(JsonColumnSchema f)
            {
                return f.Name == name;
            });
        }

        // 获们字段名，根据输入的索引
        public string GetName(int index)
        {
            return _schemaColumns[index].Name;
        }

        public string GetJsonTypeName(int index)
        {
            return _schemaColumns[index].JsonTypeName;
        }

        public string GetJsonTypeName(string name)
        {
            return GetJsonTypeName(GetOrdinal(name));
        }

        public string GetDbTypeName(int index)
        {
            return _schemaColumns[index].DbTypeName;
        }

        public string GetDbTypeName(string name)
        {
            return GetDbTypeName(GetOrdinal(name));
        }

        public string GetClrTypeName(int index)
        {
            return _schemaColumns[index].ClrTypeName;
        }

        public string GetClrTypeName(string name)
        {
            return GetClrTypeName(GetOrdinal(name));
        }

        public bool IsDBNull(int index)
        {
            // A null slot stands for a database NULL; GetInt32, GetInt64, GetDecimal and
            // GetDateTime unbox and so throw on it, while GetString, GetBytes and GetValue return
            // null.
            return _dataFields[index] == null;
        }

        public bool IsDBNull(string name)
        {
            return IsDBNull(GetOrdinal(name));
        }

        public int GetInt32(int index)
        {
            return (int)_dataFields[index];
        }

        public int GetInt32(string name)
        {
            return GetInt32(GetOrdinal(name));
        }

        public long GetInt64(int index)
        {
            object _field = _dataFields[index];
            // An int or short is widened to long; any other boxed type must be exactly long, so a
            // boxed byte throws InvalidCastException.
            if (_field is int)
                return (int)_field;
            else if (_field is short)
                return (short)_field;
            else
                return (long)_dataFields[index];
        }

        public long GetInt64(string name)
        {
            return GetInt64(GetOrdinal(name));
        }

        /// <summary>
        /// A boxed value unboxes only to its exact type, so a boxed int 5 is unboxed as int and
        /// then converted. A NaN, infinite or out-of-range double makes the conversion throw
        /// OverflowException, and any unchecked type must already be a decimal.
        /// </summary>
        public decimal GetDecimal(int index)
        {
            // 转换前必须判断类型，因为有许多不同的concert类型可以被转为decimal。
            if (_dataFields[index] is long)
                // big integer for example.
                return (decimal)(long)_dataFields[index];
            else if (_dataFields[index] is int)
                return (decimal)(int)_dataFields[index];

            else if (_dataFields[index] is double)
                return (decimal)(double)_dataFields[index];

            else
                return (decimal)_dataFields[index];

        }

        public decimal GetDecimal(string name)
        {
            return GetDecimal(GetOrdinal(name));
        }

        public string GetString(int index)
        {
            // as gives null for a value of another type, so null here means either a database NULL
            // or a non-string field.
            return _dataFields[index] as string;
        }

        public string GetString(string name)
        {
            return GetString(GetOrdinal(name));
        }

        public DateTime GetDateTime(int index)
        {
            return (DateTime)_dataFields[index];
        }

        public DateTime GetDateTime(string name)
        {
            return GetDateTime(GetOrdinal(name));
        }

        public byte[] GetBytes(int index)
        {
            return _dataFields[index] as byte[];
        }

        public byte[] GetBytes(string name)
        {
            return GetBytes(GetOrdinal(name));
        }

        public object GetValue(int index)
        {
            return _dataFields[index];
        }

        public object GetValue(string name)
        {
            return GetValue(GetOrdinal(name));
        }



    }

}
