using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Reflection;
using System.Configuration.Install;
using System.IO;
using g;
using System.Diagnostics;
using Jalmevik.XXX;


namespace Jalmevik.Mass
{
    public abstract class Brarodex
    {
        public static void Start(fservice service, int port)
        {
            global::g.xapi.app_run_type = global::g.xapi.hasConsole ? global::g.app_run_type_enum.console : global::g.app_run_type_enum.service;

            Jalmevik.Forest.F.Init();

            global::g.xlog.enable_file_log(xcfg.Default.GetString("log.file.level").get_level_enum(global::g.xloglevel.error));

            if (global::g.xapi.app_run_type == global::g.app_run_type_enum.console)
                global::g.xlog.enable_console_log(xcfg.Default.GetString("log.console.level").get_level_enum(global::g.xloglevel.trace));

            global::g.xlog.enable_net_log(xcfg.Default.GetString("log.net.level").get_level_enum(), port);
            ShowBanner();
            if (global::g.xapi.app_run_type == global::g.app_run_type_enum.service)
            {
                // SERVICE
                ServiceBase[] ServicesToRun = new ServiceBase[] { service };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                // CONSOLE
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length == 2)
                {
                    CheckStart(service.ServiceName);
                }
                else if (args.Length == 3)
                {
                    CheckInstall(service.ServiceName);
                }
                else
                {
                    Thread t = new Thread(service.StartService);
                    t.Start();
                    Console.WriteLine("+----------------------------------------------------------+");
                    Console.WriteLine("|  Press <ENTER> key to exit...                            |");
                    Console.WriteLine("+----------------------------------------------------------+");
                    Console.ReadLine();
                    service.StopService();
                    t.Join();
                }
            }
        }

        static void ShowBanner()
        {
            var p = Process.GetCurrentProcess();
            xlog.write(xloglevel.info, "------------------------------------------------------------");
            xlog.write(xloglevel.info, "Version: {0} <{1}>", p.MainModule.FileVersionInfo.FileVersion,
#if DEBUG
                        "DEBUG"
#else
                        "RELEASE"
#endif
            );
            xlog.write(xloglevel.info, "Path: {0}", p.MainModule.FileName);
            xlog.write(xloglevel.info, "Built: {0}", new FileInfo(p.MainModule.FileName).LastWriteTime.ToString("yyyy.MM.dd HH:mm:ss"));
            xlog.write(xloglevel.info, "PID: {0}", p.Id);
        }

        static ServiceController GetService(string svcname)
        {
            ServiceController[] scs = ServiceController.GetServices();
            foreach (ServiceController sc in scs)
                if (sc.ServiceName == svcname) return sc;
            return null;
        }

        static void CheckStart(string svcname)
        {
            ServiceController sc = GetService(svcname);
            if (sc == null)
            {
                CheckInstall(svcname);
                return;
            }

            xlog.write("service {0} status: {1}", svcname, sc.Status.ToString().ToLower());

            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                if (MessageBox.Show("服务尚未启动。是否启动?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    try
                    {
                        xlog.write("starting service {0} ...", svcname);
                        sc.Start();
                        xlog.write("service started");
                        MessageBox.Show("服务启动成功。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception e)
                    {
                        xlog.write("ERROR CheckStart/start: <{0}> {1}\r\n{2}", e.GetType().ToString(), e.Message, e.StackTrace);
                        MessageBox.Show("无法启动服务。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else if (sc.Status == ServiceControllerStatus.Running)
            {
                if (MessageBox.Show("服务已经启动。是否停止?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    try
                    {
                        xlog.write("stopping service {0} ...", svcname);
                        sc.Stop();
                        xlog.write("service stopped");
                        MessageBox.Show("服务停止成功。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception e)
                    {
                        xlog.write("ERROR CheckStart/stop: <{0}> {1}\r\n{2}", e.GetType().ToString(), e.Message, e.StackTrace);
                        MessageBox.Show("无法停止服务。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("服务当前状态: " + sc.Status.ToString(), svcname, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            sc.Close();
        }

        static void CheckInstall(string svcname)
        {
            ServiceController sc = GetService(svcname);

            xlog.write("service {0} status: {1}", svcname, (sc == null ? "not installed" : "installed"));

            if (sc == null)
            {
                if (MessageBox.Show("服务没有安装。是否安装?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    InstallService(svcname);
                }
            }
            else
            {
                if (MessageBox.Show("服务已经安装。是否卸载?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    UninstallService(svcname);
                }
                sc.Close();
            }
        }

        static void InstallService(string svcname)
        {
            // 安装服务
            xlog.write("starting install service {0} ...", svcname);
            try
            {
                AssemblyInstaller installer = new AssemblyInstaller(Assembly.GetEntryAssembly(), null);
                System.Collections.IDictionary savedState = new System.Collections.Hashtable();
                installer.Install(savedState);
                installer.Commit(savedState);
                xlog.write("installed successfully.");
            }
            catch (Exception e)
            {
                xlog.write("ERROR InstallService/install: ({0}) {1}", e.GetType().ToString(), e.Message);
                MessageBox.Show("服务安装失败。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 启动服务
            xlog.write("starting service {0} ...", svcname);
            try
            {
                ServiceController sc = new ServiceController(svcname);
                sc.Start();
                sc.Close();
                xlog.write("service started.");
                MessageBox.Show("服务已经安装并启动成功。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                xlog.write("ERROR InstallService/start: ({0}) {1}", e.GetType().ToString(), e.Message);
                MessageBox.Show("服务安装成功，但启动失败。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static void UninstallService(string svcname)
        {
            // 停止服务
            xlog.write("stopping service {0} ...", svcname);
            try
            {
                ServiceController sc = new ServiceController(svcname);
                if (sc.Status == ServiceControllerStatus.Running) sc.Stop();
                sc.Close();
                xlog.write("service stopped.");
            }
            catch (Exception e)
            {
                xlog.write("ERROR UninstallService/stop: ({0}) {1}", e.GetType().ToString(), e.Message);
                MessageBox.Show("服务停止失败。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 卸载服务
            xlog.write("starting uninstall service {0} ...", svcname);
            try
            {
                AssemblyInstaller installer = new AssemblyInstaller(Assembly.GetEntryAssembly(), null);
                System.Collections.IDictionary savedState = new System.Collections.Hashtable();
                installer.Uninstall(savedState);
                xlog.write("uninstalled successfully.");
                MessageBox.Show("服务已经停止并卸载成功。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                xlog.write("ERROR UninstallService/uninstall: ({0}) {1}", e.GetType().ToString(), e.Message);
                MessageBox.Show("服务已经停止但卸载可能不成功。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
