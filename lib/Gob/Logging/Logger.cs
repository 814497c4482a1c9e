/*
 * Routes log calls from a process-wide default logger to a set of output providers, and formats
 * each message as text. Calls on Logger or on the ILogger extensions reach a DefaultLogger. It
 * drops messages below its level, formats the rest once through Build and hands the text to every
 * provider in its list. The default logger is built lazily from the "logging" section of the JSON
 * configuration, or from a single console provider when that section is unusable. It is disposed
 * whenever it is replaced and at process exit, which disposes its providers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Gob.Logging
{
    /// <summary>
    /// Values rise with severity, so every filter here keeps a message when its level is not less
    /// than the threshold. Build prints only the first letter of the name.
    /// </summary>
    public enum LogLevel : int { Verbose = 0, Debug, Information, Warning, Error }

    public interface ILogger : IDisposable
    {
        LogLevel LogLevel { get; set; }

        /// <summary>
        /// source and category are optional prefixes placed before the arguments; null leaves them
        /// out of the formatted text.
        /// </summary>
        void Log(LogLevel level, string source, string category, params object[] args);
    }

    public static class LoggerExtensions
    {
        /// <summary>
        /// These pass null for source and category, so an ILogger that fills them in itself, such
        /// as LoggerWrapper, supplies its own values.
        /// </summary>
        public static void LogVerbose(this ILogger logger, params object[] args) { logger.Log(LogLevel.Verbose, null, null, args); }
        public static void LogDebug(this ILogger logger, params object[] args) { logger.Log(LogLevel.Debug, null, null, args); }
        public static void LogInformation(this ILogger logger, params object[] args) { logger.Log(LogLevel.Information, null, null, args); }
        public static void LogWarning(this ILogger logger, params object[] args) { logger.Log(LogLevel.Warning, null, null, args); }
        public static void LogError(this ILogger logger, params object[] args) { logger.Log(LogLevel.Error, null, null, args); }
    }

    public interface ILoggerProvider : IDisposable
    {
        LogLevel Level { get; set; }

        /// <summary>
        /// Receives text already formatted by Logger.Build; each provider applies its own Level
        /// after the logger's filter.
        /// </summary>
        void Log(LogLevel level, string text);
    }

    public interface ILoggerFactory : IDisposable
    {
        void AddProvider(ILoggerProvider provider);

        ILogger CreateLogger(string category);
    }

    public static class LoggerFactoryExtensions
    {
        /// <summary>
        /// Returns the same factory so registrations can be chained; T needs a public parameterless
        /// constructor.
        /// </summary>
        public static LoggerFactory AddProvider<T>(this LoggerFactory factory) where T: ILoggerProvider, new()
        {
            factory.AddProvider(new T());
            return factory;
        }
    }

    internal class DefaultLogger : ILogger
    {
        public LogLevel LogLevel { get; set; } = LogLevel.Verbose;

        /// <summary>
        /// The constructor replaces this initializer's list with the caller's list itself, so the
        /// logger and the factory that created it share one list.
        /// </summary>
        private readonly List<ILoggerProvider> Providers = new List<ILoggerProvider>();

        public DefaultLogger(List<ILoggerProvider> providers)
        {
            Providers = providers;
        }

        public void Log(LogLevel level, string source, string category, params object[] args)
        {
            // Messages below this logger's level are dropped before any formatting; providers then
            // filter again by their own Level.
            if (level < this.LogLevel)
                return;

            var text = Logger.Build(level, source, category, args);
            foreach (var provider in Providers)
            {
                provider.Log(level, text);
            }
        }

        public void Dispose()
        {
            foreach (var provider in Providers)
            {
                provider.Dispose();
            }
            // Clearing empties the list for the factory and for any other logger built from it
            // too, since they all hold the same list.
            Providers.Clear();
            GC.SuppressFinalize(this);
        }
    }

    public static class Logger
    {
        private static ILogger _default;
        public static ILogger Default
        {
            get
            {
                if (_default == null)
                {
                    var jc = Gob.Config.JsonConfig.Default;
                    var lc = jc["logging"];
                    // When the "logging" entry is not a g.xdic, nothing is built here and the
                    // console fallback below applies.
                    if (lc is g.xdic)
                    {
                        var xDic = (g.xdic)lc;
                        var level = xDic.ToStringValue("level");
                        LogLevel llevel;
                        // A missing or unknown top-level level falls back to Verbose. This value
                        // is only the default for providers without their own level; the created
                        // logger keeps its own Verbose threshold.
                        if (!Enum.TryParse<LogLevel>(level, out llevel))
                        {
                            llevel = LogLevel.Verbose;
                        }
                        var factory = new Logging.LoggerFactory();
                        // Each "providers" entry is cast to g.xdic while the loop enumerates, so
                        // an entry of another type throws there.
                        var cfgs = (xDic["providers"] as List<object>).Cast<g.xdic>();
                        var bset = false;
                        foreach (var cfg in cfgs)
                        {
                            var pname = cfg.ToStringValue("name");
                            Logging.ILoggerProvider lp;
                            // bset records that a console provider exists. An unrecognised name
                            // adds a console provider only if no earlier entry added one,
                            // otherwise the entry is skipped. An explicit "console" entry always
                            // adds one.
                            if (pname=="console")
                            {
                                lp = new Logging.ConsoleLogger();
                                bset = true;
                            }
                            else if (pname=="file")
                            {
                                lp = new Logging.FileLogger();
                            }
                            else if (pname=="socket")
                            {
                                lp = new Logging.SocketLogger();
                            }
                            else
                            {
                                if (bset)
                                    continue;

                                lp = new Logging.ConsoleLogger();
                                bset = true;
                            }

                            level = cfg.ToStringValue("level");
                            Logging.LogLevel plevel;
                            // A provider without a parseable level inherits the top-level one;
                            // "level":"Error" at the top and none on a file entry gives the file
                            // provider Error.
                            if (!Enum.TryParse<Logging.LogLevel>(level, out plevel))
                            {
                                plevel = llevel;
                            }
                            lp.Level = plevel;

                            factory.AddProvider(lp);
                        }

                        // Assigning through the setter disposes any logger already stored; an
                        // empty provider list still yields a logger, which then writes nowhere.
                        Default = factory.CreateLogger(null);
                    }
                    if (_default == null)
                    {
                        // Reached when the configuration has no usable "logging" section.
                        SetDefault<Logging.ConsoleLogger>();
                    }
                }
                return _default;
            }
            set
            {
                // Disposing the old logger disposes its providers too, so a FileLogger closes and
                // renames its file before the new logger takes over.
                if (_default != null)
                {
                    _default.Dispose();
                }
                _default = value;
            }
        }

        static Logger()
        {
            // Closing at exit flushes and renames an open log file; a log call made after that
            // builds a new default logger.
            AppDomain.CurrentDomain.ProcessExit += (s1, e1) =>
            {
                CloseDefault();
            };
        }

        /// <summary>
        /// Replaces the default with a logger writing only to this provider; the previous logger
        /// and its providers are disposed.
        /// </summary>
        public static void SetDefault(ILoggerProvider provider)
        {
            var factory = new LoggerFactory();
            factory.AddProvider(provider);
            Default = factory.CreateLogger(null);
        }

        public static void SetDefault<T>() where T : ILoggerProvider, new()
        {
            SetDefault(new T());
        }

        public static void CloseDefault()
        {
            Default = null;
        }

        /// <summary>
        /// Produces a millisecond timestamp, the level's first letter, then source and category
        /// when given, then each argument followed by a space. For example Warning, category "db"
        /// and args "timeout", 3, null end in "W db timeout 3 NULL".
        /// </summary>
        public static string Build(LogLevel level, string source, string category, params object[] args)
        {
            var sb = new StringBuilder();

            var now = DateTime.Now;
            sb.Append(now.ToString("yyMMdd HH:mm:ss.fff "));
            sb.Append(level.ToString()[0]).Append(' ');

            if (source != null)
            {
                sb.Append(source).Append(' ');
            }
            if (category != null)
            {
                sb.Append(category).Append(' ');
            }

            byte[] bytes;
            ArraySegment<byte> seg;
            // Byte arrays and byte segments become a length header plus a hex dump on following
            // lines. Other enumerables are joined by single spaces. Strings are tested first, so
            // they are not split into characters.
            foreach (var o in args)
            {
                if (o == null)
                {
                    sb.Append("NULL");
                }
                else if (o is string)
                {
                    sb.Append(o);
                }
                else if ((bytes = o as byte[]) != null)
                {
                    // dump bytes
                    sb.Append("DUMPBYTE (").Append(bytes.Length).AppendLine(")");
                    DumpByteArray(sb, bytes, 0, bytes.Length);
                }
                else if (o is ArraySegment<byte>)
                {
                    seg = (ArraySegment<byte>)o;
                    sb.Append("DUMPBYTE (").Append(seg.Count).AppendLine(")");
                    DumpByteArray(sb, seg.Array, seg.Offset, seg.Count);
                }
                else if (o is System.Collections.IEnumerable)
                {
                    var e = (System.Collections.IEnumerable)o;
                    var bj = false;
                    foreach (var o2 in e)
                    {
                        sb.Append(o2).Append(' ');
                        bj = true;
                    }
                    // Removes the space after the last element; an empty collection adds nothing
                    // here.
                    if (bj)
                    {
                        sb.Length--;
                    }
                }
                else
                {
                    sb.Append(o);
                }
                sb.Append(' ');
            }

            // Drops the final separator. With no arguments, it removes the space after the level
            // letter, source or category instead.
            sb.Length--;
            // Indents each line following a "\r\n" with a tab, so multi-line arguments and dump
            // rows sit under the header line.
            sb.Replace("\r\n", "\r\n\t");

            return sb.ToString();
        }

        /// <summary>
        /// Writes one line in the given colour, then restores the console's default colours.
        /// </summary>
        public static void Print(string text, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ResetColor();
        }

        public static void Verbose(params object[] args) { Default.Log(LogLevel.Verbose, null, null, args); }
        public static void Debug(params object[] args) { Default.Log(LogLevel.Debug, null, null, args); }
        public static void Information(params object[] args) { Default.Log(LogLevel.Information, null, null, args); }
        public static void Warning(params object[] args) { Default.Log(LogLevel.Warning, null, null, args); }
        public static void Error(params object[] args) { Default.Log(LogLevel.Error, null, null, args); }

        public static void DumpByteArray(StringBuilder sb, byte[] buffer)
        {
            DumpByteArray(sb, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes rows of 24 bytes. Each byte is two upper-case hex digits and a space, with an
        /// extra space after every 8th byte. The row ends with the same bytes as characters:
        /// printable ASCII 32 to 126 as themselves, others as dots. A length of zero writes
        /// nothing.
        /// </summary>
        public static void DumpByteArray(StringBuilder sb, byte[] buffer, int offset, int length)
        {
            if (length == 0)
                return;

            int len = 0;
            while (len < length)
            {
                byte ch = buffer[offset + len];
                int d1 = ch >> 4;
                ht(d1);
                int d2 = ch & 0xf;
                ht(d2);
                sb.Append(' ');
                len++;

                // After the first byte no group or row check is needed, since 1 is not a multiple
                // of 8 or 24.
                if (len == 1)
                    continue;

                if (len % 8 == 0)
                    sb.Append(' ');

                // After byte 24, for example, the characters of bytes 0 to 23 follow the hex
                // columns, and a line break ends the row.
                if (len % 24 == 0)
                {
                    for (int i = len - 24; i < len; i++)
                    {
                        wx(buffer[offset + i]);
                    }
                    sb.AppendLine();
                }
            }

            // A partial last row is padded before its characters. With 5 leftover bytes the pad is
            // (24 - 5 + 1) * 3 = 60 spaces, followed by 5 characters.
            int last_odd = len % 24;
            if (last_odd > 0)
            {
                sb.Append(' ', (24 - last_odd + 1) * 3);
                for (int i = len - last_odd; i < len; i++)
                {
                    wx(buffer[offset + i]);
                }
            }
            else
            {
                // When the data ends on a full row, the last two characters are removed. Where the
                // line break is "\r\n", that is the break after the final row.
                sb.Length -= 2;
            }

            void ht(int h)
            {
                // 48 is '0' and 55 + 10 is 'A', so 0 to 9 become digits and 10 to 15 become 'A' to
                // 'F'; byte 0x4F prints as "4F".
                char ch2 = (char)((h >= 0 && h <= 9 ? 48 : 55) + h);
                sb.Append(ch2);
            }
            void wx(byte ch2)
            {
                if (ch2 >= 32 && ch2 < 127)
                {
                    sb.Append((char)ch2);
                }
                else
                {
                    sb.Append('.');
                }
            }
        }
    }
}
