using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Json;

namespace g
{
    /// <summary>
    /// g 库的公共函数。流的读写在 StreamExtensions.cs。
    /// </summary>
    public static partial class xapi
    {
        /// <summary>
        /// UTF-8 文本的 md5，32 位小写十六进制
        /// </summary>
        public static string md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 枚举值的 [Title] 文本，没有时为其名称
        /// </summary>
        public static string get_title(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            TitleAttribute attr = fi == null ? null : (TitleAttribute)Attribute.GetCustomAttribute(fi, typeof(TitleAttribute));
            return attr == null ? value.ToString() : attr.Title;
        }
    }
}
