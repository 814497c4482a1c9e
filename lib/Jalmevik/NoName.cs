/*
 * Finds where the running program lives and guesses a text file's encoding from its bytes. Both
 * path properties read the location of the entry assembly, or of the executing assembly when there
 * is no entry assembly. WarningException marks errors whose message alone is meant for the user.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Jalmevik
{
    /// <summary>
    /// 应用程序路径与文件编码
    /// </summary>
    public static class NoName
    {
        /// <summary>
        /// 主程序所在目录，不含结尾的分隔符
        /// </summary>
        public static string ApplicationPath
        {
            get { return Path.GetDirectoryName(MainModule); }
        }

        /// <summary>
        /// 主程序文件名，不含扩展名
        /// </summary>
        public static string ModuleFileName
        {
            get { return Path.GetFileNameWithoutExtension(MainModule); }
        }

        private static string MainModule
        {
            // GetEntryAssembly returns null when managed code is started from unmanaged code, so
            // the assembly that holds this class is used instead.
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location; }
        }

        /// <summary>
        /// 判断文本文件的编码: 依据 BOM，无 BOM 时合法的 UTF-8 返回 UTF8，否则返回 Encoding.Default
        /// </summary>
        public static Encoding GetType(string filename)
        {
            // The whole file is read into memory. An empty file passes every check below and is
            // reported as UTF8. A file starting FF FE is taken as UTF-16 little-endian whatever
            // bytes follow.
            byte[] lb_data = File.ReadAllBytes(filename);
            if (lb_data.Length >= 3 && lb_data[0] == 0xEF && lb_data[1] == 0xBB && lb_data[2] == 0xBF) return Encoding.UTF8;
            if (lb_data.Length >= 2 && lb_data[0] == 0xFF && lb_data[1] == 0xFE) return Encoding.Unicode;
            if (lb_data.Length >= 2 && lb_data[0] == 0xFE && lb_data[1] == 0xFF) return Encoding.BigEndianUnicode;
            try
            {
                // The decoder is strict (throwOnInvalidBytes is true), so any invalid sequence
                // throws. Plain ASCII text decodes without error and therefore counts as UTF-8.
                new UTF8Encoding(false, true).GetString(lb_data);
                return Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Default;
            }
        }
    }

    /// <summary>
    /// 提示性的异常: 调用方只向用户显示其消息
    /// </summary>
    public class WarningException : Exception
    {
        public WarningException(string message) : base(message) { }
    }
}
