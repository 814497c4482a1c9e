/*
 * Converts weakly typed values such as database fields. as_string turns null and DBNull into empty
 * text; the other methods parse that text and fall back to 0, or to a given default, when it does
 * not parse.
 */
using System;

namespace Json
{
    /// <summary>
    /// 弱类型值的转换
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// null 与 DBNull 均返回空字符串
        /// </summary>
        public static string as_string(object obj)
        {
            if (obj == null || obj is DBNull) return string.Empty;
            return obj.ToString();
        }

        /// <summary>
        /// 无法转换时返回 0
        /// </summary>
        public static int as_int32(object obj)
        {
            int ret;
            if (obj is int) return (int)obj;
            // Anything other than a boxed int is parsed from its text: "42" gives 42, while
            // "12.5", a long 3000000000 or null give 0.
            return int.TryParse(as_string(obj), out ret) ? ret : 0;
        }

        /// <summary>
        /// 转换为布尔值: true/false、yes/no 与数字(非 0 为真)，其余返回 defval
        /// </summary>
        public static bool sbool(this object obj, bool defval = false)
        {
            if (obj is bool) return (bool)obj;
            string s = as_string(obj).Trim().ToLower();
            if (s == "true" || s == "yes") return true;
            if (s == "false" || s == "no") return false;
            decimal d;
            // The number is parsed in the current culture after the word checks fail, so "0.0" is
            // false and "2" is true. Empty text reaches defval.
            if (decimal.TryParse(s, out d)) return d != 0;
            return defval;
        }
    }
}
