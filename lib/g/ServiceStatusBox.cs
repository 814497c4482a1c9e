/*
 * Runs the same executable either as the Windows services it contains or as an elevated WinForms
 * controller for them, depending on xapi.app_run_type. In service mode, Start builds the services
 * by reflection and hands them to ServiceBase.Run between netlog.Start and netlog.Stop. In desktop
 * mode, the form lists each serviceinstaller subclass that carries ServiceInstallerAttribute and
 * polls its state on a timer. Install, uninstall, start and stop go through work, which runs the
 * operation on a pool thread and marshals the result back to the UI thread. update_service_status
 * folds the row states into one value that picks the window and tray icon, and update_button_ui
 * maps the selected row to the enabled buttons.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Threading;

namespace g
{
    public class ServiceStatusBox : Form
    {
        // ---------------------------------
        // form
        public static void Start(
            int port,
            string[] args)
        {
            // Stored in both modes, though only the desktop branch reads it back, through LogView.
            _port = port;

            // Any run type other than service takes the desktop branch below.
            if (xapi.app_run_type == app_run_type_enum.service)
            {
                // The log server starts before the services on the same port the control panel's
                // LogView later connects to.
                netlog.Start(port);

                // One instance per attributed type, so all of them share this process and a single
                // ServiceBase.Run call.
                List<ServiceBase> ss = new List<ServiceBase>();

                // Every entry-assembly type marked with ServiceAttribute is run as a service. Each
                // such type needs a public parameterless constructor and must derive from
                // ServiceBase.
                var types = Assembly.GetEntryAssembly().GetTypes();
                foreach (var type in types)
                {
                    var cas = xapi.get_attribute<ServiceAttribute>(type, false);
                    if (cas == null)
                    {
                        continue;
                    }

                    // For an attributed type without a public parameterless constructor,
                    // constructor is null here and the Invoke below throws NullReferenceException.
                    var constructor = type.GetConstructor(Type.EmptyTypes);
                    // The as cast yields null rather than throwing when the new instance is not a
                    // ServiceBase.
                    ss.Add(constructor.Invoke(null) as ServiceBase);
                }

                // Run blocks until all services have stopped, so netlog is stopped only after
                // that.
                ServiceBase.Run(ss.ToArray());

                netlog.Stop();
            }
            else
            {
                xapi.app_set_styles();

                // Installing, starting and stopping services need admin rights, so a non-admin
                // start relaunches elevated instead of showing the form.
                if (xapi.is_runas_admin())
                {
                    // Application.Run blocks until the form really closes, which needs the Exit
                    // menu item or a non-user close reason, because OnFormClosing otherwise only
                    // hides the window.
                    Application.Run(new ServiceStatusBox());
                }
                else
                {
                    // In this case the current process never shows the form, and the original
                    // arguments are passed on to the elevated instance.
                    xapi.restart_as_admin(args);
                }
            }
        }

        /// <summary>
        /// Set in Start before the form runs, and later passed to LogView.
        /// </summary>
        private static int _port = 0;

        // ---------------------------------
        // init
        private System.Windows.Forms.Timer _status_timer = null;
        /// <summary>
        /// Set only by ExitMenuItem_Click. While it is true, OnFormClosing lets a user close go
        /// through.
        /// </summary>
        private bool _pending_exit = false;
        /// <summary>
        /// Aggregate state written by update_service_status and read by update_icon and the tray
        /// menu's Opening handler.
        /// </summary>
        private service_status _service_status = service_status.none;
        /// <summary>
        /// True while the service list is shown, false while the log view is shown.
        /// </summary>
        private bool _is_service_show = true;
        /// <summary>
        /// Static, and filled once in OnLoad. get_icon dereferences it, so no icon can be loaded
        /// before OnLoad has found the resources.
        /// </summary>
        private static ResourceManager resman = null;

        /// <summary>
        /// Builds the controls only. Rows, icons and the timer are set up in OnLoad.
        /// </summary>
        public ServiceStatusBox()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The order below matters: rows must exist before update_service_status reads them,
            // and resman must be set before update_icon calls get_icon.
            base.OnLoad(e);

            // ---------------------------------
            Text = xapi.app_title + " - " + Text;

            // ---------------------------------
            var types = Assembly.GetEntryAssembly().GetTypes();

            // resource
            foreach (var type in types)
            {
                // The icon resources are found by the simple type name "Resources", and the first
                // match wins. Without them, get_icon could not load any tray icon, so loading
                // stops with an exception.
                if (type.Name == "Resources")
                {
                    resman = new ResourceManager(
                        type.FullName,
                        Assembly.GetEntryAssembly());
                    break;
                }
            }

            // Throwing here ends OnLoad before any row, icon or timer exists.
            if (resman == null)
                throw new Exception("状态图标资源不存在。");

            // services
            foreach (var type in types)
            {
                // find services
                if (false == type.IsSubclassOf(typeof(serviceinstaller)))
                {
                    continue;
                }

                // get service attr
                var attr = xapi.get_attribute<ServiceInstallerAttribute>(type, true);
                // Passes true here, unlike the lookup in Start, which passes false.
                if (attr == null)
                {
                    continue;
                }

                // create item
                var info = new service_info();
                info.attr = attr;
                info.ctrl = null;

                // Columns are fixed by the designer: 0 service name, 1 display name, 2 status, 3
                // description. Code elsewhere writes status through SubItems[2].
                var item = ServiceList.Items.Add(attr.ServiceName);
                item.Tag = info;
                item.SubItems.Add(attr.DisplayName);
                // Placeholder status, overwritten by update_service_status right after the loop.
                item.SubItems.Add("-");
                item.SubItems.Add(attr.Description);
            }

            // update services
            update_service_status();

            // update icon
            update_icon();

            // update ui
            if (ServiceList.Items.Count > 0)
            {
                // MultiSelect is false, so SelectedItems[0] is the single selection that the click
                // handlers read.
                ServiceList.Items[0].Selected = true;
                // Called directly so the buttons and label reflect the first row at once.
                ServiceList_SelectedIndexChanged(null, null);
            }

            // starting timer
            _status_timer = new System.Windows.Forms.Timer();
            // Service state is polled every 5 seconds on the UI thread.
            _status_timer.Interval = 5000;
            // The first tick comes 5 seconds after load, so until then ctrl stays null and the
            // rows show what update_service_status wrote.
            _status_timer.Tick += (sd, ev) =>
            {
                foreach (ListViewItem item in ServiceList.Items)
                {
                    var info = item.Tag as service_info;

                    // Each row caches its controller, looked up lazily. A null ctrl means it was
                    // not yet found or the service is not installed.
                    if (info.ctrl == null)
                    {
                        // A null result is read as a service that is not installed, as the check
                        // below shows.
                        info.ctrl = xapi.get_service(info.attr.ServiceName);
                        if (info.ctrl == null)
                        {
                            item.SubItems[2].Text = "not installed yet";
                        }

                        // Install/Uninstall are only touched when no operation is running, so a
                        // running operation's disabled state is not overwritten.
                        if (ButtonPanel.Enabled)
                        {
                            InstallButton.Enabled = info.ctrl == null;
                            UninstallButton.Enabled = info.ctrl != null;
                        }
                    }

                    if (info.ctrl != null)
                    {
                        try
                        {
                            info.ctrl.Refresh();
                            // Status is shown by its enum name, for example Running or
                            // StopPending.
                            item.SubItems[2].Text = info.ctrl.Status.ToString();
                        }
                        catch (System.InvalidOperationException)
                        {
                            // Refresh or Status throws InvalidOperationException once the service
                            // is gone. Dropping the cached controller makes the next tick look the
                            // service up again.
                            info.ctrl = null;
                            item.SubItems[2].Text = "not installed yet";
                        }
                    }
                }

                // This pass rewrites column 2 from get_service_status, so the text set above lasts
                // only until here. It also refreshes the icon.
                update_service_status();

                if (ServiceList.SelectedItems.Count > 0)
                {
                    // Reruns the selection handler every tick so Start/Stop follow the selected
                    // service's current state.
                    ServiceList_SelectedIndexChanged(null, null);
                }
            };
            _status_timer.Enabled = true;

            // The tray tooltip shows the bare app title, while the window title gets the app title
            // as a prefix.
            TrayIcon.Text = xapi.app_title;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call raises FormClosing before the decision below, so subscribers see
            // Cancel still unset.
            base.OnFormClosing(e);

            // Closing the window by the user only hides it to the tray. The Exit menu item sets
            // _pending_exit and lets the form really close, as do logoff, shutdown and
            // Application.Exit.
            if (!_pending_exit && e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs only for a real close, after OnFormClosing did not cancel it.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops polling before the cached controllers are closed.
            _status_timer.Enabled = false;
            _status_timer.Dispose();

            foreach (ListViewItem item in ServiceList.Items)
            {
                var info = item.Tag as service_info;
                if (info.ctrl != null)
                {
                    // Releases each cached controller. Rows with no controller are skipped.
                    info.ctrl.Close();
                }
            }

            base.OnFormClosed(e);
        }

        // ---------------------------------
        // ui
        private void ServiceList_SelectedIndexChanged(
            object sender,
            EventArgs e)
        {
            // Also called with null arguments from OnLoad and from each timer tick, so sender and
            // e are never read.
            if (ServiceList.SelectedIndices.Count == 0)
            {
                // A null name makes update_button_ui decide Install/Uninstall from the first row.
                update_button_ui(null);
                StatusLabel.Text = "ready";
            }
            else
            {
                var item = ServiceList.SelectedItems[0];
                var attr = (item.Tag as service_info).attr;
                StatusLabel.Text = attr.Description;
                update_button_ui(attr.ServiceName);
            }
        }

        private void InstallButton_Click(
            object sender,
            EventArgs e)
        {
            install();
        }

        private void UninstallButton_Click(
            object sender,
            EventArgs e)
        {
            // The question covers all services because uninstall removes every installer in the
            // entry assembly at once.
            if (!xmsgbox.show_question("确认卸载所有服务?")) return;

            uninstall();
        }

        private void StartButton_Click(
            object sender,
            EventArgs e)
        {
            // StartButton is enabled only when a selected row's service is installed, and clearing
            // the selection disables it again, so a selected item exists here.
            var attr = (ServiceList.SelectedItems[0].Tag as service_info).attr;
            start(attr.ServiceName);
        }

        private void StopButton_Click(
            object sender,
            EventArgs e)
        {
            var attr = (ServiceList.SelectedItems[0].Tag as service_info).attr;
            stop(attr.ServiceName);
        }

        private void StartAllMenuItem_Click(
            object sender,
            EventArgs e)
        {
            foreach (ListViewItem item in ServiceList.Items)
            {
                // Each service gets its own work call, so several operations are queued to the
                // thread pool at once and each one reports its own result.
                start((item.Tag as service_info).attr.ServiceName);
            }
        }

        private void StopAllMenuItem_Click(
            object sender,
            EventArgs e)
        {
            foreach (ListViewItem item in ServiceList.Items)
            {
                // Mirrors StartAllMenuItem_Click, with one work call per row.
                stop((item.Tag as service_info).attr.ServiceName);
            }
        }

        private void TrayIcon_Click(
            object sender,
            EventArgs e)
        {
            // NotifyIcon passes MouseEventArgs here. Only a left click shows the window; the right
            // button is left to the context menu.
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                Show();
            }
        }

        private void ShowMainMenuItem_Click(
            object sender,
            EventArgs e)
        {
            Show();
        }

        private void ExitMenuItem_Click(
            object sender,
            EventArgs e)
        {
            // Must be set before Close, or OnFormClosing would turn this close into a hide.
            _pending_exit = true;
            Close();
        }

        private void NotifyIconMenuStrip_Opening(
            object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            // Recomputed first, so the menu reflects the current state rather than the state at
            // the last tick.
            update_service_status();

            // update_service_status never leaves none behind. So Start All is disabled only for
            // ok, Stop All only for error, and warn enables both.
            StartAllMenuItem.Enabled = _service_status != service_status.ok;
            StopAllMenuItem.Enabled = _service_status != service_status.error;
        }

        private void LogButton_Click(
            object sender,
            EventArgs e)
        {
            // Toggled first, so the branch below sees the view that is being switched to.
            _is_service_show = !_is_service_show;

            // The log view connects only when at least one service is Running or StartPending, and
            // only if it is not already connected.
            if (!_is_service_show)
            {
                bool running_service_exists = false;

                foreach (ListViewItem item in ServiceList.Items)
                {
                    var info = item.Tag as service_info;

                    // Queries the status fresh instead of using the row's cached controller.
                    var stat = xapi.get_service_status(info.attr.ServiceName);
                    if (stat == System.ServiceProcess.ServiceControllerStatus.StartPending
                        || stat == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        running_service_exists = true;
                        break;
                    }
                }

                // If no service runs, the view still switches, but LogView keeps whatever
                // connection state it had.
                if (running_service_exists)
                {
                    if (LogView.ConnectStatus == netlogbox_connect_status.disconnected)
                    {
                        LogView.Start(string.Empty, _port);
                    }
                }
            }

            if (_is_service_show)
            {
                LogButton.Text = "查看日志(&L)";
            }
            else
            {
                LogButton.Text = "查看服务(&L)";
            }

            // Only the four action buttons are hidden. LogButton stays visible so the user can
            // switch back.
            ServiceList.Visible = _is_service_show;
            LogView.Visible = !_is_service_show;

            InstallButton.Visible = _is_service_show;
            UninstallButton.Visible = _is_service_show;
            StartButton.Visible = _is_service_show;
            StopButton.Visible = _is_service_show;
        }

        // ---------------------------------
        // action
        private void update_icon()
        {
            if (_service_status == service_status.ok)
            {
                Icon = get_icon("app");
            }
            else if (_service_status == service_status.warn)
            {
                Icon = get_icon("app_yellow");
            }
            else if (_service_status == service_status.error)
            {
                Icon = get_icon("app_red");
            }
            else
            {
                // Reached only for none, the value before the first update_service_status.
                Icon = get_icon("app_gray");
            }

            // The tray always shows the same icon as the window, so both change together.
            TrayIcon.Icon = Icon;
        }

        private Icon get_icon(string name)
        {
            // GetObject returns null for an unknown name, which gives a null icon. A resource that
            // is not an Icon makes the cast throw.
            return (Icon)resman.GetObject(name);
        }

        private void update_button_ui(string svcname)
        {
            // While work runs, this returns at once and leaves the buttons as work left them.
            // ui_done re-enables the panel and then calls in here again.
            if (!ButtonPanel.Enabled)
                return;

            ServiceController ctrl = null;
            if (svcname != null)
            {
                // Opens a fresh controller on each call, which is closed further down.
                ctrl = xapi.get_service(svcname);
            }

            if (ctrl == null)
            {
                if (svcname == null)
                {
                    // With no selection, the first row decides Install/Uninstall for all rows,
                    // because install and uninstall act on the whole entry assembly. This needs at
                    // least one row in ServiceList.
                    svcname = (ServiceList.Items[0].Tag as service_info).attr.ServiceName;
                    ctrl = xapi.get_service(svcname);
                    InstallButton.Enabled = ctrl == null;
                    UninstallButton.Enabled = ctrl != null;
                }
                else
                {
                    // A selected service that is not installed can only be installed.
                    InstallButton.Enabled = true;
                    UninstallButton.Enabled = false;
                }
                StartButton.Enabled = false;
                StopButton.Enabled = false;
            }
            else
            {
                InstallButton.Enabled = false;
                UninstallButton.Enabled = true;

                // StartPending counts as running, so Stop stays available while a start is still
                // in progress.
                if (ctrl.Status == ServiceControllerStatus.Running
                    || ctrl.Status == ServiceControllerStatus.StartPending)
                {
                    StartButton.Enabled = false;
                    StopButton.Enabled = true;
                }
                else
                {
                    StartButton.Enabled = true;
                    StopButton.Enabled = false;
                }
            }

            if (ctrl != null)
            {
                // Only this local controller is closed here. Controllers cached in service_info
                // live until the form closes.
                ctrl.Close();
            }


            // Each button update also recomputes status and the icon. So when a row is selected
            // and nothing runs, a timer tick runs update_service_status twice.
            update_service_status();
        }

        private void update_service_status()
        {
            // Counts every row in total_num and counts Running and StartPending rows in
            // running_num. Each row's status text is written to column 2 along the way.
            int total_num = 0;
            int running_num = 0;

            foreach (ListViewItem item in ServiceList.Items)
            {
                var attr = (item.Tag as service_info).attr;

                var stat = xapi.get_service_status(attr.ServiceName);

                string text;
                // 0 is not a defined ServiceControllerStatus (Stopped is 1), so it is read as not
                // installed.
                if (stat == 0)
                {
                    text = "not installed yet";
                    // Only ever enables Install here and never disables it. Disabling is left to
                    // update_button_ui and the timer.
                    InstallButton.Enabled = true;
                }
                else
                {
                    text = stat.ToString();
                    if (stat == ServiceControllerStatus.Running || stat == ServiceControllerStatus.StartPending)
                    {
                        running_num++;
                    }
                }

                item.SubItems[2].Text = text;

                total_num++;
            }

            // Not-installed services count toward the total but not as running. For example, 3
            // rows with 1 running give warn. An empty list gives 0 == 0 and therefore ok.
            if (running_num == total_num)
            {
                _service_status = service_status.ok;
            }
            else if (running_num == 0)
            {
                _service_status = service_status.error;
            }
            else
            {
                _service_status = service_status.warn;
            }

            // The icon is reloaded on every pass, even when the status has not changed.
            update_icon();
        }

        // ---------------------------------
        // work
        private delegate void do_work();
        /// <summary>
        /// done_work is the type that the pool callback casts its state to before Invoke. do_work
        /// is run off the UI thread.
        /// </summary>
        private delegate void done_work();

        /// <summary>
        /// none is only the value before the first status update and shows the gray icon.
        /// </summary>
        private enum service_status
        {
            none = 0,
            /// <summary>
            /// ok means every row is running, warn means some are, and error means none are.
            /// </summary>
            ok,
            warn,
            error
        };

        /// <summary>
        /// Row payload stored in ListViewItem.Tag, which every handler casts back to this type.
        /// </summary>
        private class service_info
        {
            /// <summary>
            /// attr is fixed at load. ctrl is the cached controller: null until found, and reset to
            /// null when the service disappears.
            /// </summary>
            public ServiceInstallerAttribute attr;
            public ServiceController ctrl;
        }

        private void work(
            do_work w,
            string labelstart,
            string labelstop,
            string msgok,
            string msgfail)
        {
            // While disabled, update_button_ui does nothing and the timer leaves Install/Uninstall
            // alone, so a running operation keeps its button state.
            ButtonPanel.Enabled = false;
            StatusLabel.Text = labelstart;

            // Captured by both closures. It is written on the pool thread and read in ui_done.
            string errmsg = null;

            done_work ui_done = () =>
            {
                // On success, msgok replaces labelstop at once, so labelstop stays visible only
                // after a failure, next to the error box.
                StatusLabel.Text = labelstop;
                // The panel must be re-enabled before update_button_ui, because that method
                // returns at once while ButtonPanel is disabled.
                ButtonPanel.Enabled = true;
                update_button_ui(null);

                UseWaitCursor = false;

                if (errmsg == null)
                {
                    StatusLabel.Text = msgok;
                }
                else
                {
                    // The {0}{1} format joins msgfail and the exception message with no separator.
                    xmsgbox.show_error("{0}{1}", msgfail, errmsg);
                }
            };

            // ui_done is handed over as the state object, and the callback casts it back for
            // Invoke.
            ThreadPool.QueueUserWorkItem(
                state =>
                {
                    try
                    {
                        // Exceptions from w are caught, so a failing operation still reaches
                        // Invoke instead of ending the pool thread.
                        w();
                    }
                    catch (Exception ex)
                    {
                        errmsg = ex.Message;
                    }

                    // Invoke runs ui_done on the UI thread and blocks this pool thread until it
                    // returns. errmsg is written before this call, so ui_done always sees the
                    // final value.
                    Invoke(state as done_work);
                }, ui_done);

            // This is safe to set after queueing. ui_done needs the UI thread, which is still
            // inside this method, so the cursor is always set before ui_done clears it.
            UseWaitCursor = true;
        }

        private void install()
        {
            // The delegate runs on the pool thread inside work, and any exception from it shows up
            // as errmsg.
            work(
                delegate
                {
                    xapi.service_install(
                        Assembly.GetEntryAssembly(),
                        new string[] { "/LogFile=", "/LogToConsole=false" }
                        );
                },
                "正在安装服务...",
                "服务安装流程结束。",
                "服务安装成功。",
                "服务安装失败。");
        }

        private void uninstall()
        {
            work(
                delegate
                {
                    // Uses the same arguments as install, with the entry assembly passed to
                    // service_uninstall.
                    xapi.service_uninstall(
                        Assembly.GetEntryAssembly(),
                        new string[] { "/LogFile=", "/LogToConsole=false" }
                        );
                },
                "正在卸载服务...",
                "服务卸载流程结束。",
                "服务卸载成功。",
                "服务卸载失败。");
        }

        private void start(
            string svcname)
        {
            work(
            delegate
            {
                // svcname is captured by the anonymous delegate and read on the pool thread.
                xapi.service_start(svcname);
            },
            "正在启动服务...",
            "服务启动流程结束。",
            "服务启动成功。",
            "服务启动失败。");
        }

        private void stop(
            string svcname)
        {
            work(
            delegate
            {
                xapi.service_stop(svcname);
            },
            "正在停止服务...",
            "服务停止流程结束。",
            "服务停止成功。",
            "服务停止失败。");
        }

        // ---------------------------------
        protected override void Dispose(
            bool disposing)
        {
            // TrayIcon and NotifyIconMenuStrip were created with components as their container, so
            // disposing it also disposes them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Its Enabled flag also marks a running operation: work clears it, ui_done sets it again,
        /// and update_button_ui and the timer check it.
        /// </summary>
        private System.Windows.Forms.Panel ButtonPanel;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button InstallButton;
        private System.Windows.Forms.Button UninstallButton;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.Button StartButton;
        /// <summary>
        /// ServiceList and LogView fill the same area, and LogButton_Click toggles which one is
        /// visible.
        /// </summary>
        private System.Windows.Forms.ListView ServiceList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private System.Windows.Forms.Button LogButton;
        /// <summary>
        /// Visible from construction, so the app stays reachable from the tray while the window is
        /// hidden.
        /// </summary>
        private System.Windows.Forms.NotifyIcon TrayIcon;
        private System.Windows.Forms.ContextMenuStrip NotifyIconMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem StartAllMenuItem;
        private System.Windows.Forms.ToolStripMenuItem StopAllMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ShowMainMenuItem;
        /// <summary>
        /// Used here only through ConnectStatus, Start and Visible.
        /// </summary>
        private netlogbox LogView;

        ///// <summary>
        ///// Required designer variable.
        ///// </summary>
        private System.ComponentModel.IContainer components = null;

        ///// <summary>
        ///// Required method for Designer support - do not modify
        ///// the contents of this method with the code editor.
        ///// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            ButtonPanel = new System.Windows.Forms.Panel();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            InstallButton = new System.Windows.Forms.Button();
            UninstallButton = new System.Windows.Forms.Button();
            flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            LogButton = new System.Windows.Forms.Button();
            StopButton = new System.Windows.Forms.Button();
            StartButton = new System.Windows.Forms.Button();
            ServiceList = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            columnHeader3 = new System.Windows.Forms.ColumnHeader();
            columnHeader4 = new System.Windows.Forms.ColumnHeader();
            TrayIcon = new System.Windows.Forms.NotifyIcon(components);
            NotifyIconMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            ShowMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            StartAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            StopAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            LogView = new netlogbox();
            statusStrip1.SuspendLayout();
            ButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            flowLayoutPanel2.SuspendLayout();
            NotifyIconMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            statusStrip1.ImageScalingSize = new System.Drawing.Size(40, 40);
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { StatusLabel });
            statusStrip1.Location = new System.Drawing.Point(0, 258);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(555, 44);
            statusStrip1.TabIndex = 0;
            statusStrip1.Text = "statusStrip1";
            // 
            // StatusLabel
            // 
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new System.Drawing.Size(540, 39);
            StatusLabel.Spring = true;
            StatusLabel.Text = "ready";
            StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ButtonPanel
            // 
            ButtonPanel.Controls.Add(splitContainer1);
            ButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            ButtonPanel.Location = new System.Drawing.Point(0, 219);
            ButtonPanel.Name = "ButtonPanel";
            ButtonPanel.Size = new System.Drawing.Size(555, 39);
            ButtonPanel.TabIndex = 2;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(flowLayoutPanel1);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(flowLayoutPanel2);
            splitContainer1.Size = new System.Drawing.Size(555, 39);
            splitContainer1.SplitterDistance = 202;
            splitContainer1.TabIndex = 0;
            splitContainer1.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Controls.Add(InstallButton);
            flowLayoutPanel1.Controls.Add(UninstallButton);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(202, 39);
            flowLayoutPanel1.TabIndex = 0;
            // 
            // InstallButton
            // 
            InstallButton.Enabled = false;
            InstallButton.Location = new System.Drawing.Point(3, 3);
            InstallButton.Name = "InstallButton";
            InstallButton.Size = new System.Drawing.Size(90, 30);
            InstallButton.TabIndex = 0;
            InstallButton.Text = "安装服务(&I)";
            InstallButton.UseVisualStyleBackColor = true;
            InstallButton.Click += new System.EventHandler(InstallButton_Click);
            // 
            // UninstallButton
            // 
            UninstallButton.Enabled = false;
            UninstallButton.Location = new System.Drawing.Point(99, 3);
            UninstallButton.Name = "UninstallButton";
            UninstallButton.Size = new System.Drawing.Size(90, 30);
            UninstallButton.TabIndex = 1;
            UninstallButton.Text = "卸载服务(&U)";
            UninstallButton.UseVisualStyleBackColor = true;
            UninstallButton.Click += new System.EventHandler(UninstallButton_Click);
            // 
            // flowLayoutPanel2
            // 
            flowLayoutPanel2.Controls.Add(LogButton);
            flowLayoutPanel2.Controls.Add(StopButton);
            flowLayoutPanel2.Controls.Add(StartButton);
            flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            flowLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel2.Name = "flowLayoutPanel2";
            flowLayoutPanel2.Size = new System.Drawing.Size(349, 39);
            flowLayoutPanel2.TabIndex = 0;
            // 
            // LogButton
            // 
            LogButton.Location = new System.Drawing.Point(256, 3);
            LogButton.Name = "LogButton";
            LogButton.Size = new System.Drawing.Size(90, 30);
            LogButton.TabIndex = 2;
            LogButton.Text = "查看日志(&L)";
            LogButton.UseVisualStyleBackColor = true;
            LogButton.Click += new System.EventHandler(LogButton_Click);
            // 
            // StopButton
            // 
            StopButton.Enabled = false;
            StopButton.Location = new System.Drawing.Point(160, 3);
            StopButton.Name = "StopButton";
            StopButton.Size = new System.Drawing.Size(90, 30);
            StopButton.TabIndex = 1;
            StopButton.Text = "停止服务(&P)";
            StopButton.UseVisualStyleBackColor = true;
            StopButton.Click += new System.EventHandler(StopButton_Click);
            // 
            // StartButton
            // 
            StartButton.Enabled = false;
            StartButton.Location = new System.Drawing.Point(64, 3);
            StartButton.Name = "StartButton";
            StartButton.Size = new System.Drawing.Size(90, 30);
            StartButton.TabIndex = 0;
            StartButton.Text = "启动服务(&S)";
            StartButton.UseVisualStyleBackColor = true;
            StartButton.Click += new System.EventHandler(StartButton_Click);
            // 
            // ServiceList
            // 
            ServiceList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            ServiceList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3, columnHeader4 });
            ServiceList.Dock = System.Windows.Forms.DockStyle.Fill;
            ServiceList.FullRowSelect = true;
            ServiceList.HideSelection = false;
            ServiceList.LabelWrap = false;
            ServiceList.Location = new System.Drawing.Point(0, 0);
            ServiceList.MultiSelect = false;
            ServiceList.Name = "ServiceList";
            ServiceList.Size = new System.Drawing.Size(555, 219);
            ServiceList.TabIndex = 1;
            ServiceList.UseCompatibleStateImageBehavior = false;
            ServiceList.View = System.Windows.Forms.View.Details;
            ServiceList.SelectedIndexChanged += new System.EventHandler(ServiceList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "服务";
            columnHeader1.Width = 100;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "名称";
            columnHeader2.Width = 150;
            // 
            // columnHeader3
            // 
            columnHeader3.Text = "状态";
            columnHeader3.Width = 100;
            // 
            // columnHeader4
            // 
            columnHeader4.Text = "描述";
            columnHeader4.Width = 200;
            // 
            // TrayIcon
            // 
            TrayIcon.ContextMenuStrip = NotifyIconMenuStrip;
            TrayIcon.Visible = true;
            TrayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(TrayIcon_Click);
            // 
            // NotifyIconMenuStrip
            // 
            NotifyIconMenuStrip.ImageScalingSize = new System.Drawing.Size(40, 40);
            NotifyIconMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { ShowMainMenuItem, StartAllMenuItem, StopAllMenuItem, ExitMenuItem });
            NotifyIconMenuStrip.Name = "NotifyIconMenuStrip";
            NotifyIconMenuStrip.Size = new System.Drawing.Size(350, 188);
            NotifyIconMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(NotifyIconMenuStrip_Opening);
            // 
            // ShowMainMenuItem
            // 
            ShowMainMenuItem.Name = "ShowMainMenuItem";
            ShowMainMenuItem.Size = new System.Drawing.Size(349, 46);
            ShowMainMenuItem.Text = "显示主界面(&M)";
            ShowMainMenuItem.Click += new System.EventHandler(ShowMainMenuItem_Click);
            // 
            // StartAllMenuItem
            // 
            StartAllMenuItem.Name = "StartAllMenuItem";
            StartAllMenuItem.Size = new System.Drawing.Size(349, 46);
            StartAllMenuItem.Text = "启动所有服务(&S)";
            StartAllMenuItem.Click += new System.EventHandler(StartAllMenuItem_Click);
            // 
            // StopAllMenuItem
            // 
            StopAllMenuItem.Name = "StopAllMenuItem";
            StopAllMenuItem.Size = new System.Drawing.Size(349, 46);
            StopAllMenuItem.Text = "停止所有服务(&P)";
            StopAllMenuItem.Click += new System.EventHandler(StopAllMenuItem_Click);
            // 
            // ExitMenuItem
            // 
            ExitMenuItem.Name = "ExitMenuItem";
            ExitMenuItem.Size = new System.Drawing.Size(349, 46);
            ExitMenuItem.Text = "退出控制器(&X)";
            ExitMenuItem.Click += new System.EventHandler(ExitMenuItem_Click);
            // 
            // LogView
            // 
            LogView.Location = new System.Drawing.Point(0, 0);
            LogView.Name = "LogView";
            LogView.Size = new System.Drawing.Size(555, 219);
            LogView.TabIndex = 3;
            LogView.Visible = false;
            // 
            // ServiceStatusBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(555, 302);
            this.Controls.Add(LogView);
            this.Controls.Add(ServiceList);
            this.Controls.Add(ButtonPanel);
            this.Controls.Add(statusStrip1);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ServiceStatusBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "服务控制器";
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ButtonPanel.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel2.ResumeLayout(false);
            NotifyIconMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        #endregion
    }
}
