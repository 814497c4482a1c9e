/*
 * Shared helpers for hashing, enum titles, sockets, program start-up and Windows services. The
 * service helpers work through ServiceController and the installer class. On hosts without a
 * service control manager, listing services throws NotImplementedException, and the helpers fall
 * back to a lock file checked against /proc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Text;
using System.Windows.Forms;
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
                // The UTF-8 bytes are hashed, and 16 hash bytes at two lowercase hex digits each
                // give the 32 characters.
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
            // A value without a field of its own, such as a flags combination that prints as "A,
            // B" or an undefined number, finds no field and falls back to its ToString text.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            TitleAttribute attr = fi == null ? null : (TitleAttribute)Attribute.GetCustomAttribute(fi, typeof(TitleAttribute));
            return attr == null ? value.ToString() : attr.Title;
        }

        #region socket

        public static Socket create_tcp_socket()
        {
            // The socket is IPv4 only (InterNetwork).
            return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public static void close_socket(Socket s)
        {
            close_socket(s, false);
        }

        /// <summary>
        /// 关闭连接; 监听的 Socket 没有连接, 不必 Shutdown
        /// </summary>
        public static void close_socket(Socket s, bool listening)
        {
            if (!listening)
            {
                // Shutdown can fail on a socket that never connected or is already disposed. Those
                // errors are swallowed so that Close always runs.
                try { s.Shutdown(SocketShutdown.Both); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
            s.Close();
        }

        #endregion

        #region 程序

        public static T get_attribute<T>(Type type, bool inherit) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(type, typeof(T), inherit);
        }

        /// <summary>
        /// 入口程序集的 [AssemblyTitle], 没有时为其名称
        /// </summary>
        public static string app_title
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly();
                var attr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
                // An empty [AssemblyTitle] counts as missing, so the assembly name is used.
                return attr == null || attr.Title.Length == 0 ? asm.GetName().Name : attr.Title;
            }
        }

        /// <summary>
        /// 由服务控制管理器 (Windows) 或 mono-service 启动时为 service, 否则为 form
        /// </summary>
        public static app_run_type_enum app_run_type
        {
            get
            {
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                // On Windows a service process runs without an interactive desktop. Elsewhere only
                // the command line shows that mono-service hosts the program.
                if (windows ? !Environment.UserInteractive : Environment.CommandLine.Contains("mono-service")) return app_run_type_enum.service;
                return app_run_type_enum.form;
            }
        }

        public static void app_set_styles()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        public static bool is_runas_admin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// 以管理员身份重新启动本程序
        /// </summary>
        public static void restart_as_admin(string[] args)
        {
            // The arguments are joined with single spaces. The current process keeps running, so
            // the caller decides whether to exit once the elevated copy starts.
            ProcessStartInfo psi = new ProcessStartInfo(Application.ExecutablePath, string.Join(" ", args));
            psi.UseShellExecute = true;
            // With UseShellExecute set, the "runas" verb makes the shell ask for elevation. A
            // refused prompt surfaces as an exception from Process.Start.
            psi.Verb = "runas";
            Process.Start(psi);
        }

        #endregion

        #region 服务

        /// <summary>
        /// 已安装的服务, 未安装时为 null
        /// </summary>
        public static ServiceController get_service(string name)
        {
            ServiceController[] services;
            try
            {
                services = ServiceController.GetServices();
            }
            catch (NotImplementedException)
            {
                // 没有服务控制管理器的主机 (Mono) 上没有安装的服务
                return null;
            }
            ServiceController found = null;
            foreach (ServiceController sc in services)
            {
                // Names match without regard to case. Every controller except the first match is
                // closed here, so the caller owns the returned one and must dispose it.
                if (found == null && sc.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase)) found = sc;
                else sc.Close();
            }
            return found;
        }

        /// <summary>
        /// 服务的状态, 未安装时为 0. Mono 上由 mono-service 的锁文件 (-l:/tmp/服务名.lock) 得知服务是否在运行
        /// </summary>
        public static ServiceControllerStatus get_service_status(string name)
        {
            using (ServiceController sc = get_service(name))
            {
                // The using block disposes the controller after its status is read; a null
                // controller is allowed there.
                if (sc != null) return sc.Status;
            }
            string lockfile = Path.Combine(Path.GetTempPath(), name + ".lock");
            // The lock file holds a process id. A file reading 1234 leads to a check for
            // /proc/1234, which exists only while that process is alive.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && File.Exists(lockfile)
                && Directory.Exists("/proc/" + File.ReadAllText(lockfile).Trim()))
                return ServiceControllerStatus.Running;
            // 0 is not a defined ServiceControllerStatus member (Stopped is 1), so callers can
            // tell "not installed" from every real state.
            return 0;
        }

        public static void service_install(Assembly asm, string[] args)
        {
            // The installer arguments are the caller's options first, then the assembly path: {
            // "x" } becomes { "x", path }.
            string[] a = new string[args.Length + 1];
            args.CopyTo(a, 0);
            a[args.Length] = asm.Location;
            ManagedInstallerClass.InstallHelper(a);
        }

        public static void service_uninstall(Assembly asm, string[] args)
        {
            // Same layout with "/u" in front, which makes InstallHelper uninstall: { "x" } becomes
            // { "/u", "x", path }.
            string[] a = new string[args.Length + 2];
            a[0] = "/u";
            args.CopyTo(a, 1);
            a[args.Length + 1] = asm.Location;
            ManagedInstallerClass.InstallHelper(a);
        }

        public static void service_start(string name)
        {
            using (ServiceController sc = new ServiceController(name))
            {
                sc.Start();
                // Waits at most 30 seconds. If Running is not reached, WaitForStatus throws
                // System.ServiceProcess.TimeoutException while the service may still be starting.
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
        }

        public static void service_stop(string name)
        {
            using (ServiceController sc = new ServiceController(name))
            {
                sc.Stop();
                // As with start, a service that has not stopped within 30 seconds makes
                // WaitForStatus throw.
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
        }

        #endregion
    }
}
