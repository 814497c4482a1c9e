/*
 * Defines string-keyed dictionaries whose lookups do not throw for missing keys. g.xdic holds
 * object values, returns null for a missing key and converts values on demand by parsing their
 * ToString() text, falling back to a default. Json.xdic<T> returns a fresh new T() for missing
 * keys, and Json.xdicstring returns an empty string for missing or null values and stores null as
 * empty. xdic and xdicstring compare keys by current culture, ignoring case by default. The
 * indexers hide the Dictionary ones, so they apply only when the variable is typed as the derived
 * class.
 */
using System;
using System.Collections.Generic;

namespace g
{
    /// <summary>
    /// 针对字符串索引集合的弱类型字典对象。
    /// 根据指定的键提取对应的值，并根据需要进行转换。
    /// 不存在的键均返回值类型的默认值，或 null。
    /// </summary>
    public class xdic : Dictionary<string, object>
    {
        public string GetString(string name) => ToStringValue(name);
        public int GetInt32(string name) => ParseInt32(name);
        public decimal GetDecimal(string name) => ParseDecimal(name);
        public DateTime GetDateTime(string name) => ParseDateTime(name);
        /// <summary>
        /// Parses the value's ToString() text with double.TryParse in the current culture,
        /// returning 0 when the key is missing, the value is null or the text does not parse.
        /// </summary>
        public double GetDouble(string name) => GetValue<double>(name, 0d, double.TryParse);
        public string str(string name) => ToStringValue(name);
        /// <summary>
        /// Hands back the raw value through the null-on-missing indexer, with no conversion.
        /// </summary>
        public object GetValue(string name) => this[name];

        /// <summary>
        /// 实例化一个忽略大小写的字典对象
        /// </summary>
        public xdic() : this(true) { }
        /// <summary>
        /// 实例化一个字典对象
        /// </summary>
        /// <param name="ignoreCase">是否忽略大小写</param>
        public xdic(bool ignoreCase) : base(ignoreCase ? StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture) { }

        /// <summary>
        /// 实例化一个忽略大小写的字典对象并载入指定的参数行
        /// </summary>
        /// <param name="args"></param>
        public xdic(params object[] args) : this(true, args) { }
        /// <summary>
        /// 实例化一个字典对象
        /// </summary>
        /// <param name="args"></param>
        public xdic(bool ignoreCase, params object[] args) : this(ignoreCase)
        {
            // Arguments alternate key and value: new xdic("a", 1, "b", null) stores a=1 and
            // b=null, and a repeated key keeps its last value. An odd count throws
            // ArgumentOutOfRangeException and a non-string key ArgumentException; a single bool
            // such as new xdic(false) binds to the bool constructor instead.
            if (args.Length % 2 != 0) throw new ArgumentOutOfRangeException();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!(args[i] is string)) throw new ArgumentException();
                this[args[i] as string] = args[i + 1];
            }
        }

        /// <summary>
        /// 提取指定的值，如果没有指定就返回 null
        /// </summary>
        public new object this[string key]
        {
            get
            {
                // Reading through an xdic-typed reference gives null for a missing key; through a
                // Dictionary<string, object> reference the base indexer still throws
                // KeyNotFoundException.
                if (this.ContainsKey(key)) return base[key];
                return null;
            }
            set
            {
                base[key] = value;
            }
        }


        public delegate bool TryParser<T>(string s, out T val);

        /// <summary>
        /// 提取指定键的值，并尝试转换为字符串
        /// 如果指定的键不存在，则返回空字符串
        /// 如果指定的键存在但值为 null，则也返回空字符串
        /// </summary>
        public string ToStringValue(string name)
        {
            // A key stored with a null value and a missing key both give an empty string.
            if (!ContainsKey(name)) return string.Empty;
            object val = this[name];
            if (val == null) return string.Empty;
            return val.ToString();
        }

        public int ParseInt32(string name) => GetValue<int>(name, 0, int.TryParse);
        public decimal ParseDecimal(string name) => GetValue<decimal>(name, decimal.Zero, decimal.TryParse);
        public DateTime ParseDateTime(string name) => GetValue<DateTime>(name, DateTime.MinValue, DateTime.TryParse);

        /// <summary>
        /// Every value goes through its ToString() text: a stored int 42 becomes "42" and parses to
        /// 42, while "abc" gives defval; parsers such as DateTime.TryParse use the current culture.
        /// </summary>
        public T GetValue<T>(string name, T defval, TryParser<T> parser)
        {
            if (!ContainsKey(name)) return defval;
            object val = this[name];
            if (val == null) return defval;
            T ret;
            if (parser(val.ToString(), out ret)) return ret;
            return defval;
        }
    }
}

namespace Json
{
    public class xdic<T> : Dictionary<string, T> where T : new()
    {
        public new T this[string key]
        {
            get
            {
                // The new T() for a missing key is returned but not stored, so changes made to it
                // are lost unless it is assigned back.
                if (this.ContainsKey(key)) return base[key];
                return new T();
            }
            set
            {
                base[key] = value;
            }
        }
    }


    /// <summary>
    /// 针对字符串索引集合的弱类型字典对象。
    /// 根据指定的键提取对应的字符串值。
    /// 不存在的键均返回空字符串，而不是 null。
    /// </summary>
    public class xdicstring : Dictionary<string, string>
    {

        /// <summary>
        /// 实例化一个忽略大小写的弱类型字符串字典对象
        /// </summary>
        public xdicstring() : this(true) { }
        /// <summary>
        /// 实例化一个弱类型字符串字典对象
        /// </summary>
        /// <param name="ignoreCase">是否忽略大小写</param>
        public xdicstring(bool ignoreCase) : base(ignoreCase ? StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture) { }

        /// <summary>
        /// 实例化一个忽略大小写的弱类型字符串字典对象并载入指定的参数行
        /// </summary>
        /// <param name="args">键值对列表，偶数位置均必须为字符串类型</param>
        public xdicstring(params object[] args) : this(true, args) { }
        /// <summary>
        /// 实例化一个弱类型字符串字典对象
        /// </summary>
        /// <param name="args">键值对列表，偶数位置均必须为字符串类型</param>
        public xdicstring(bool ignoreCase, params object[] args) : this(ignoreCase)
        {
            if (args.Length % 2 != 0) throw new ArgumentOutOfRangeException();
            for (int i = 0; i < args.Length; i += 2)
            {
                // Both keys and values are converted with ToString(), so new xdicstring("port",
                // 80) stores the string "80".
                this[args[i].ToString()] = args[i + 1].ToString();
            }
        }


        /// <summary>
        /// 提取指定的键对应的值，如果该键不存在或值为 null，则返回空字符串，而不是 null。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new string this[string key]
        {
            get
            {
                // Missing keys and stored nulls both read as empty, so callers never get null from
                // this indexer.
                string str = ContainsKey(key) ? base[key] : null;
                if (str == null) { str = string.Empty; }
                return str;
            }
            // Null is stored as an empty string, so no value in the dictionary is ever null.
            set => base[key] = (value ?? string.Empty);
        }

    }
}
