/*
 * A tray-capable form keeps a list of weighing scales, checks their network reachability and
 * pushes data to them in batches. On load it connects over HTTP to a server, finds the database by
 * this machine's MAC address and fills dw_1 with the active scales of one organ. A background
 * timer thread runs cmdStart_Click on the UI thread every few minutes. A second thread pings every
 * scale every two minutes and hands the results to ReadFinishEvent, which updates the grid.
 * cmdStart_Click sends data per scale type through an objtraffic and then stores each scale's new
 * lastdate.
 */
#pragma warning disable 108

#region

using System;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik;
using g;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;

#endregion

namespace Jalmevik.Forest.solriVia
{
	public class w_scale : System.Windows.Forms.Form
	{
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private Button cmdExit;
		private Button cmdStart;
		private Button cmdMin;
		private System.ComponentModel.IContainer components = null;
		private NotifyIcon nfyIcon;
		public n_dwobject dw_1;
		public System.Windows.Forms.TextBox textBox1;

		/// <summary>
		/// Shared with the timer and ping threads: zg is one connection for the whole form, and
		/// IsThreadWorking marks a running transfer.
		/// </summary>
		public objtraffic n_traffic = null;
		public HttpConnection zg = null;
		public string OrganCode=string.Empty;
		public bool IsThreadWorking = false;
		/// <summary>
		/// Defaults to "PLU", but once dw_1 has been filled the load step replaces it with the
		/// hjtm_fs config value, even when that value is empty.
		/// </summary>
		public string hjtm_fs = "PLU";
		public string corpid=string.Empty;

		public w_scale()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			// Runs on the UI thread, because the ping thread raises it through Invoke. A scale
			// found with netstatus "0" gets status -2; a reachable one gets 0. Rows whose code is
			// missing or whose type is one of the three listed ones are skipped.
			ReadFinishEvent += (sender, e) =>
			{
				if (e.Object != null)
				{
					List<xdic> list = e.Object as List<xdic>;
					// Redraw stays off while all rows are updated, so the grid repaints only once.
					dw_1.SetRedrawOff();
					foreach (xdic row in list)
					{						
						int liFind = dw_1.FindRow("code=" + row.GetString("code") + " and type not in ('寺冈xx','寺冈SM110xx','寺冈SM12xx0')", 1, dw_1.RowCount);
						if (liFind <= 0) continue;
						if (row.GetString("netstatus") == "0")
							dw_1.SetItemDouble(liFind, "status", -2);
						else
							dw_1.SetItemDouble(liFind, "status", 0);
						dw_1.SetItemDouble(liFind, "netstatus", row.GetDouble("netstatus"));
					}
					dw_1.SetRedrawOn();
				}
			};
		}

		private event EventHandler<ProgressEventArgs> ReadFinishEvent;

		/// <summary>
		/// Doubles backslashes and single quotes before a value goes inside a quoted SQL literal;
		/// for example O'K becomes O''K. A null value gives an empty string.
		/// </summary>
		private static string SqlQuote(string value)
		{
			return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
		}

