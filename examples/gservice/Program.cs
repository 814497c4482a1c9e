/*
 * Starts the service host through ServiceStatusBox, passing the log port shared with the control
 * panel and the command-line arguments.
 */
using System;
using g;

namespace gservice
{
    static class Program
    {
        /// <summary>
        /// 控制面板与服务共用的日志端口
        /// </summary>
        const int _log_port = 7380;

        [STAThread]
        static void Main(string[] args)
        {
            ServiceStatusBox.Start(_log_port, args);
        }
    }
}
