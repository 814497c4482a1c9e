/*
 * Hosts a service that starts a TCP server on ListenPort, runs setup and cleanup of old files on a
 * background thread, and checks the port at intervals. When the port stops accepting connections
 * and the process runs as a Windows service, it restarts the service through a batch file.
 * StartService and StopService serve both the service callbacks and console runs. StopService
 * disposes the check timer, stops the server, then stops the periodic timers. MassTimer keeps a
 * static list of periodic jobs that StopTimers disposes together, and each job skips a tick while
 * its previous run is still busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using g;
using System.IO;
using System.Net.Sockets;
using Jalmevik.Forest;
using System.Data;
using Jalmevik.FWS;
using Jalmevik.XXX;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Net.NetworkInformation;


namespace Jalmevik.Mass
{
    public abstract class MassService<TServer> : fservice where TServer : fserver, new()
    {
        fserver _server = null;
        Timer _timer = null;
        /// <summary>
        /// Cleared by the first check-timer tick, so the FIRST text goes to s_sendmail only once
        /// per process.
        /// </summary>
        bool isfirst = true;

        protected abstract int ListenPort { get; }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        protected override void OnStop()
        {
            StopService();
        }

        internal override void StartService()
        {
            // Hooks run in this order: OnPreStart, InitService on a background thread,
            // OnBeforeListen, then the server starts listening. InitService may still be running
            // when the port opens.
            OnPreStart();

            Thread ini = new Thread(() => {
                try {
                    InitService();
                }
                catch (Exception ex) {
                    // An exception from InitService is saved here instead of ending the process,
                    // and startup goes on.
                    xerr.save_exception(ex);
                }
            });
            ini.IsBackground = true;
            ini.Start();

     

            OnBeforeListen();

            _server = Activator.CreateInstance<TServer>();
            // The listener must be up before the check timer fires, since each tick connects to
            // this same port.
            _server.start(ListenPort);

            string guid = "check-alive-" + Process.GetCurrentProcess().Id;
            // The watchdog writes its restart batch files into this folder. The background cleanup
            // removes it when it is empty, so the watchdog makes it again before it writes.
            string folderpath = NoName.ApplicationPath + "\\logs";
            if (!Directory.Exists(folderpath)) { Directory.CreateDirectory(folderpath); }
            var e = (xapi.app_run_type == global::g.app_run_type_enum.service).ToString();
            s_sendmail(e + "\r\nSTART");
            _timer = new Timer((state)=>
            {
                if (isfirst)
                {
                    isfirst = false;
                    s_sendmail(e + "\r\nFIRST");
                }
                try
                {
                    using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        // Allows up to five connection attempts. Failures 1 to 4 each sleep 2 s
                        // and the fifth rethrows, so a dead port is reported after about 8 s of
                        // waiting.
                        int retry = 0;
                        while (true)
                        {
                            try
                            {
                                socket.Connect("127.0.0.1", ListenPort);
                                socket.Shutdown(SocketShutdown.Both);
                                socket.Close();
                                break;
                            }
                            catch (Exception ex)
                            {
                                retry++;
                                if (retry < 5)
                                    Thread.Sleep(2000);
                                else
                                    throw ex;
                            }
                        }
                    }
                }
                catch (Exception e1) {
                    try
                    {
                        s_sendmail(e + "\r\n" + e1.GetType()?.ToString() +"\r\n"+e1.Message);
                        // The restart script is written only in service mode. In console mode a
                        // failed check ends after the text is passed on.
                        if (xapi.app_run_type == global::g.app_run_type_enum.service)
                        {
                            Directory.CreateDirectory(folderpath);
                            // Ticks in the file name keep it apart from an earlier script that has
                            // not yet deleted itself.
                            var filepath = folderpath + "\\restart-" + DateTime.Now.Ticks + ".bat";
                            var sb = new StringBuilder();
                            // The script issues stop twice, force-kills the process whose image
                            // name is ServiceName.exe, issues stop twice more, then start, and
                            // finally deletes its own file.
                            sb.AppendLine("net stop " + this.ServiceName);
                            sb.AppendLine("net stop " + this.ServiceName);
                            sb.AppendLine("taskkill /f /im " + this.ServiceName + ".exe /f");
                            sb.AppendLine("net stop " + this.ServiceName);
                            sb.AppendLine("net stop " + this.ServiceName);
                            sb.AppendLine("net start " + this.ServiceName);
                            sb.AppendLine("del " + filepath);
                            File.WriteAllText(filepath, sb.ToString());
                            // The returned Process is disposed right away. The script runs on its
                            // own, so the tick does not wait for the restart.
                            using (Process.Start(filepath))
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while writing or launching the script are saved, and later
                        // ticks go on checking.
                        xerr.save(ex, false);
                    }
                }
            }, null, 60 * 1000, 120 * 1000);
        }

        internal override void StopService()
        {
            // The check timer is disposed before the server stops, so no new tick starts probing a
            // port that is being closed.
            _timer?.Dispose();
            _server?.stop();
            ExitService();
        }


        protected virtual void OnPreStart()
        {

        }

        protected virtual void OnBeforeListen()
        {

        }

        protected virtual void InitService()
        {
            string temp_folder = string.Empty;

            temp_folder = NoName.ApplicationPath + "\\temp";

            if (!Directory.Exists(temp_folder))
                Directory.CreateDirectory(temp_folder);

          

            // Cleanup runs on its own background thread so InitService returns at once, and any
            // exception it throws is dropped.
            Thread clean_folder = new Thread(() =>
            {
                try
                {
                    clean_temp_folder();
                }
                catch { }
            });
            clean_folder.IsBackground = true;
            clean_folder.Start();

           
        }

        protected virtual void ExitService()
        {
            MassTimer.StopTimers();
        }
        /// <summary>
        /// Empties temp outright and removes dated subfolders older than three months from
        /// ResultFiles and wmslog. It then deletes files in logs older than three months, and the
        /// logs folder itself if that leaves it empty.
        /// </summary>
        private void clean_temp_folder()
        {
            string physicalPath = string.Empty;
            string ls_start = string.Empty;

            List<string> lostr_paths = new List<string>();

            string lastdate = string.Empty;

            // No cutoff date is given, so every file last written before now is deleted and
            // emptied subfolders are removed.
            delete_all_fso(Path.Combine(xapi.application_path, "temp"));


            physicalPath = NoName.ApplicationPath + "\\ResultFiles\\";
            lostr_paths.Add(physicalPath);

            physicalPath = NoName.ApplicationPath + "\\wmslog\\";
            lostr_paths.Add(physicalPath);

            foreach (string ls_path in lostr_paths)
            {
                if (!Directory.Exists(ls_path))
                {
                    continue;
                }
                string[] albumFolders = Directory.GetDirectories(ls_path);
                ls_start = DateTime.Today.AddMonths(-3).ToString("yyyy-MM-dd"); //从三个月之前开始删
                // GetDirectories returns full paths, and stripping the parent path (which ends in
                // a backslash) leaves the bare folder name. yyyy-MM-dd names sort in date order as
                // text, so a name below the cutoff string is an older day.
                var albumFolders_3 = albumFolders.Where(row => String.Compare(row.Replace(ls_path, ""), ls_start) < 0);

                foreach (string i in albumFolders_3)
                {
                    // The contents are emptied first because Directory.Delete without recursion
                    // removes only an empty folder. If the delete fails, the folder stays.
                    delete_all_fso(i);
                    try
                    {
                        Directory.Delete(i);
                    }
                    catch { }
                }
            }

            lastdate = DateTime.Today.AddMonths(-3).ToString("yyyy-MM-dd");
            lostr_paths = new List<string>() { NoName.ApplicationPath + "\\logs" };
            foreach (string ls_path in lostr_paths)
            {
                delete_all_fso(ls_path, lastdate);
                try
                {
                    // Succeeds only when nothing is left in logs, because this delete is not
                    // recursive.
                    Directory.Delete(ls_path);
                }
                catch { }
            }
        }

        /// <summary>
        /// Recurses into every subfolder, deletes files last written before the cutoff, and removes
        /// each subfolder that ends up empty. With lastdate empty the cutoff is now. Otherwise it
        /// is the parsed date at midnight, and if lastdate does not parse, no file at any level is
        /// deleted.
        /// </summary>
        private void delete_all_fso(string path,string lastdate="")
        {
            if (!Directory.Exists(path)) return;
            IEnumerable<string> dir = Directory.EnumerateDirectories(path);
            foreach (string p in dir)
            {
                try
                {
                    if (Directory.Exists(p))
                        delete_all_fso(p,lastdate);
                    
                    // Only an empty subfolder is removed. One that still holds newer files makes
                    // Delete throw, which is caught, and the folder is kept.
                    if (Directory.Exists(p))
                        Directory.Delete(p);

                }
                catch{}
            }

            DateTime cutoff = DateTime.Now;
            if (string.IsNullOrEmpty(lastdate) || DateTime.TryParse(lastdate,out cutoff))
            {
                if (Directory.Exists(path))
                {
                    IEnumerable<string> files = Directory.EnumerateFiles(path);
                    foreach (string f in files)
                    {
                        try
                        {
                            FileInfo file = new FileInfo(f);
                            if (file.LastWriteTime < cutoff)
                            {
                                try
                                {
                                    // Clearing the attributes first lets a read-only file be
                                    // deleted.
                                    File.SetAttributes(f, FileAttributes.Normal);
                                }
                                catch
                                {
                                }


                                File.Delete(f);
                            }

                        }
                        catch
                        {
                        }

                    }

                }
         
            }


        }

        internal static void s_sendmail(string text)
        {
        }
    }
    public class MassTimer
    {
        public delegate void TimerRouter();

        Timer __InnerTimer;
        TimerRouter __Router;
        static List<MassTimer> __Timers = new List<MassTimer>();
        bool isRunning = false;
        bool allowLog = true;

        MassTimer(TimerRouter router, bool allowLog, int dueSecond, int periodSecond)
        {
            // With debug.timer.enable set to false no inner timer is made, so the job never runs,
            // but StartTimer still adds the object to the list.
            if (!xcfg.Default.GetBoolean("debug.timer.enable", true)) return;
            __Router = router;
            this.allowLog = allowLog;
            __InnerTimer = new Timer(TimerRouterWrapper, null, dueSecond * 1000, periodSecond * 1000);
        }

        void Stop(bool remove)
        {
            if (__InnerTimer != null) { __InnerTimer.Dispose(); __InnerTimer = null; }
            // StopTimers passes false because removing items from the list while enumerating it
            // would throw. It clears the list afterward instead.
            if (remove) { __Timers.Remove(this); }
        }

        public void Stop() { Stop(true); }

        /// <summary>
        /// The due time is 0, so the first run comes at once. Here the period comes before the due
        /// time, the reverse of the constructor's order.
        /// </summary>
        public static MassTimer StartTimer(TimerRouter router, int periodSecond)
        {
            return StartTimer(router, periodSecond, 0, true);
        }

        public static MassTimer StartTimer(TimerRouter router, int periodSecond, int dueSecond)
        {
            return StartTimer(router, periodSecond, dueSecond, true);
        }

        /// <summary>
        /// Times are in seconds: StartTimer(r, 30, 10) first runs r after 10000 ms, then every
        /// 30000 ms.
        /// </summary>
        public static MassTimer StartTimer(TimerRouter router, int periodSecond, int dueSecond, bool allowLog)
        {
            MassTimer timer = new MassTimer(router, allowLog, dueSecond, periodSecond);
            __Timers.Add(timer);
            return timer;
        }

        public static void StopTimers()
        {
            foreach (MassTimer t in __Timers) { t.Stop(false); }
            __Timers.Clear();
        }

        private void TimerRouterWrapper(object state)
        {
            // Skips a tick while the previous run is still going. The flag is read and set under a
            // lock, so two threads that fire at the same moment cannot both get past it.
            lock (this)
            {
                if (isRunning) return;
                isRunning = true;
            }
            // Exceptions from the job are logged at error level so the timer keeps firing. The
            // flag is then cleared for the next tick.
            try { __Router(); }
            catch (Exception e) { global::g.xlog.write(xloglevel.error, "ERROR [Timer]\n{0}\n", e.get_ex_text()); }
            isRunning = false;
        }
    }
}
