/*
 * Holds the one Encoding the program uses for text, which can be replaced by name at startup.
 */
using System.Text;

namespace Jalmevik.FWS
{
    /// <summary>
    /// 程序使用的文本编码
    /// </summary>
    public static class fencodings
    {
        public static Encoding Default = Encoding.Default;

        /// <summary>
        /// 按名称设定编码，null 为系统默认编码
        /// </summary>
        public static void init(string as_name)
        {
            // A name that Encoding.GetEncoding doesn't know throws, and Default then keeps its old
            // value.
            Default = as_name == null ? Encoding.Default : Encoding.GetEncoding(as_name);
        }
    }
}