		private void w_scale_Load(System.Object sender, System.EventArgs e)
		{
			int li_timer;
			string ls_sql = string.Empty;
			string ls_rights = string.Empty;
			string corpid = string.Empty;

			int i = 0;
			zg = new HttpConnection();
			zg.ServerName = Program.Options.GetString("Main", "Server", "");
			zg.ServerPort = Program.Options.GetString("Main", "Port", "");
			// Tries up to 10 times, 2 seconds apart, which is about 20 seconds, before it gives up
			// with a warning.
			while (i < 10)
			{
				zg.Connect();
				if (zg.IsConnected)
					break;
				Thread.Sleep(2000);
				i++;
			}
			if (!zg.IsConnected) throw new WarningException("服务器连接失败");

            //读取机器机
            ls_rights = base_function.GetMac();
			// Takes the corpid licensed to this MAC. The second branch falls back to the system
			// CORPID only when MAC_CTRL is not enabled, and limit 1 keeps the first hit.
			ls_sql = string.Format("select corpid from sys_licenses where mac='{0}'\r\n" +
			"\t\t\t\tunion all\r\n" +
			"\t\t\t\tselect message from unpointx.system_config \r\n" +
			"\t\t\t\t\twhere corpid='SYSTEM' and code='CORPID'\r\n" +
			"\t\t\t\t\t\tand not exists(select 1 from system_config where code='MAC_CTRL' and status=1) limit 1;", SqlQuote(ls_rights));
			// The local corpid shadows the field; later steps reuse it as a scratch string for
			// other query results.
			corpid = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
			if (corpid == string.Empty)
			{
				MsgBox.ShowError(zg.ErrorMessage == string.Empty ? "未注册的计算机!" : zg.ErrorMessage);
				throw new WarningException(zg.ErrorMessage == string.Empty ? "未注册的计算机!" : zg.ErrorMessage);
			}
			// The connection must be reopened after Database is set to "db"+corpid, so that the
			// following queries go to that company's database.
			zg.Close();
			zg.Database = "db" + corpid;
			this.corpid = corpid;
			objtraffic.corpid = this.corpid;
			if(!zg.Connect()) throw new WarningException(zg.ErrorMessage);

			ls_sql=string.Format("select message from system_config where code='ScalePriceColumn'");
			corpid = zg.GetSQLString(ls_sql);
			// Any configured value other than "price" or "memprice", including an empty one, falls
			// back to "price".
			objtraffic.PriceColumn = (corpid == "price" || corpid == "memprice") ? corpid : "price";
			
			OrganCode = Program.Options.GetString("Main", "Organ");
			if (OrganCode == string.Empty)
			{
				ls_sql = string.Format("select message from system_config where code='MS'");
				corpid = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				OrganCode = corpid;
			}

			ls_sql = dw_1.Describe("DataWindow.Table.Select");
			// Only scales of this organ with state 正常 are loaded into the grid.
			ls_sql = base_function.gf_add_where(ls_sql, string.Format(" and serverid='{0}' and state='正常' ", SqlQuote(OrganCode)));
			corpid = zg.GetSQLResult(ls_sql);
			if (zg.IsCompleted != 1)
			{
				MsgBox.ShowError(zg.ErrorMessage);
			}
			else
			{
				// The CSV text is imported only when it is longer than 5 characters.
				if (corpid.Length > 5) dw_1.ImportString(corpid, FileSaveAsType.Csv);

				ls_sql = "select message from system_config where code='hjtm_fs' and status=1";
				this.hjtm_fs = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\r", "").Replace("\n", "");

				li_timer = 0;
				li_timer = Program.Options.GetInt32("Main", "Timer", 5);
				Thread t = new Thread(new ThreadStart(() =>
				{
					while (true)
					{
						// A Timer setting of 0 or less ends this thread, so automatic transfers
						// are off. With the default of 5 it sleeps 300000 ms between ticks.
						if (li_timer <= 0) break;
						Thread.Sleep(60000 * li_timer);
						// A tick is skipped while a transfer is still running. The transfer runs on
						// the UI thread, which owns the form's controls; the flag is read again there,
						// since a transfer clicked meanwhile may be showing a dialog that runs this call.
						if (this.IsThreadWorking == true) continue;
						this.Invoke(new Action(() => { if (!this.IsThreadWorking) cmdStart_Click(null, null); }));
					}
				}));
				t.IsBackground = true;
				t.Start();

				Thread pingThread = new Thread(new ThreadStart(() =>
				{
					while (true)
					{
						// Each pass copies the grid rows into a list. Every row then gets its own
						// short-lived ping thread, and all of them run at the same time.
						List<xdic> list = dw_1.ExportJson(1, dw_1.RowCount, "", "");
						foreach (xdic row in list)
						{
							Thread t2 = new Thread(new ParameterizedThreadStart((obj1) =>
							{
								xdic row1 = obj1 as xdic;
								try
								{
									if (base_function.IsIpAddress(row1.GetString("ipaddress")) && base_function.ping(row1.GetString("ipaddress")))
									{
										row1["netstatus"] = 1;
									}
									else
									{
										row1["netstatus"] = 0;
									}
								}
								catch
								{ }
								finally
								{
									// Set in finally so that the wait loop below also ends for
									// rows whose check threw an error.
									row1["pinged"] = "YES";
								}
							}));
							t2.IsBackground = true;
							t2.Start(row);
						}

						while (true)
						{
							// Polls every 300 ms until each row is marked pinged, then passes the
							// list to the grid and waits two minutes.
							List<xdic> pingrows = list.FindAll(row => row.GetString("pinged") != "YES");
							if (pingrows.Count == 0)
							{
								break;
							}
							Thread.Sleep(300);
						}
						
						this.Invoke(ReadFinishEvent, null, new ProgressEventArgs() { Object = list });
						Thread.Sleep(120000);
					}
				}));
				pingThread.IsBackground = true;
				pingThread.Start();
			}
		}
		/// <summary>
		/// Runs one full transfer. The buttons and IsThreadWorking are set for its whole length and
		/// reset in finally, even when it fails. Errors are written to the log and not rethrown.
		/// </summary>
		private void cmdStart_Click(System.Object sender, System.EventArgs e)
		{
			List<str_scale> mylist = new List<str_scale>();
			string ls_sql = string.Empty;
			StringBuilder sbExec = new StringBuilder();
			// Starting with "0" means the IN list is never empty. If every scale is offline,
			// ls_codes stays "0" with a length of 1, and the method returns early.
			string ls_codes = "0";
			try
			{
				this.IsThreadWorking = true;
				cmdStart.Enabled = false;
				cmdExit.Enabled = false;
				if (!zg.IsConnected) throw new WarningException("服务器连接断开!");
				ClearLog();
				Log("开始传送：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				// Touches moditime of items whose promotion ended in the two days before today or
				// starts today, when their moditime is older than today or older than the
				// promotion's moditime.
				ls_sql = @"update sh_tld inner join pop_info on ((pop_info.enddate>=date_format(date_add(now(),interval -2 day),'%Y-%m-%d') and pop_info.enddate<date_format(now(),'%Y-%m-%d')) 
								or pop_info.startdate=date_format(now(),'%Y-%m-%d')) and sh_tld.code=pop_info.code
							 set sh_tld.moditime=now() 
							where sh_tld.moditime<date_format(now(),'%Y-%m-%d') or sh_tld.moditime<pop_info.moditime;";
				if (!zg.ExecuteSQLTransaction(ls_sql)) throw new Exception(zg.ErrorMessage);

				List<xdic> scales = dw_1.ExportJson(1, dw_1.RowCount, "", "");
				foreach (xdic scale in scales)
				{
					if (scale.GetString("netstatus") == "0")
					{
						Log(scale.GetString("code") + "网络连接失败!");
						continue;
					}
					else
						ls_codes += "," + scale.GetString("code");
				}
				if (ls_codes.Length < 2) return;

				zg.ServiceInvoke("StartSuspProcess", null);
				// Groups the reachable scales by type and moresort; each group is sent with a
				// single objtraffic.
				ls_sql = string.Format("select type,ifnull(moresort,'') as moresort,min(date_add(ifnull(lastdate,'2000-01-01'),interval -1 day)) as lastdate from sh_scale where serverid='{0}' and state='正常' and code in ({1}) group by type,ifnull(moresort,'')", SqlQuote(OrganCode), ls_codes);
				List<xdic> list = zg.GetSQLJSon(ls_sql) as List<xdic>;
				foreach (xdic row in list)
				{
					// Each scale's lastdate is moved back 2 hours; a missing lastdate counts as
					// 2000-01-01.
					ls_sql = string.Format(@"select code,name,type,ipaddress,date_format(date_add(ifnull(lastdate,'2000-01-01'),interval -2 hour),'%Y-%m-%d %H:%i:%s') as lastdate from sh_scale 
							where serverid='{0}' and type='{1}' and code in ({3}) and ifnull(moresort,'')='{2}' and state='正常' order by code", SqlQuote(OrganCode),
SqlQuote(row.GetString("type")), SqlQuote(row.GetString("moresort")),ls_codes);
					List<xdic> datas = zg.GetSQLJSon(ls_sql) as List<xdic>;
					mylist = FormatJsonScale(datas) as List<str_scale>;

					// The objtraffic for this type is given the connection, the scales, the paths
					// from the options and this form's handle before StartTraffic runs.
					n_traffic = objtraffic.GetTraffic(row.GetString("type")) as objtraffic;
					n_traffic.zg = zg;
					n_traffic.scales = mylist;
					n_traffic.zh = row.GetString("moresort");
                    n_traffic.OrganCode = this.OrganCode;
					n_traffic.hjtm_fs = this.hjtm_fs;
					n_traffic.PluFile = Program.Options.GetString("Main", "PluFile");
					n_traffic.PluExecute = Program.Options.GetString("Main", "Bin");
					n_traffic.LinkFile = Program.Options.GetString("Main", "Link");
					n_traffic.dw_list = this.dw_1;
					n_traffic.Handle = this.Handle;
					n_traffic.StartTraffic();

					foreach (str_scale scale in n_traffic.scales)
					{
						if (scale.type != row.GetString("type")) continue;
						Log(scale.code + ":" + ForestJson.GetItem(scale.Result, "Message"));

						if (scale.lastdate == string.Empty) continue;
						// Scales of type 顶尖(旧) and those handled by objtraffic_dj never get a
						// lastdate update.
						if (scale.type == "顶尖(旧)" || n_traffic is objtraffic_dj) continue;
                        
						ls_sql = string.Format("update sh_scale set lastdate='{0}' where code={1};", SqlQuote(scale.lastdate), scale.code);
						sbExec.AppendLine(ls_sql);
					}
				}
				
				// All collected updates run together in one transaction at the end, and only if at
				// least one was added.
				if (sbExec.Length > 10) zg.ExecuteSQLTransaction(sbExec.ToString());
			}
			catch (Exception err)
			{
				Log(err.Message);
			}
			finally
			{
				cmdStart.Enabled = true;
				cmdExit.Enabled = true;
				this.IsThreadWorking = false;
			}
		}
        /// <summary>
        /// Copies code, name, type, ipaddress and lastdate of each row into a new str_scale. Empty
        /// input gives an empty list, and the caller casts the result back to
        /// List&lt;str_scale&gt;.
        /// </summary>
        public object FormatJsonScale(List<xdic> list)
        {
            List<str_scale> mylist = new List<str_scale>();
            foreach (xdic row in list)
            {
                str_scale ls = new str_scale();
                ls.code = row.GetString("code");
                ls.name = row.GetString("name");
                ls.type = row.GetString("type");
                ls.ipaddress = row.GetString("ipaddress");
                ls.lastdate = row.GetString("lastdate");
                mylist.Add(ls);
            }
            return mylist;
        }
        /// <summary>
        /// Appends one line with CRLF to the log text box. It touches a control, so it must run on
        /// the UI thread.
        /// </summary>
        public void Log(string as_info)
        {
            textBox1.Text = this.textBox1.Text + as_info + "\r\n";
        }
        public void ClearLog()
        {
            textBox1.Text = string.Empty;
        }
        /// <summary>
        /// Hides the form and shows the tray icon; clicking the icon does the reverse.
        /// </summary>
        private void cmdMin_Click(System.Object sender, System.EventArgs e)
        {
            this.nfyIcon.Visible = true;
            this.Visible = false;
        }
        private void cmdExit_Click(System.Object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void nfyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            this.Visible = true;
            this.nfyIcon.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(w_scale));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dw_1 = new n_dwobject();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.cmdMin = new System.Windows.Forms.Button();
            this.cmdExit = new System.Windows.Forms.Button();
            this.cmdStart = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.nfyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dw_1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(543, 281);
            this.splitContainer1.SplitterDistance = 165;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.TabStop = false;
            // 
            // dw_1
            // 
            this.dw_1.DataWindowObject = "dw_sh_scale";
            this.dw_1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dw_1.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_1.Icon")));
            this.dw_1.LibraryList = "solrivia.dll";
            this.dw_1.Location = new System.Drawing.Point(0, 0);
            this.dw_1.Name = "dw_1";
            this.dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.HScrollBar | Sybase.DataWindow.DataWindowScrollBars.VScrollBar;
            this.dw_1.Size = new System.Drawing.Size(165, 281);
            this.dw_1.TabIndex = 0;
            this.dw_1.Text = "n_dwobject1";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.cmdMin);
            this.splitContainer2.Panel1.Controls.Add(this.cmdExit);
            this.splitContainer2.Panel1.Controls.Add(this.cmdStart);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.textBox1);
            this.splitContainer2.Size = new System.Drawing.Size(377, 281);
            this.splitContainer2.SplitterDistance = 49;
            this.splitContainer2.SplitterWidth = 1;
            this.splitContainer2.TabIndex = 0;
            // 
            // cmdMin
            // 
            this.cmdMin.Location = new System.Drawing.Point(129, 7);
            this.cmdMin.Name = "cmdMin";
            this.cmdMin.Size = new System.Drawing.Size(100, 33);
            this.cmdMin.TabIndex = 1;
            this.cmdMin.Text = "(&M)隐藏";
            this.cmdMin.UseVisualStyleBackColor = true;
            this.cmdMin.Click += new System.EventHandler(this.cmdMin_Click);
            // 
            // cmdExit
            // 
            this.cmdExit.Location = new System.Drawing.Point(236, 7);
            this.cmdExit.Name = "cmdExit";
            this.cmdExit.Size = new System.Drawing.Size(100, 33);
            this.cmdExit.TabIndex = 2;
            this.cmdExit.Text = "(&E)退出";
            this.cmdExit.UseVisualStyleBackColor = true;
            this.cmdExit.Click += new System.EventHandler(this.cmdExit_Click);
            // 
            // cmdStart
            // 
            this.cmdStart.Location = new System.Drawing.Point(22, 7);
            this.cmdStart.Name = "cmdStart";
            this.cmdStart.Size = new System.Drawing.Size(100, 33);
            this.cmdStart.TabIndex = 0;
            this.cmdStart.Text = "(&S)开始传输";
            this.cmdStart.UseVisualStyleBackColor = true;
            this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(377, 231);
            this.textBox1.TabIndex = 0;
            // 
            // nfyIcon
            // 
            this.nfyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("nfyIcon.Icon")));
            this.nfyIcon.Text = "电子称资料传输程序";
            this.nfyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.nfyIcon_MouseClick);
            // 
            // w_scale
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(543, 281);
            this.Controls.Add(this.splitContainer1);
            this.MaximizeBox = false;
            this.Name = "w_scale";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "电子称资料传输";
            this.Load += new System.EventHandler(this.w_scale_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

		}
    }
}
