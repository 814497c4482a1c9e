/*
 * Formats a log line with the current time and a three-letter level tag, prints it to the console,
 * and then raises on_write with that same line so that subscribers can forward it. The tag comes
 * from _level_names, at the slot that get_level_index works out from the level's numeric value.
 */
using System;

namespace g
{
    public class xlogwriteeventargs : EventArgs
    {
        public xloglevel level { get; set; }

        /// <summary>
        /// 带时间和级别报头的一行日志
        /// </summary>
        public string text { get; set; }
    }

    /// <summary>
    /// 日志: 写到控制台, 并通知 on_write 的订阅者 (如 netlog)
    /// </summary>
    public static class xlog
    {
        static readonly string[] _level_names = { "DBG", "INF", "NTC", "WRN", "ERR", "CRT", "ALT", "EMG" };

        public static event EventHandler<xlogwriteeventargs> on_write = null;

        public static void write(string format, params object[] args)
        {
            write(xloglevel.info, format, args);
        }

        /// <summary>
        /// 写一行日志, 报头为 "HH:mm:ss.fff LVL " 共 17 个字符
        /// </summary>
        public static void write(xloglevel level, string format, params object[] args)
        {
            // With no args the format string is used as it is, so a message that contains braces
            // but no arguments is not passed to string.Format and cannot throw there.
            string text = args.Length == 0 ? format : string.Format(format, args);
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + _level_names[get_level_index(level)] + " " + text;
            Console.WriteLine(line);
            // The handler is copied to a local first, so a subscriber that unsubscribes on another
            // thread between the null test and the call cannot cause a null call.
            var handler = on_write;
            if (handler != null) handler(null, new xlogwriteeventargs() { level = level, text = line });
        }

        /// <summary>
        /// 级别的序号: debug 为 0, emerg 为 7
        /// </summary>
        public static int get_level_index(xloglevel level)
        {
            // The index is the position of the highest set bit of the level's value, capped at 7.
            // For example, value 8 shifts to 4, 2 and 1 before reaching 0, which gives index 3.
            // Values 0 and 1 both give 0.
            int index = 0;
            while (index < 7 && ((int)level >> (index + 1)) != 0) index++;
            return index;
        }
    }
}
