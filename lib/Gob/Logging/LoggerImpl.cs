/*
 * Supplies a factory that hands its one provider list to each logger it creates, and a wrapper
 * that forwards to the process-wide default logger with preset source and category. It also holds
 * the providers. The console provider colours each line by level. The file provider opens a
 * timestamped file under a logs folder on first use and renames it when closed. The socket
 * provider discards everything.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace Gob.Logging
{
    public class LoggerFactory : ILoggerFactory
    {
        private readonly List<ILoggerProvider> Providers = new List<ILoggerProvider>();

        public void AddProvider(ILoggerProvider provider)
        {
            Providers.Add(provider);
        }

        public ILogger CreateLogger(string category)
        {
            // category is ignored. Each logger gets the factory's own list, so providers added
            // later also reach loggers created earlier.
            return new DefaultLogger(Providers);
        }

        /// <summary>
        /// Disposes nothing; providers are disposed by a logger holding the list.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class LoggerWrapper : ILogger
    {
        public LogLevel LogLevel { get; set; } = LogLevel.Verbose;

        public string Source { get; set; }

        public string Category { get; set; }

        public void Log(LogLevel level, string source, string category, params object[] args)
        {
            if (level < this.LogLevel)
                return;
            // The wrapper filters first, then the default logger and its providers filter again;
            // null arguments are replaced by Source and Category.
            Logger.Default.Log(level, source ?? this.Source, category ?? this.Category, args);
        }

        public void Dispose()
        {
        }
    }

    public class ConsoleLogger : ILoggerProvider
    {
        public LogLevel Level { get; set; } = LogLevel.Verbose;

        /// <summary>
        /// Information and any other unlisted level are printed in gray; Error is black text on
        /// red.
        /// </summary>
        public void Log(LogLevel level, string text)
        {
            if (level < this.Level)
                return;

            ConsoleColor color;
            if (level == LogLevel.Verbose)
                color = ConsoleColor.DarkGray;
            else if (level == LogLevel.Debug)
                color = ConsoleColor.DarkCyan;
            else if (level == LogLevel.Warning)
                color = ConsoleColor.Yellow;
            else if (level == LogLevel.Error)
                color = ConsoleColor.Black;
            else
                color = ConsoleColor.Gray;

            if (level == LogLevel.Error)
            {
                Console.BackgroundColor = ConsoleColor.Red;
            }
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            // Only the background is set back, to black; the foreground colour stays in effect for
            // later console output.
            if (level == LogLevel.Error)
            {
                Console.BackgroundColor = ConsoleColor.Black;
            }
        }

        public void Dispose()
        {
        }
    }

    public class FileLogger : ILoggerProvider
    {
        /// <summary>
        /// With the default Warning, lower messages are dropped, and no file is created until a
        /// message passes.
        /// </summary>
        public LogLevel Level { get; set; } = LogLevel.Warning;

        private string _filename;
        private TextWriter _writer;
        private Timer _timer;
        private const int _writer_flush_interval = 60;

        public void Log(LogLevel level, string text)
        {
            if (level < this.Level)
                return;

            // If opening fails, _writer stays null and the next passing message tries to open
            // again.
            if (_writer == null)
            {
                open();
            }
            // Without a file (the folder or file could not be created) the message is dropped.
            _writer?.WriteLine(text);
        }

        public void Dispose()
        {
            close();
            GC.SuppressFinalize(this);
        }

        private void open()
        {
            try
            {
                // The folder is relative to the current working directory.
                if (!Directory.Exists("logs"))
                {
                    Directory.CreateDirectory("logs");
                }
                // The name joins the local time to the second with 8 lowercase hex characters from
                // the first 4 bytes of a new Guid. This makes names opened within the same second
                // unlikely to collide. Closing changes the extension to .log.
                _filename = string.Format(
                    @"logs\{0:yyyyMMdd_HHmmss}_{1}.logging",
                    DateTime.Now,
                    BitConverter.ToString(Guid.NewGuid().ToByteArray(), 0, 4).Replace("-", "").ToLower()
                    );
                // The synchronized wrapper serializes writes from callers and from the flush
                // timer.
                _writer = TextWriter.Synchronized(new StreamWriter(_filename));
            }
            catch (Exception ex)
            {
                Console.WriteLine("**** 143611102 " + ex.Message);
            }
            if (_writer != null)
            {
                try
                {
                    // The timer flushes every 60 seconds, the first time after 60 seconds, so up
                    // to a minute of output can wait in the buffer.
                    _timer = new Timer(state =>
                    {
                        _writer.Flush();
                    }, null, 1000 * _writer_flush_interval, 1000 * _writer_flush_interval);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("**** 143711102 " + ex.Message);
                }
            }
        }

        private void close()
        {
            // Fields are cleared in finally blocks even when Dispose or Close throws. A later Log
            // then starts a fresh file.
            if (_timer != null)
            {
                try
                {
                    _timer?.Dispose();
                }
                finally
                {
                    _timer = null;
                }
            }
            if (_writer != null)
            {
                try
                {
                    _writer?.Close();
                }
                finally
                {
                    _writer = null;
                }
                // rename
                try
                {
                    // A failed rename leaves the file under its .logging name, and the error is
                    // ignored.
                    File.Move(_filename, Path.ChangeExtension(_filename, ".log"));
                }
                catch
                {
                }
            }
        }
    }

    public class SocketLogger : ILoggerProvider
    {
        /// <summary>
        /// Accepts any message and writes nothing.
        /// </summary>
        public LogLevel Level { get; set; } = LogLevel.Verbose;

        public void Log(LogLevel level, string text)
        {
        }

        public void Dispose()
        {
        }
    }
}
