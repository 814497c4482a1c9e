/*
 * Starts the installer: sets up the libraries, warns about missing admin rights on Windows major
 * version 6 or later, quits if the update check returns false, fetches the update package, reads
 * the command-line flag, then runs the main window.
 */
using System;
using System.Windows.Forms;


using Jalmevik.Forest;
using Jalmevik.FWS;

namespace lorlaVia
{
    static class Program
    {
        public static String CurrentDirectory = String.Empty;

        /// <summary>
        /// Set to "YES" only when the first argument is exactly "SetIniConfig".
        /// </summary>
        public static String SetIniConfig = "NO";

        [STAThread]
        static void Main(string[] args)
        {
            F.Init("正禾系统安装程序");
            fencodings.init(null);
            HttpConnection.ApplicationKey = "YOUR_APPLICATION_KEY";

            //检查是否为管理员权限
            if (Environment.OSVersion.Version.Major >= 6)
            {
                // This only warns, and startup goes on without elevation.
                if (base_function.IsRunAsAdmin() == false)
                {
                    MsgBox.Show("Win7以上版本,请右键以管理员身份运行!");
                }
            }

            //检测升级后退出
            if (!base_function.AutoUpdate())
            {
                // When AutoUpdate returns false, the main window never opens.
                return;
            }

            base_function.GetUpdatePackage();

            if (null != args && args.Length > 0 && args[0] == "SetIniConfig")
            {
                SetIniConfig = "YES";
            }

            // This blocks until the main window closes.
            Application.Run(new w_lorlavia());
        }
    }
}
