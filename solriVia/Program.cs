/*
 * Starts the scale data transfer program. It initializes F with the window title, loads the
 * options, and then runs the w_scale form on this STA thread until that form closes.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.solriVia
{
    public static class Program
    {
        /// <summary>
        /// 程序目录下 solriVia.ini 的设置
        /// </summary>
        public static OptionCarry Options = null;

        [STAThread]
        static void Main()
        {
            F.Init("电子称资料传输");
            Options = new OptionCarry(NoName.ApplicationPath + "\\solriVia.ini");
            Application.Run(new w_scale());
        }
    }

    /// <summary>
    /// 线程完成时交给界面线程的结果
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Carries any result object from the worker thread; the receiver has to cast it.
        /// </summary>
        public object Object = null;
    }
}
