/*
 * Runs a WinForms setup that downloads install packages, unpacks and starts a local MariaDB
 * server, provisions databases from a cloud configuration server and, for branches, a head-office
 * server, then writes INI files for companion programs and creates desktop shortcuts. OnLoad picks
 * default paths and the local IP. cmbStart_Click downloads on a background task and reports only
 * through TaskTip, which the 250 ms timer animates into labInfo. CmbSetup_Click does the
 * provisioning and then calls SetIniFileMessage, passing centerid to it through the shared dic
 * field. Label6 double-click reruns only the INI step by sending the string "SetIniConfig" as
 * sender.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Drawing2D;
using g;
using Jalmevik.Forest;
using Jalmevik;
using xres = Json.ResourceLocator;

using Microsoft.VisualBasic;

namespace lorlaVia {
	/// <summary>
	/// Setup window; all work happens in event handlers on the UI thread except the download loop
	/// in cmbStart_Click.
	/// </summary>
	public class w_lorlavia : Form {
		[DllImport("kernel32.dll")]
		public static extern int Beep(int dwFreq, int dwDuration);
		
		#region #定义变量
		public string is_type = string.Empty;
		/// <summary>
		/// Shared between CmbSetup_Click, which stores centerid, corpid, nature, organ and IP
		/// values here, and SetIniFileMessage, which reads centerid to name an extra Maxmis.ini
		/// section; values persist across runs in one session.
		/// </summary>
		public xdic dic = new xdic();
		/// <summary>
		/// Set by CmbSetup_Click before ExecuteSQLScript runs, which uses it to build the name of
		/// the second target database ("db" + is_corpid).
		/// </summary>
		public string is_corpid=string.Empty;
		/// <summary>
		/// Chosen once in OnLoad; CmbSetup_Click passes it to GetMac so the poslist row carries the
		/// MAC of this interface.
		/// </summary>
		public string ipaddress = string.Empty;
		#endregion
		/// <summary>
		/// Backing text that the timer animates; an empty value means no background task is
		/// running.
		/// </summary>
		private string __TaskTip = string.Empty;
		public string TaskTip { 
			get {
				return this.__TaskTip;
			}
			set {
				// Periods become "·" so the timer can strip and re-add them; "正在下载Maxmis......" is
				// stored as "正在下载Maxmis······", and a file name such as one ending ".msi" also
				// loses its dots when the timer strips them.
				this.__TaskTip = value.Replace(".","·");
			} 
		}
		/// <summary>
		/// A Forms timer raises Tick on the UI thread, so the background download only writes
		/// TaskTip and TimerHandler copies it to labInfo.
		/// </summary>
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Wires handlers after InitializeComponent has created the controls; no handler is
		/// attached to button3 or cmbMakeData.
		/// </summary>
		public w_lorlavia() {
			this.InitializeComponent();
			
			this.rtype1.Click += new System.EventHandler(this.rtype1_Click);
			this.rtype2.Click += new System.EventHandler(this.rtype2_Click);
			this.shoptype1.Click += new System.EventHandler(this.shoptype1_Click);
			this.shoptype2.Click += new System.EventHandler(this.shoptype2_Click);

			this.cmbSetup.Click += new System.EventHandler(this.CmbSetup_Click);
			this.cmbExit.Click += new System.EventHandler(this.CmbExit_Click);
			
			this.labSQL.DoubleClick += new System.EventHandler(this.LabSQL_DoubleClick);
			this.label2.DoubleClick+=new System.EventHandler(this.Label2_DoubleClick);
			this.label7.DoubleClick+=new System.EventHandler(this.Label7_DoubleClick);
			this.button2.Click +=new System.EventHandler(this.Button2_Click);
			this.txtOrgan.TextChanged +=new System.EventHandler(this.txtOrgan_TextChanged);
			this.label6.DoubleClick+=new System.EventHandler(this.Label6_DoubleClick);
			
			this.txtCenter.Text = "";
			this.txtOrgan.Text = "";
			
			this.cmbStart.Click += new System.EventHandler(this.cmbStart_Click);
		}

		/// <summary>
		/// Recreates the same desktop shortcuts that setup makes at its end; CreateDesktopLnk skips
		/// any program that is not on disk.
		/// </summary>
		private void Label2_DoubleClick(Object sender,EventArgs e){
			CreateDesktopLnk(@"D:\jalmevik\Maxmis\Maxmis.exe","示例进销存管理系统");
			CreateDesktopLnk(@"D:\jalmevik\Maxvip\Maxvip.exe","示例vip管理系统");
			CreateDesktopLnk(@"D:\jalmevik\Elritec\Elritec.exe","分店数据通讯");
			CreateDesktopLnk(@"D:\jalmevik\zgprint\zgprint.exe","价签打印程序");
			CreateDesktopLnk(@"D:\jalmevik\solrivia\solrivia.exe","电子称传输程序");
			CreateDesktopLnk(@"D:\jalmevik\winpuma\Winpuma.exe","收银机通讯");
			// An empty title makes CreateDesktopLnk name the shortcut after the file, here
			// "Maxpos".
			CreateDesktopLnk(@"D:\jalmevik\Maxpos\Maxpos.exe","");
		}

		/// <summary>
		/// 窗口初始化
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e) {
			string tmpFile = string.Empty;
			string[] arrFile;
			
			string ls_file = string.Empty;
			
			base.OnLoad(e);
			// Tick every 250 ms; each tick advances the dot animation by one step.
			this.timer.Interval = 250;
			this.timer.Tick += new EventHandler(TimerHandler);
			this.timer.Enabled = true;
			
			if(Directory.Exists(@"D:\jalmevik")){
				// A "*.zip" pattern can also match directories and, with a three-letter extension,
				// names such as ".zipx", so the loop still checks File.Exists and
				// EndsWith(".zip").
				arrFile = Directory.GetFileSystemEntries(@"D:\jalmevik","*.zip",SearchOption.TopDirectoryOnly);
				foreach(string ls_filename in arrFile){
					if(!File.Exists(ls_filename)) continue;
					// Takes the first top-level zip whose name contains "mariadb" in any case;
					// others are ignored.
					if(ls_filename.ToLower().IndexOf("mariadb")<0) continue;
					if(ls_filename.ToLower().EndsWith(".zip")){
						tmpFile = ls_filename;
						break;
					}
				}
			}
			
			// Reached when nothing was found, since File.Exists on the empty initial value is
			// false.
			if(!File.Exists(tmpFile)) tmpFile = @"E:\Software\System\MariaDB\mariadb-10.1.8-win32.zip";
			this.txtMariadb.Text = tmpFile;

			ls_file = Jalmevik.NoName.ApplicationPath + @"\zgSQL.zip";
			// Collapses a doubled backslash when ApplicationPath already ends in one: "C:\App\" +
			// "\zgSQL.zip" gives "C:\App\\zgSQL.zip", which becomes "C:\App\zgSQL.zip".
			ls_file = ls_file.Replace(@"\\","\\");
				
			this.txtCorpid.Text="";
			this.txtSQL.Text = ls_file;
			
			IPHostEntry host = Dns.GetHostEntry(Environment.MachineName);
			// First pass takes an address that passes the gf_posdegree test and starts with
			// "192.".
			foreach (IPAddress ip in host.AddressList) {
				if(base_function.gf_posdegree(ip.ToString(),".")==3 && ip.ToString()!="0.0.0.0" && ip.ToString().StartsWith("192.")){
					this.ipaddress = ip.ToString();
					break;
				}
			}
			
			// Second pass drops the "192." prefix requirement but keeps the other tests.
			if(this.ipaddress == string.Empty){
				foreach (IPAddress ip in host.AddressList) {
					if(base_function.gf_posdegree(ip.ToString(),".")==3 && ip.ToString()!="0.0.0.0"){
						this.ipaddress = ip.ToString();
						break;
					}
				}
			}
			
			// Last resort when neither pass matched any host address.
			if(this.ipaddress == string.Empty){
				this.ipaddress = base_function.GetLocalIPAddress();
			}
		}
		
		/// <summary>
		/// Animation cycle: an empty label gets the full tip; a label equal to the tip, or longer
		/// than it, is reset to the tip without dots; otherwise one "·" is appended. With six dots
		/// in the tip, the dots grow from zero to six and then start over.
		/// </summary>
		private void TimerHandler(Object sender, EventArgs e) {
			if(this.TaskTip != string.Empty){
				if(this.labInfo.Text == string.Empty) {
					this.labInfo.Text = this.TaskTip;
					return;
				}
				
				// The length test also catches a shorter tip set mid-cycle, so the label never
				// keeps growing past the new text.
				if(this.labInfo.Text == this.TaskTip || this.labInfo.Text.Length > this.TaskTip.Length){
					this.labInfo.Text = this.TaskTip.Replace("·","");
					return;
				}
				
				this.labInfo.Text = this.labInfo.Text+"·";
			}else{
				this.labInfo.Text=string.Empty;
				this.cmbStart.Enabled = true;
				this.cmbExit.Enabled = true;
				this.cmbSetup.Enabled = true;
			}
		}
		
		#region #修改客户类型按扭
		private void rtype1_Click(object sender, EventArgs e) {
		}

		/// <summary>
		/// Setup checks Enabled and Visible as well as Checked, so this click is what lets the
		/// head-office department steps run; chkData is also hidden by the designer, so its step
		/// additionally needs Visible.
		/// </summary>
		private void rtype2_Click(object sender, EventArgs e) {
			this.chkDepart.Enabled = true;
			this.chkData.Enabled = true;
		}
		#endregion
		
		//修改门店类型按扭
		private void shoptype1_Click(object sender, EventArgs e) {
		}

		private void shoptype2_Click(object sender, EventArgs e) {
		}
		#region 安装开始
		/// <summary>
		/// Full provisioning path: validate input, copy the shop into the cloud sys_organ table and
		/// export configuration as SQL, for branches sync the head-office server, install and start
		/// MariaDB, create databases and tables, write system configuration, mark the shop
		/// completed on the cloud, then write INI files and run installers. Called with sender
		/// "SetIniConfig" it skips straight to the INI step.
		/// </summary>
		private void CmbSetup_Click(object sender, EventArgs e) {
			string tmpServerFile = this.txtMariadb.Text;
			string currentFile = string.Empty;
			string batchFileCMD = string.Empty;
			string sqlStr = string.Empty;
			int i=0;
			
			string is_Message=string.Empty;
			
			string ls_nature = string.Empty;
			string sqlFile = string.Empty;
			string currentDir = string.Empty;
			string ls_config = string.Empty;
			
			SQLDbConnection sqlca = null;
			Process myProcess = null;
			
			string corpid = this.txtCorpid.Text;
			string organCode = this.txtOrgan.Text;
			
			HttpConnection zgc = new HttpConnection();
			string remote_ip = this.txtCenter.Text;
			
			string ls_ipaddress = string.Empty;
			string ls_sql = string.Empty;
			string remoteCenterid = string.Empty;
			
			string currentIP = string.Empty;
			HttpConnection remote = new HttpConnection();
			
			string[] arrFile = null;
			string ls_uuid = string.Empty;
			string ls_url = string.Empty;
			
			System.Text.StringBuilder remote_sql = new System.Text.StringBuilder();
			
			// rtype3 is a hidden radio button that starts checked, so on first use neither visible
			// choice is set and the user must pick one.
			if(!rtype1.Checked && !rtype2.Checked){
				MsgBox.ShowError("请设置用户类型!");
				return;
			}
			if(corpid == string.Empty){
				MsgBox.Show("请先设置用户ID");
				return;
			}

			if(organCode == string.Empty){
				MsgBox.Show("请先设置门店代码!");
				return;
			}
			
			// corpid and organCode are formatted directly into the SQL text below, so quotes,
			// backslashes, backticks and semicolons are rejected here.
			char[] invalidChars = new char[]{'\'','\\','`',';'};
			if(corpid.IndexOfAny(invalidChars)>=0 || organCode.IndexOfAny(invalidChars)>=0){
				MsgBox.ShowError("用户ID或门店代码含有非法字符!");
				return;
			}
			
			// Must be assigned before ExecuteSQLScript, which reads it to choose the database for
			// the second script pass.
			is_corpid = corpid;
			// Port 7299 is the cloud configuration server; failure throws instead of returning, so
			// the caller sees a WarningException.
			if(!zgc.Connect("cloud.example",7299)) throw new Jalmevik.WarningException("服务器连接失败!");
			
			ls_sql = string.Format("select code,name,IsCompleted from sys_shop where corpid='{0}' and code='{1}'",corpid,organCode);
			List<xdic> ldc_result= zgc.GetSQLJSon(ls_sql) as List<xdic>;
			// No row means this (corpid, code) pair is not registered in sys_shop; the
			// connection's error text is shown before the generic message.
			if(ldc_result.Count ==0){
				MsgBox.Show(zgc.ErrorMessage);
				MsgBox.Show("未能读取信息,请联系技术支持!");
				return;
			}
				
			// In SetIniConfig mode ls_nature stays empty, so the INI step treats the shop as not
			// nature "9".
			if(sender is string && (string)sender == "SetIniConfig"){
				
			}else{
				
				this.txtName.Text = ForestJson.GetItem(ldc_result[0],"name");
				is_Message = ForestJson.GetItem(ldc_result[0],"IsCompleted");
				// IsCompleted is set to 1 by the update loop at the end of a successful install,
				// which blocks a second install for the same shop.
				if(is_Message =="1"){
					MsgBox.Show("服务器已安装完成,不允许重复安装!");
					return;
				}

				//约定: 云服务器默认会在sys_shop录入机构及结构信息
				//添加门店资料
				ls_sql = string.Format(@"insert into sys_organ(CORPID,BRANCH_ID,CODE,NAME,CENTERID,DEPART_PRICE,DEPART_AREA,NATURE,STATE,ACREAGE,SELLERS,ADDRESS,DISTANCE,STYLE,TEL,SHOPKEEPER,TEL1,SERVER,DBNAME,SERVERIP,MANAGER,TEL2,FAX,SETUPTIME,RUNTIME,OPENTIME,PC_AMOU,POS_AMOU,FTPPATH,BANK,ACCOUNT,TAXNUM,MAIN_STORE,PROCE_PLACE,SEND_MODE,FINANCE,CLIENT,PROVIDER,STORE_ORGAN)
	select
		CORPID,
		(CASE WHEN IFNULL(ORGAN_CODE,'')='' THEN CODE ELSE ORGAN_CODE END) as BRANCH_ID,
		CODE,
		NAME,
		ifnull((select min(s2.code) from sys_organ s2 where s2.corpid = sys_organ.corpid and ifnull(s2.centerid, '') = ''), '') as CENTERID,
		DEPART_PRICE,
		DEPART_AREA,
		NATURE,
		STATE,
		ACREAGE,
		SELLERS,
		ADDRESS,
		DISTANCE,
		STYLE,
		TEL,
		SHOPKEEPER,
		TEL1,
		SERVER,
		DBNAME,
		SERVERIP,
		MANAGER,
		TEL2,
		FAX,
		now() as SETUPTIME,
		RUNTIME,
		OPENTIME,
		PC_AMOU,
		POS_AMOU,
		FTPPATH,
		BANK,
		ACCOUNT,
		TAXNUM,
		MAIN_STORE,
		PROCE_PLACE,
		SEND_MODE,
		FINANCE,
		CLIENT,
		PROVIDER,
		STORE_ORGAN
 from sys_shop sys_organ
 where corpid = '{0}' and code = '{1}'
	and code not in (select code from sys_organ s1 where s1.corpid = sys_organ.corpid and s1.code = sys_organ.code)",corpid,organCode);
				
				// Copies the sys_shop row into sys_organ only when that code is not already there;
				// BRANCH_ID falls back to CODE when ORGAN_CODE is empty, and CENTERID becomes the
				// smallest code among the corp's organs that have no centerid. The return value is
				// not checked, and the rtype checks further down run after this insert.
				zgc.ExecuteSQLTransaction(ls_sql);
				
				//导出参数到SQL文件
				ls_sql = string.Format(@"select CORPID, BRANCH_ID,CODE, NAME, CENTERID, DEPART_PRICE, DEPART_AREA, NATURE, STATE, ACREAGE, SELLERS, ADDRESS, DISTANCE, STYLE, TEL, SHOPKEEPER, TEL1, SERVER, SERVERIP, MANAGER, TEL2, FAX, SETUPTIME, RUNTIME, OPENTIME, PC_AMOU, POS_AMOU, FTPPATH, BANK, ACCOUNT, TAXNUM, MAIN_STORE, PROCE_PLACE, SEND_MODE, FINANCE, CLIENT, PROVIDER, STORE_ORGAN from sys_organ where corpid='{0}'",corpid);
				// Reads every organ of the corp, not just this shop, so the local copy gets the
				// whole organ list.
				ldc_result= zgc.GetSQLJSon(ls_sql) as List<xdic>;
				if(ldc_result == null || ldc_result.Count == 0){
					MsgBox.Show("置配好像不正确1!");
					return;
				}
				
				// Turns the rows into "replace" statements against "db" + corpid, e.g. corpid
				// 500001 gives db500001.sys_organ; the text is kept in remote_sql and executed
				// locally with the rest of the configuration batch.
				ls_sql = ForestJson.to_sql(ldc_result,"db"+corpid+".sys_organ","replace","","",";",0);
				remote_sql.AppendLine(ls_sql);
				
				ls_sql = "select * from unpointx.sys_app";
				ldc_result= zgc.GetSQLJSon(ls_sql) as List<xdic>;
				if(ldc_result == null || ldc_result.Count == 0){
					MsgBox.Show("置配好像不正确3!");
					return;
				}
				ls_sql = ForestJson.to_sql(ldc_result,"unpointx.sys_app","replace","","nd",";",0);
				remote_sql.AppendLine(ls_sql);
				
				// The operator code is "2" followed by corpid without its first character: corpid
				// "500001" looks up code "200001".
				ls_sql = string.Format("select * from unpointx.operator where code='2{0}'",corpid.Substring(1));
				ldc_result= zgc.GetSQLJSon(ls_sql) as List<xdic>;
				if(ldc_result == null || ldc_result.Count == 0){
					MsgBox.Show("置配好像不正确4!");
					return;
				}
				ls_sql = ForestJson.to_sql(ldc_result,"db"+corpid+".operator","replace","","wokephone",";",0);
				remote_sql.AppendLine(ls_sql);
				
				ls_sql = string.Format("select * from unpointx.system_config");
				ldc_result= zgc.GetSQLJSon(ls_sql) as List<xdic>;
				if(ldc_result == null || ldc_result.Count == 0){
					MsgBox.Show("置配好像不正确5!");
					return;
				}
				// Only the listed columns are exported for system_config.
				ls_sql = ForestJson.to_sql(ldc_result,"unpointx.system_config","replace",
				"corpid,code,status,message,automatism_len,table_name,table_column,title,type",
				",nd,",";",0);
				remote_sql.AppendLine(ls_sql);
				
				// A new customer (rtype1) must leave the head-office address empty, and a branch
				// (rtype2) must fill it in.
				if(this.rtype1.Checked && remote_ip!=string.Empty){
					MsgBox.Show("置配好像不正确2!");
					return;
				}
				
				if(this.rtype2.Checked && remote_ip==string.Empty){
					MsgBox.Show("置配好像不正确3!");
					return;
				}

				if(rtype2.Checked){//如果是分店配置,则要和那台服务器连接
					// A bare host gets the default port, e.g. "host" becomes "host:7295"; an
					// address that already has a colon is used as typed.
					if(remote_ip.IndexOf(":")<0) remote_ip += ":7295";
					if(!remote.Connect(remote_ip)) {
						MsgBox.ShowError("总部服务器连接失败!");
						throw new Jalmevik.WarningException("服务器连接失败!");
					}

					ls_sql = "select message from unpointx.system_config where corpid='SYSTEM' and code='CORPID'";
					// Line breaks are stripped from the single-value result before comparing, so a
					// trailing newline does not cause a mismatch.
					remoteCenterid = remote.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
					if(remoteCenterid!= corpid){
						MsgBox.Show("系统配置corpid与总服务器corpid不一致，不允许继续!");
						return;
					}
					
					// ls_nature is only read in branch mode; for a new customer it stays empty and
					// all later nature "9" branches are skipped.
					remote.Database = "db"+corpid;
					ls_sql = string.Format("select nature from db{0}.sys_organ where corpid='{0}' and code='{1}'",corpid,organCode);
					ls_nature = remote.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
					// An empty nature means head office has no row for this organ yet, so the
					// cloud row is copied there first.
					if(ls_nature == string.Empty){
						ls_sql = string.Format(@"select CORPID,BRANCH_ID,CODE,NAME,CENTERID,DEPART_PRICE,DEPART_AREA,NATURE,STATE,ACREAGE,SELLERS,ADDRESS,DISTANCE,STYLE,TEL,SHOPKEEPER,TEL1,SERVER,DBNAME,SERVERIP,MANAGER,TEL2,FAX,SETUPTIME,RUNTIME,OPENTIME,PC_AMOU,POS_AMOU,FTPPATH,BANK,ACCOUNT,TAXNUM,MAIN_STORE,PROCE_PLACE,SEND_MODE,FINANCE,CLIENT,PROVIDER,STORE_ORGAN from sys_organ where corpid='{0}' and code='{1}'",corpid,organCode);
						ldc_result= zgc.GetSQLJSon(ls_sql) as List<xdic>;

						ls_sql = ForestJson.to_sql(ldc_result,"db"+corpid+".sys_organ","replace","","",";",0);
						if(!remote.ExecuteSQLTransaction(ls_sql)){
							MsgBox.Show(remote.ErrorMessage);
							return;
						}
					}
					
					
					//判断是不是自动提取核心机构
					ls_sql = string.Format("select centerid from db{0}.sys_organ where code='{1}'",corpid,organCode);
					// Read after the possible insert above so a new branch still gets its
					// centerid; SetIniFileMessage uses it for Maxmis.ini.
					dic["centerid"] = remote.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
					
					if(chkDepart.Checked && chkDepart.Enabled && chkDepart.Visible){
						if(MessageBox.Show("是否确定自动创建部门?","询问",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.Yes){
							// Creates one department whose code is the organ code plus "01" (organ
							// "0012" gives "001201"), the same name txtOrgan_TextChanged shows on
							// the checkbox.
							ls_sql = string.Format(@"insert into sys_depart(corpid,organ,code,name,grade,nature,state,branch_id,organ_code)
	select corpid,code,concat(code,'01'),name,'是','M1','正常',code,branch_id as organ_code from sys_organ where corpid='{0}' and code='{1}';",corpid,organCode);
							if(!remote.ExecuteSQLTransaction(ls_sql)) {
								MsgBox.ShowError("部门创建失败:"+remote.ErrorMessage);
								return;
							}
						
							MsgBox.Show("部门自动创建成功!");
						}
					}
					
					if(chkData.Checked && chkData.Enabled && chkData.Visible){
						ls_sql = string.Format(@"insert into sell_data(corpid,organ,depart,code,kd)
	select corpid,'{1}','{1}01',code,uuid() from commodity where corpid='{0}' and code not in (select code from sell_data where corpid='{0}' and organ='{1}')",corpid,organCode);
						u_infobox.setinfo("正在自动生成商品部门资料,请耐心等待......");
						
						// An exception from this call is swallowed and setup continues; the
						// finally always clears the info box.
						try{
							if(!remote.ExecuteSQLTransaction(ls_sql)) {
								MsgBox.ShowError("部门资料自动下放失败:"+remote.ErrorMessage);
								return;
							}

							MsgBox.Show("商品部门自动下放成功!");							
						}catch{
							
						}finally{
							u_infobox.setinfo("");
						}
						
					}
				}
				
				
				
				// The script archive named in txtSQL is needed by ExecuteSQLScript further down,
				// so its absence stops setup before MariaDB is touched.
				sqlFile = this.txtSQL.Text;
				if(!File.Exists(sqlFile)){
					MsgBox.ShowError("数据库角本文件不存在!");
					return;
				}
				
				
				
				//检测临时目录
				currentDir	= Jalmevik.NoName.ApplicationPath + @"\Temp";
				// Temp holds the install batch file, the generated my.ini copy and the unpacked
				// scripts; ExecuteSQLScript deletes the whole folder afterwards.
				if(!Directory.Exists(currentDir)) Directory.CreateDirectory(currentDir);
				
				//安装数据库
				if(!Directory.Exists(@"D:\MariaDB")) {
					if(!File.Exists(tmpServerFile)){
						MsgBox.ShowError("MariaDB安装文件不存在!");
						return;
					}
					
					labInfo.Text = "正在安装MariaDB数据库......";
					// Only a zip is unpacked, and the extension test is case-sensitive, so a name
					// ending ".ZIP" falls to the unknown-installer branch.
					if(tmpServerFile.EndsWith(".zip")){
						Zip.Decompress(tmpServerFile,@"D:\");
					}else if(tmpServerFile.EndsWith(".msi")){
						MsgBox.ShowError("未知的MariaDB安装程序MSI!");
						return;
					}else{
						MsgBox.ShowError("未知的MariaDB安装程序!");
						return;
					}

					// When the archive unpacks into a versioned folder such as
					// D:\mariadb-10.1.38-winx64, the first top-level folder whose name contains
					// "mariadb-" is renamed to D:\MariaDB.
					if(!Directory.Exists(@"D:\MariaDB")) {
						arrFile = Directory.GetFileSystemEntries(@"D:\","*.*",SearchOption.TopDirectoryOnly);
						foreach(string f in arrFile){
							if(!Directory.Exists(f)) continue;
							if(f.ToLower().IndexOf("mariadb-")<0) continue;
							Directory.Move(f,@"D:\MariaDB");
							break;
						}
					}

					if(!Directory.Exists(@"D:\MariaDB")){
						MsgBox.ShowError("MariaDB安装失败!");
						return;
					}

					labInfo.Text = "MariaDB数据库安装完成.";
					MsgBox.Show("数据库安装完成,开始创建数据库服务!");
				}
				
				if(!Directory.Exists(@"D:\MariaDB")){
					MsgBox.ShowError("MariaDB安装失败!");
					return;
				}
				
				//启动MariaDB服务
				if(!Directory.Exists(@"D:\MariaDB\data")) {
					currentFile = Jalmevik.NoName.ApplicationPath + @"\Temp\InstallDataBase.bat";
					if(File.Exists(currentFile)) File.Delete(currentFile);
					
					batchFileCMD += @"D:\MariaDB\bin\mysql_install_db.exe -dD:\MariaDB\data -SMariaDB -pDB_ROOT_PASSWORD -R"+"\r\n";
					
					string iniFile = Jalmevik.NoName.ApplicationPath + @"\DbConfig\my.ini";
					// my.ini is the embedded resource text followed by one "key = value" line per
					// entry from Helper.myini, the same build Label7_DoubleClick shows.
					ls_config = xres.Default.str("my.ini");
					xdic ldc_myini = Helper.myini();
					foreach(var kvp in ldc_myini){
						ls_config += "\r\n"+ kvp.Key +" = "+kvp.Value.ToString();
					}
					ls_config += "\r\n";
					// Encoding.Default writes in the system ANSI code page.
					File.WriteAllText(iniFile,ls_config,Encoding.Default);
					if(File.Exists(iniFile)) batchFileCMD += string.Format(@"copy {0} D:\MariaDB\data /y",iniFile)+"\r\n";
					batchFileCMD += "net start MariaDB\r\n";
					
					base_function.ue_writeFile(currentFile,batchFileCMD);
					
					myProcess = Process.Start(currentFile);
					// Blocks the UI thread until the batch ends, so the service exists before the
					// connection attempt below.
					myProcess.WaitForExit();
				}
				
				sqlca = new SQLDbConnection();
				sqlca.DBMS = "MariaDB";
				sqlca.ConnectionType = "OLEDB";
				sqlca.ServerIP = "127.0.0.1";
				sqlca.Database = "mysql";
				sqlca.ServerName="127.0.0.1";
				sqlca.ServerPort="3306";
				sqlca.Logid="root";
				sqlca.LogPass="DB_ROOT_PASSWORD";
				// Retries once: the first failed Open runs "net start MariaDB" and loops; a second
				// failure reports the error and stops setup.
				while(true){
					try{
						sqlca.Open();
					}catch(Exception ex){
						if(i==0){
							myProcess = Process.Start("net","start MariaDB");
							myProcess.WaitForExit();
							i++;
							continue;
						}else{
							MsgBox.ShowError("数据库服务器连接失败:"+ex.Message);
							return;
						}
					}
					
					break;
				}
				
				//创建数据库
				MsgBox.Show("服务器启动成功,开始创建数据库;");
				
				sqlStr = string.Empty;
				// Each database is created only if missing, with gbk_chinese_ci collation inside a
				// version comment that MariaDB and MySQL execute; maxpos is created for nature "9"
				// or when checkBox1 is ticked, while the corp database is skipped for nature "9".
				if(!sqlca.Exists("select 1 from information_schema.SCHEMATA where schema_name='unpointx'")) sqlStr += @"CREATE DATABASE `unpointx` /*!40100 COLLATE 'gbk_chinese_ci' */;";
				if(!sqlca.Exists("select 1 from information_schema.SCHEMATA where schema_name='puma'")) sqlStr += @"CREATE DATABASE `puma` /*!40100 COLLATE 'gbk_chinese_ci' */;";
				if(!sqlca.Exists("select 1 from information_schema.SCHEMATA where schema_name='maxpos'") && (ls_nature == "9" || checkBox1.Checked))  sqlStr += @"CREATE DATABASE `maxpos` /*!40100 COLLATE 'gbk_chinese_ci' */;";
				if(!sqlca.Exists("select 1 from information_schema.SCHEMATA where schema_name='db"+corpid+"'")  && ls_nature != "9")sqlStr += @"CREATE DATABASE `db"+corpid+"` /*!40100 COLLATE 'gbk_chinese_ci' */;";
				sqlca.Execute(sqlStr);
				
				
				// Nature "9" installs get no table scripts, only the maxpos database.
				if(ls_nature != "9"){
					//创建数据库Table与intialize资料
					MsgBox.Show("数据库创建完成,开始创建表......");
					if(!ExecuteSQLScript(sqlca,sqlFile)) return;
				}
				
				MsgBox.Show(ls_nature+"数据库表结构创建完成,开始写入系统配置.....");
				sqlStr = string.Empty;
				
				// Falls back to the MAC of the default interface when the chosen IP gives none.
				ls_uuid = base_function.GetMac(ipaddress);
				if(ls_uuid == string.Empty) ls_uuid = base_function.GetMac();
				
				
				// ls_sql is reused to hold the computer name, which becomes posid, mac and guid in
				// the nature "9" poslist row.
				ls_sql = base_function.GetLocalComputerName();
				ls_ipaddress = "127.0.0.1";
				
				// Registers this machine in poslist with posid = organ code and type Puma; the
				// select from sysdatabases limits the insert to when the db lookup returns a row,
				// and the not-exists clause stops a second row for the same posid.
				sqlStr = string.Format(@"replace INTO db{0}.poslist (CORPID, POSID, IPADDRESS, MAC, GUID, CODE, TYPE) 
select '{0}' as corpid, '{1}' as posid, '{2}' as ipaddress, '{3}' as mac, '{4}' as guid, '', 'Puma' from sysdatabases where name = 'db{0}'
	and not exists(select 1 from db{0}.poslist where posid = '{1}');",corpid,organCode,ls_ipaddress,ls_uuid,ls_uuid);
				
				if(ls_nature=="9"){
					sqlStr +=string.Format(@"replace INTO db{0}.poslist (CORPID, POSID, IPADDRESS, MAC, GUID, CODE, SERVERID,TYPE) 
	select '{0}' as corpid, '{1}' as posid, '{2}' as ipaddress, '{3}' as mac, '{4}' as guid, '','{5}', 'Maxpos' from system_config where code = 'MS';",corpid,ls_sql,ls_ipaddress,ls_sql,ls_sql,organCode);
					// For nature "9" the poslist statements run on the head-office server rather
					// than locally, and nothing from remote_sql is executed.
					if(!remote.ExecuteSQLTransaction(sqlStr)){
						MsgBox.Show(remote.ErrorMessage);
						return;
					}
				}else{
					// Selecting from sysobjects filtered to name 'sysobjects' acts as a one-row
					// source, and the not-exists clause keeps each insert from running twice.
					sqlStr +=string.Format(@"insert into unpointx.system_config(corpid, code, message, type)
    select 'SYSTEM', 'CORPID', '{0}', 'HIDE' from sysobjects 
		where name='sysobjects' and not exists(select 1 from unpointx.system_config where corpid='SYSTEM' and code='corpid');",corpid);

					// Writes the SYSTEM/CORPID entry and the MS entry (organ code, titled 管辖机构)
					// into the corp database; MS is what the vip_type insert below checks for.
					sqlStr += string.Format(@"insert into {0}.system_config(corpid, code, message, type)
    select 'SYSTEM', 'CORPID', '{1}', 'HIDE' from sysobjects
		where name='sysobjects' and not exists(select 1 from {0}.system_config where corpid='SYSTEM' and code='CORPID');
			INSERT INTO {0}.system_config(CORPID, CODE, STATUS, MESSAGE, AUTOMATISM_LEN, TABLE_NAME, TABLE_COLUMN, TITLE, TYPE)
    select '{1}', 'MS', 1, '{2}', NULL, NULL, NULL, '管辖机构', 'HIDE' from sysobjects
		where name='sysobjects' and not exists(select 1 from {0}.system_config where corpid='{1}' and code='MS');",("db"+corpid),corpid,organCode);

					// Corp ids starting with "4" also get a SYS_DDM setting and a SYSTEM operator
					// whose code, oper_code, logid and password all take the corp id;
					// SetIniFileMessage returns early for these ids.
					if(corpid.StartsWith("4")){
						sqlStr += string.Format(@"insert into system_config(corpid,code,status,message,automatism_len,table_name,table_column,title,type)
	values('{0}', 'SYS_DDM', 1, '1,允许;其它,不允许', NULL, NULL, NULL, '是否DDM服务器', 'HIDE');",corpid);
						
						sqlStr += string.Format(@"insert into operator(code,oper_code,logid,name,password,state,married)
	values('{0}','{0}','{0}','SYSTEM','{0}','正常',0);",corpid);					
					}
					
					// Adds a default card type "01" only when vip_type is empty.
					sqlStr += string.Format(@"insert into vip_type(type,name,disc)
	select '01','积分卡',0 from system_config where code='MS' and not exists(select 1 from vip_type);");
					
					// Switching Database between Close and Open makes the unqualified table names
					// in the batch (system_config, operator, vip_type) resolve to the corp
					// database.
					sqlca.Database = "db"+corpid;
					sqlca.Close();
					sqlca.Open();
					try{
						// The cloud export in remote_sql goes last, so all configuration runs in
						// one transaction; the full text is also saved to temp\st.txt.
						sqlStr += remote_sql.ToString();
						currentIP = Jalmevik.NoName.ApplicationPath+@"\temp\";
						if(!Directory.Exists(currentIP)) Directory.CreateDirectory(currentIP);
						File.WriteAllText(Jalmevik.NoName.ApplicationPath+@"\temp\st.txt",sqlStr,Encoding.Default);
						sqlca.ExecuteTransaction(sqlStr);
					}catch(Exception ex){
						// On failure the whole batch is put on the clipboard and shown, followed
						// by the exception and connection error messages.
						Clipboard.SetText(sqlStr);
						MsgBox.Show(sqlStr);
						MsgBox.Show(ex.Message);
						MsgBox.Show(sqlca.Errmsg);
						return;
					}
				}
				i=0;
				// Marks the shop completed and clears its token state on the cloud, with up to
				// seven attempts 500 ms apart: failures with i from 0 to 5 sleep and retry, and
				// the seventh failure, at i = 6, reports and stops.
				while(true){
					sqlStr=string.Format(@"update sys_shop set IsCompleted=1,SETUPTIME=now() where corpid='{0}' and code='{1}';
					update sys_token set state='' where corpid='{0}' and organ='{1}' and type='正禾云平台';",corpid,organCode);
					if(!zgc.ExecuteSQLTransaction(sqlStr)){
						if(i>5) {
							MsgBox.Show(zgc.ErrorMessage);
							return;
						}
						i++;
						System.Threading.Thread.Sleep(500);
					}else{
						break;
					}
				}
				MsgBox.Show("服务器安装配置完成！");
				
				MsgBox.Show("开始更改配置文件");
			}
				
			currentIP = txtCurrentIP.Text;
			if(!base_function.IsIpAddress(currentIP)) currentIP = base_function.GetLocalIPAddress();
			
			dic["corpid"] = corpid;
			dic["nature"] = ls_nature;
			dic["organ"] = organCode;
			dic["CurrentIP"] = currentIP;
			dic["IP"] = currentIP;
			dic["CenterIP"] = remote_ip;
			
			// In SetIniConfig mode nature is empty and centerid is whatever an earlier run in this
			// session stored in dic.
			SetIniFileMessage(corpid, organCode,ls_nature, currentIP, remote_ip);
			if(sender is string && (string)sender == "SetIniConfig") return;
			
			// Copies the Maxpos program folder with the standard progress and error dialogs when
			// local checkout is ticked, or for nature "9" when Maxpos is not yet installed.
			if(this.checkBox1.Checked || (ls_nature=="9" && !Directory.Exists(@"D:\Jalmevik\Maxpos"))){
				Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(@"D:\Jalmevik\MaxposSetup\Maxpos",@"D:\Jalmevik\Maxpos", Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
			}
			
			currentDir = @"D:\Jalmevik\Tiger\bill_print\db500001";
			if(Directory.Exists(currentDir)){
				// Renames the template folder for this corp, e.g. corpid 412345 gives
				// ...\bill_print\db412345; an existing target leaves the template in place.
				ls_url = currentDir.Replace("500001",corpid);
				if(!Directory.Exists(ls_url))  Directory.Move(currentDir,ls_url);
			}
			
			//安装ODBC
			currentDir = @"d:\jalmevik\mysql-connector-odbc-5.1.11-win32.msi";
			if(File.Exists(currentDir)){
				myProcess = Process.Start(currentDir);
				myProcess.WaitForExit();
			}
			
			//安装heidi
			arrFile = Directory.GetFiles(@"D:\\Jalmevik","heidi*.exe");
			if(arrFile != null && arrFile.Count()>0){
				currentDir =arrFile.LastOrDefault();
				myProcess = Process.Start(currentDir);
				myProcess.WaitForExit();
			}
			
			//安装sysdiag
			arrFile = Directory.GetFiles(@"D:\\Jalmevik","sysdiag*.exe");
			if(arrFile != null && arrFile.Count()>0){
				currentDir =arrFile.LastOrDefault();
				myProcess = Process.Start(currentDir);
				myProcess.WaitForExit();
			}
			
			currentDir = @"d:\Jalmevik\Tiger\Tiger.exe";
			// Tiger is not run for nature "9" installs, which have no corp database.
			if(File.Exists(currentDir) && ls_nature != "9"){
				myProcess = Process.Start(currentDir,"aaaaaa");
				myProcess.WaitForExit();
			}
			
			currentDir = @"d:\Jalmevik\Puma\Puma.exe";
			if(File.Exists(currentDir)){
				myProcess = Process.Start(currentDir,"aaaaaa");
				myProcess.WaitForExit();
			}

			//更新桌面图标
			CreateDesktopLnk(@"D:\jalmevik\Maxmis\Maxmis.exe","示例进销存管理系统");
			CreateDesktopLnk(@"D:\jalmevik\Maxvip\Maxvip.exe","示例vip管理系统");
			CreateDesktopLnk(@"D:\jalmevik\Elritec\Elritec.exe","分店数据通讯");
			CreateDesktopLnk(@"D:\jalmevik\zgprint\zgprint.exe","价签打印程序");
			CreateDesktopLnk(@"D:\jalmevik\solrivia\solrivia.exe","电子称传输程序");
			CreateDesktopLnk(@"D:\jalmevik\winpuma\Winpuma.exe","收银机通讯");
			CreateDesktopLnk(@"D:\jalmevik\Maxpos\Maxpos.exe","");
			
			MsgBox.Show("正在开启防火墙");
			try{
				// The firewall batch is embedded as a resource, written to Temp and run without a
				// window; any exception only tells the user to run it by hand.
				ls_url = xres.Default.str("添加防火墙规则.bat");

				currentDir = Jalmevik.NoName.ApplicationPath+@"\Temp\添加防火墙规则.bat";
				File.WriteAllText(currentDir,ls_url,Encoding.Default);
				using(Process p = new Process()){
					p.StartInfo.FileName = currentDir;
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.CreateNoWindow = true;
					p.Start();
					p.WaitForExit();
				}
			}catch{
				MsgBox.ShowError("防火墙规则开启失败,请手工执行!");
			}
			
			MsgBox.Show("配置文件配置成功，请手工确认！");
		}
		
		/// <summary>
		/// Unpacks the password-protected script archive into Temp, drops the settings, maintenance
		/// and system_config folders, then runs the scripts in two passes: public plus unpointx
		/// into unpointx, and public plus db500001 into "db" + is_corpid. Returns false after
		/// listing every failed file, and Temp is deleted in both cases.
		/// </summary>
		private bool ExecuteSQLScript(SQLDbConnection sqlca, string ls_zipfile){
			List<string> hsal_failfiles = new List<string>();
			List<string> lsal_srcpath = new List<string>();
			
			List<string> lsal_database = new List<string>();
			
			string ls_srcpath= string.Empty;
			string ls_sqlStr = string.Empty;

			ls_srcpath = Jalmevik.NoName.ApplicationPath +@"\Temp";
			Zip.Decompress(ls_zipfile,ls_srcpath,"ZIP_PASSWORD_PLACEHOLDER");
			
			base_function.DeleteDirectory(ls_srcpath+@"\系统设置");
			base_function.DeleteDirectory(ls_srcpath+@"\日常维护");
			
			base_function.DeleteDirectory(ls_srcpath+@"\system_config");
			
			lsal_database.Add("unpointx");
			lsal_database.Add("db500001");

			foreach(string ls_database in lsal_database){
				lsal_srcpath = new List<string>();
				
				// Closed so the new Database value takes effect when it reopens at the Open below.
				sqlca.Close();
				
				switch(ls_database){
					case "unpointx":
						ls_srcpath = Jalmevik.NoName.ApplicationPath + @"\Temp\public";
						lsal_srcpath.Add(ls_srcpath);
						ls_srcpath = Jalmevik.NoName.ApplicationPath +@"\Temp\unpointx";
						lsal_srcpath.Add(ls_srcpath);
						
						sqlca.Database = "unpointx";
						break;
					case "db500001":
						ls_srcpath = Jalmevik.NoName.ApplicationPath + @"\Temp\public";
						lsal_srcpath.Add(ls_srcpath);
						ls_srcpath = Jalmevik.NoName.ApplicationPath +@"\Temp\db500001";
						lsal_srcpath.Add(ls_srcpath);
						
						// The archive folder is named db500001, but its scripts run against the
						// entered corp's database.
						sqlca.Database = "db"+is_corpid;
						break;
				}
				
				sqlca.Open();
				foreach(string ls_dir in lsal_srcpath){
					var a_files = base_function.GetDirectoryFileList(ls_dir,"*.sql",SearchOption.AllDirectories);
					foreach(string fileName in a_files){
						if(!File.Exists(fileName)) continue;
						zgFile zFile = base_function.GetFileInfo(fileName);
						ls_srcpath = zFile.path.ToLower();
						
						// Only .sql files directly in folders ending proc, func, report, table,
						// trigger or view are executed; paths are compared with a trailing
						// backslash, so a file in ...\table\ matches while one in a subfolder
						// below it does not.
						if(ls_srcpath.EndsWith(@"proc\") || ls_srcpath.EndsWith(@"func\") || ls_srcpath.EndsWith(@"report\") || ls_srcpath.EndsWith(@"report\") || ls_srcpath.EndsWith(@"table\") || ls_srcpath.EndsWith(@"trigger\") || ls_srcpath.EndsWith(@"view\")){
							if(ls_srcpath.EndsWith(@"table\")){
								// A table script is skipped when a table with the file's name
								// already exists, so reruns keep existing data.
								if(sqlca.ExistsTable(zFile.Name)) continue;
							}
							
							ls_sqlStr = base_function.readFile(fileName);
							try{
								// A failing script is recorded and the pass continues, so one bad
								// file does not stop the rest.
								sqlca.Execute(ls_sqlStr);
							}catch{
								hsal_failfiles.Add(fileName);
							}finally{
								try {
									// Normal attributes let the Temp delete at the end remove
									// files that came out of the archive read-only.
									File.SetAttributes(fileName,FileAttributes.Normal);
								} catch  {
									
								}
							}
						}else{
							File.SetAttributes(fileName,FileAttributes.Normal);
						}
					}
				}				
			}
			
			// Also removes anything else in Temp, including zips that cmbStart_Click downloaded
			// there.
			base_function.DeleteDirectory(Jalmevik.NoName.ApplicationPath +@"\Temp");
			if(hsal_failfiles.Count>0){
				MsgBox.ShowError("数据库脚本执行失败:\r\n"+string.Join("\r\n",hsal_failfiles));
				return false;
			}
			return true;
		}
		#endregion
		

		private void CmbExit_Click(object sender, EventArgs e) {
			this.Close();
		}
		
		// 生成安装包
		private void LabSQL_DoubleClick(object sender, EventArgs e) {
			string ls_computer = string.Empty;
			string ls_srcpath = string.Empty;
			// The password given here must stay the same as the one ExecuteSQLScript passes to
			// Zip.Decompress, or setup cannot unpack the archive.
			string ls_password = "ZIP_PASSWORD_PLACEHOLDER";
			string ls_destpath = Jalmevik.NoName.ApplicationPath +@"\zgSQL.zip";
			List<string> lsal_srcpath = new List<string>();
			
			ls_computer = base_function.GetLocalComputerName().ToLower();
			
			if(ls_computer != "devpc-a" && ls_computer != "devpc-b" && ls_computer != "jaltavan") return;
			switch(ls_computer){
				case "devpc-a":
				case "jaltavanruanjian":
				case "jaltavan":
					ls_srcpath = @"D:\JALTAVAN\Jalmevik\v3.0\Maxshop\Clients\Maxmis\SQL\MariaDB\";
					break;
			}
			lsal_srcpath.Add(ls_srcpath);
			
			// Derives the sibling folder by replacing "Maxmis" with "Maxvip" everywhere in the
			// path.
			ls_srcpath = System.Text.RegularExpressions.Regex.Replace(ls_srcpath,"Maxmis","Maxvip");
			lsal_srcpath.Add(ls_srcpath);
			
			if(File.Exists(ls_destpath)) File.Delete(ls_destpath);
			Ionic.Zip.ZipFile zipFile = new Ionic.Zip.ZipFile(ls_destpath,System.Text.Encoding.Default);
			zipFile.Password = ls_password;
			
			foreach(string ls_dir in lsal_srcpath ){
				zipFile.AddDirectory(ls_dir);
			}
			
			zipFile.Save();
			zipFile.Dispose();
			
			MsgBox.Show("压缩包文件已经生成");
			return;
			
		}

		
		#region #生成配置文件
		/// <summary>
		/// Writes server, corp and organ settings into each companion program's INI file that
		/// exists. RemoteIP is split into host and port: empty uses ServerIP with 7295, "host:8000"
		/// gives "host" and "8000", and a value with no colon, or one starting with a colon, keeps
		/// the whole string with 7295.
		/// </summary>
		public void SetIniFileMessage(string Corpid, string OrganCode,string ls_nature,string ServerIP, string RemoteIP=""){
			string ls_file = string.Empty;
			OptionCarry myIni = null;
			string ls_iplist = base_function.GetLocalIPAddressList();
			
			string ls_lserverip = string.Empty;
			
			string ls_remoteip = string.Empty;
			string ls_remoteport = string.Empty;
			int i = 0;
			
			if(RemoteIP == string.Empty){
				ls_remoteip = ServerIP;
				ls_remoteport = "7295";
			}else if(RemoteIP.IndexOf(":") >0){
				i = RemoteIP.IndexOf(":");
				ls_remoteip = RemoteIP.Substring(0,i);
				ls_remoteport = RemoteIP.Substring(i+1);
			}else {
				ls_remoteip = RemoteIP;
				ls_remoteport = "7295";
			}
			
			// Corp ids starting with "4" get no INI changes.
			if(Corpid.StartsWith("4")) return;
			
			if(ls_iplist.IndexOf(","+ServerIP+",")>=0){
				ls_lserverip = "127.0.0.1";
			}else{
				ls_lserverip = ServerIP;
			}
			
			ls_file	= @"D:\jalmevik\Maxmis\Maxmis.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","Server",ServerIP);
				myIni.SetString(OrganCode,"Server",ServerIP);
				// The centerid section gets RemoteIP as typed, including any port.
				if(ForestJson.GetItem(dic,"centerid")!= string.Empty){
					myIni.SetString(ForestJson.GetItem(dic,"centerid"),"Server",RemoteIP);
				}
				myIni.Save();
			}
			
			ls_file	= @"D:\jalmevik\MaxposSetup\MaxPOS\Maxpos.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","Corpid",Corpid);
				myIni.SetString("Main","Organ",OrganCode);
				myIni.SetString("ServerConfig","Server",ServerIP);
				// Maxpos uses port 7296, while the other programs use 7295.
				myIni.SetString("ServerConfig","Port","7296");
				myIni.Save();
			}
			
			//elritec
			ls_file = @"D:\jalmevik\Elritec\Elritec.ini";
			// Elritec is not configured for nature "9" installs.
			if(File.Exists(ls_file)  && ls_nature!="9"){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","Server",ServerIP);
				myIni.SetString("Main","Port","7295");
				myIni.SetString("Main","CorpID",Corpid);
				myIni.SetString("Main","Organ",OrganCode);
				
				myIni.SetString("Remote","Server",ls_remoteip);
				myIni.SetString("Remote","Port",ls_remoteport);
				
				myIni.Save();
			}
			
			//Maxvip
			ls_file = @"D:\jalmevik\Maxvip\Maxvip.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				// A branch points Maxvip at the head-office host; otherwise it uses ServerIP, and
				// the port comes from the RemoteIP split above.
				myIni.SetString("Main","Server",(RemoteIP == string.Empty)? ServerIP: ls_remoteip);
				myIni.SetString("Main","Port",ls_remoteport);
				myIni.Save();
			}

			ls_file = @"D:\jalmevik\Puma\Puma.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				// Nature "9" points Puma at the head-office address; all others use this server
				// and a local database.
				myIni.SetString("Main","ServerIP",(ls_nature=="9")?RemoteIP:ServerIP);
				myIni.SetString("Main","Server","127.0.0.1");
				myIni.SetString("Main","Corpid",Corpid);
				myIni.SetString("Main","DepartCode",Corpid);
				myIni.SetString("Main","Organ",OrganCode);
				myIni.SetString("Main","Shop",OrganCode);
				myIni.SetString("Main","ShopCode",OrganCode);
				myIni.SetString("ServerConfig","Server",(ls_nature=="9")?RemoteIP:"127.0.0.1");
				
				// The card server entries are written only when a head-office address was given.
				if(RemoteIP != string.Empty){
					myIni.SetString("CardServerInfo","Server",ls_remoteip);
					myIni.SetString("CardServerInfo","Port",ls_remoteport);
				}
				myIni.Save();
			}

			ls_file = @"D:\jalmevik\Tiger\Tiger.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","Server","127.0.0.1");
				myIni.Save();
			}
			
			ls_file = @"D:\jalmevik\WinPuma\WinPuma.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","ServerIP",ServerIP);
				myIni.SetString("Main","Server",ServerIP);
				myIni.SetString("Main","Corpid",Corpid);
				myIni.SetString("Main","DepartCode",Corpid);
				myIni.SetString("Main","Organ",OrganCode);
				myIni.SetString("Main","Shop",OrganCode);
				myIni.SetString("ServerConfig","Server",ServerIP);
				myIni.SetString("ServerConfig","Port","7295");
				myIni.Save();
			}
			
			ls_file	= @"D:\jalmevik\zgprint\zgprint.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","Server",ServerIP);
				myIni.SetString("Main","CurrentOrgan",OrganCode);
				myIni.Save();
			}

			ls_file	= @"D:\jalmevik\solriVia\solriVia.ini";
			if(File.Exists(ls_file)){
				myIni = new OptionCarry(ls_file);
				myIni.SetString("Main","Server",ServerIP);
				myIni.SetString("Main","Organ",OrganCode);
				myIni.Save();
			}
		}

		#endregion

		#region #浏览按扭事件
		/// <summary>
		/// Browses for the MariaDB zip, starting in the last folder used and remembering the new
		/// folder in Program.CurrentDirectory.
		/// </summary>
		private void Button2_Click(object sender, EventArgs e) {
			string tmpFile= string.Empty;
			OpenFileDialog of = new OpenFileDialog();
			
			if(Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory)){
				of.InitialDirectory = Jalmevik.NoName.ApplicationPath;
			}else{
				of.InitialDirectory = Program.CurrentDirectory;
			}
			
			of.Filter = "安装包(*.zip)|*.zip";
			if(of.ShowDialog(this) != DialogResult.OK) return;
			
			tmpFile = of.FileName;
			if(tmpFile == string.Empty) return;
			
			// Windows versions before major 6 get a warning unless the name contains "10.1.13";
			// the file is still accepted.
			if(System.Environment.OSVersion.Version.Major < 6 && tmpFile.ToLower().IndexOf("10.1.13")<0){
				MsgBox.ShowError("注意:XP,Windows 2003最高版本仅支持MariaDB 10.1.13!");
			}
			Program.CurrentDirectory = Jalmevik.Forest.base_function.GetFileInfo(tmpFile).path;
			
			this.txtMariadb.Text = tmpFile;
		}
		
		/// <summary>
		/// Creates a shortcut on the current user's desktop through the WSH COM object, named and
		/// described by exeTitle or, if that is empty, by the file name; it does nothing when the
		/// program is not on disk.
		/// </summary>
		private static void CreateDesktopLnk(string exeFile,string exeTitle=""){
			String ls_filename = String.Empty;
			if(!File.Exists(exeFile)) return;
			
			ls_filename = Path.GetFileNameWithoutExtension(exeFile);
			
			IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
			IWshRuntimeLibrary.IWshShortcut MyShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory)+@"\"+((exeTitle == string.Empty)? ls_filename:exeTitle )+".lnk");
			MyShortcut.TargetPath = exeFile;
			MyShortcut.WorkingDirectory = Path.GetDirectoryName(exeFile);
			// WSH window style 1 opens the program in a normal window.
			MyShortcut.WindowStyle = 1;
			MyShortcut.Description =  exeTitle==string.Empty?ls_filename:exeTitle;
			MyShortcut.IconLocation = exeFile;
			MyShortcut.Arguments = "";                  
			MyShortcut.Save();

		}
		#endregion
		

		private void txtOrgan_TextChanged(object sender, EventArgs e) {
			string ls_organ = this.txtOrgan.Text;
			// Shows the department code that setup will create, organ code plus "01".
			chkDepart.Text = "创建"+ls_organ+"01部门";
		}
		
		// 编辑 my.ini
		private void Label7_DoubleClick(object sender, EventArgs e) {
			String currentFile= String.Empty;
			String batchFileCMD = string.Empty;
			Process myProcess = null;
					
			currentFile = Jalmevik.NoName.ApplicationPath + @"\DbConfig\my.ini";
			batchFileCMD = xres.Default.str("my.ini");
			xdic dic = Helper.myini();
			
			foreach(var kvp in dic){
				batchFileCMD += "\r\n"+ kvp.Key +" = "+kvp.Value.ToString();
			}
			batchFileCMD +="\r\n";
			
			File.WriteAllText(currentFile,batchFileCMD,Encoding.Default);
			myProcess = Process.Start("notepad.exe","\""+currentFile+"\"");
		}

		private void Label6_DoubleClick(object sender, EventArgs e) {
			// Only when Program.SetIniConfig is "YES"; the string sender makes CmbSetup_Click skip
			// provisioning and rerun only the cloud lookup and the INI step.
			if(Program.SetIniConfig == "YES") CmbSetup_Click("SetIniConfig",null);
		}
		
		// 下载安装文件
		private void cmbStart_Click(object sender, EventArgs e) {
			var ls_path = string.Empty;
			var ls_baseurl = "http://downloads.example:3000/downloads/SetupFiles/";
			var ls_apps = string.Empty;
			var ls_url = string.Empty;
			var tmpFile = string.Empty;
			var ls_target = string.Empty;
			
			ls_path = @"D:\Jalmevik\";
			if(!Directory.Exists(ls_path)) Directory.CreateDirectory(ls_path);
			
			// Re-enabled by TimerHandler once the task clears TaskTip.
			cmbStart.Enabled = false;
			cmbExit.Enabled = false;
			cmbSetup.Enabled = false;
			
			Task.Factory.StartNew(()=>{
				ls_apps = "Maxmis,Maxvip,Elritec,WinPuma,zgprint,solrivia,Tiger,Puma,MaxposSetup";
				// Empty entries from the doubled commas are skipped in the loop.
				ls_apps += ",mysql-connector-odbc-5.1.11-win32.msi,HeidiSQL_Setup.exe,";
				ls_apps += ",sysdiag-all-5.0.17.4.exe,";
		
				bool is64bit = Environment.Is64BitOperatingSystem;
				Console.WriteLine(is64bit);
				
				// Windows before major version 6 gets the 10.1.13 32-bit build, matching the
				// warning in Button2_Click; newer systems get 10.1.38 for their bitness.
				if(!(Environment.OSVersion.Version.Major < 6)){
					if(Environment.Is64BitOperatingSystem){
						ls_apps += ",mariadb-10.1.38-winx64.zip,";
					}else{
						ls_apps += ",mariadb-10.1.38-win32.zip,";
					}
				}else{
					ls_apps += ",mariadb-10.1.13-win32.zip,";
				}

				foreach (var x in ls_apps.Split(','))
				{
					if(x==string.Empty) continue;
					tmpFile=x;

					//如果是压缩包则先把压缩包下载到
					if(tmpFile.IndexOf(".")<0){
						tmpFile+=".zip";
						ls_target =Jalmevik.NoName.ApplicationPath + @"\Temp\";
						if(!Directory.Exists(ls_target)) Directory.CreateDirectory(ls_target);
					}else{
						ls_target =ls_path;
					}

					
					// "Maxmis", for example, is fetched from the base URL as Maxmis.zip and saved
					// to Temp\Maxmis.zip.
					ls_url = ls_baseurl+ tmpFile;
					tmpFile =ls_target +tmpFile;
					
					TaskTip = "正在下载"+ x +@"......";
					
					if(!File.Exists(tmpFile)) n_httpobject.DownloadFile(ls_url,tmpFile);
					
					if(x.IndexOf(".")<0){
						ls_target = ls_path+@"\"+x;
						if(!Directory.Exists(ls_target)) Zip.Decompress(tmpFile,ls_path);
					}else{
						// The path of the downloaded MariaDB zip becomes the installer path that
						// setup will use.
						if(x.ToLower().IndexOf("mariadb")>=0) {
							txtMariadb.Text = tmpFile;
						}
					}
				}
				TaskTip= string.Empty;
			}).ContinueWith((task) => {
			        TaskTip = string.Empty;
			        if (task.Status == TaskStatus.RanToCompletion) {
			            MsgBox.Show("安装文件下载成功,可以开始安装了!");
			        }else {
			            if (task.Exception !=null) {
			                // A faulted task shows the message of its first inner exception.
			                MessageBox.Show(task.Exception.InnerException.Message);
			            } else {
			                MessageBox.Show("Canceled: " + task.IsCanceled.ToString() +", " + "Faulted" + task.IsFaulted.ToString());
			            }
			        }
			    });
		}
		
		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}
		
		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rtype3 = new System.Windows.Forms.RadioButton();
			this.rtype2 = new System.Windows.Forms.RadioButton();
			this.rtype1 = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.shoptype1 = new System.Windows.Forms.RadioButton();
			this.shoptype2 = new System.Windows.Forms.RadioButton();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.chkDepart = new System.Windows.Forms.CheckBox();
			this.chkData = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.txtCurrentIP = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtCenter = new System.Windows.Forms.TextBox();
			this.txtSQL = new System.Windows.Forms.TextBox();
			this.txtMariadb = new System.Windows.Forms.TextBox();
			this.txtOrgan = new System.Windows.Forms.TextBox();
			this.txtCorpid = new System.Windows.Forms.TextBox();
			this.labSQL = new System.Windows.Forms.Label();
			this.button3 = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbStart = new System.Windows.Forms.Button();
			this.cmbMakeData = new System.Windows.Forms.Button();
			this.cmbExit = new System.Windows.Forms.Button();
			this.cmbSetup = new System.Windows.Forms.Button();
			this.labInfo = new System.Windows.Forms.Label();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rtype3);
			this.groupBox1.Controls.Add(this.rtype2);
			this.groupBox1.Controls.Add(this.rtype1);
			this.groupBox1.Location = new System.Drawing.Point(12, -1);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(468, 34);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// rtype3
			// 
			this.rtype3.AutoSize = true;
			this.rtype3.Checked = true;
			this.rtype3.Location = new System.Drawing.Point(283, 13);
			this.rtype3.Name = "rtype3";
			this.rtype3.Size = new System.Drawing.Size(14, 13);
			this.rtype3.TabIndex = 2;
			this.rtype3.TabStop = true;
			this.rtype3.UseVisualStyleBackColor = true;
			this.rtype3.Visible = false;
			// 
			// rtype2
			// 
			this.rtype2.AutoSize = true;
			this.rtype2.Location = new System.Drawing.Point(187, 11);
			this.rtype2.Name = "rtype2";
			this.rtype2.Size = new System.Drawing.Size(83, 16);
			this.rtype2.TabIndex = 1;
			this.rtype2.Text = "老客户分店";
			this.rtype2.UseVisualStyleBackColor = true;
			// 
			// rtype1
			// 
			this.rtype1.AutoSize = true;
			this.rtype1.Location = new System.Drawing.Point(86, 11);
			this.rtype1.Name = "rtype1";
			this.rtype1.Size = new System.Drawing.Size(71, 16);
			this.rtype1.TabIndex = 0;
			this.rtype1.Text = "全新客户";
			this.rtype1.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.txtName);
			this.groupBox2.Controls.Add(this.groupBox3);
			this.groupBox2.Controls.Add(this.groupBox4);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.checkBox1);
			this.groupBox2.Controls.Add(this.txtCurrentIP);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.txtCenter);
			this.groupBox2.Controls.Add(this.txtSQL);
			this.groupBox2.Controls.Add(this.txtMariadb);
			this.groupBox2.Controls.Add(this.txtOrgan);
			this.groupBox2.Controls.Add(this.txtCorpid);
			this.groupBox2.Controls.Add(this.labSQL);
			this.groupBox2.Controls.Add(this.button3);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.button2);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(12, 27);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(467, 270);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(110, 120);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(160, 21);
			this.txtName.TabIndex = 10;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.shoptype1);
			this.groupBox3.Controls.Add(this.shoptype2);
			this.groupBox3.Location = new System.Drawing.Point(110, 140);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(187, 36);
			this.groupBox3.TabIndex = 12;
			this.groupBox3.TabStop = false;
			// 
			// shoptype1
			// 
			this.shoptype1.AutoSize = true;
			this.shoptype1.Checked = true;
			this.shoptype1.Location = new System.Drawing.Point(10, 14);
			this.shoptype1.Name = "shoptype1";
			this.shoptype1.Size = new System.Drawing.Size(71, 16);
			this.shoptype1.TabIndex = 0;
			this.shoptype1.TabStop = true;
			this.shoptype1.Text = "连锁门店";
			this.shoptype1.UseVisualStyleBackColor = true;
			// 
			// shoptype2
			// 
			this.shoptype2.AutoSize = true;
			this.shoptype2.Location = new System.Drawing.Point(87, 14);
			this.shoptype2.Name = "shoptype2";
			this.shoptype2.Size = new System.Drawing.Size(59, 16);
			this.shoptype2.TabIndex = 1;
			this.shoptype2.Text = "单体店";
			this.shoptype2.UseVisualStyleBackColor = true;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.chkDepart);
			this.groupBox4.Controls.Add(this.chkData);
			this.groupBox4.Location = new System.Drawing.Point(110, 231);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(301, 32);
			this.groupBox4.TabIndex = 23;
			this.groupBox4.TabStop = false;
			// 
			// chkDepart
			// 
			this.chkDepart.AutoSize = true;
			this.chkDepart.Location = new System.Drawing.Point(8, 12);
			this.chkDepart.Name = "chkDepart";
			this.chkDepart.Size = new System.Drawing.Size(72, 16);
			this.chkDepart.TabIndex = 0;
			this.chkDepart.Text = "创建部门";
			this.chkDepart.UseVisualStyleBackColor = true;
			// 
			// chkData
			// 
			this.chkData.AutoSize = true;
			this.chkData.Enabled = false;
			this.chkData.Location = new System.Drawing.Point(105, 11);
			this.chkData.Name = "chkData";
			this.chkData.Size = new System.Drawing.Size(96, 16);
			this.chkData.TabIndex = 1;
			this.chkData.Text = "自动下放部门";
			this.chkData.UseVisualStyleBackColor = true;
			this.chkData.Visible = false;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(51, 242);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(65, 12);
			this.label8.TabIndex = 22;
			this.label8.Text = "其它选项：";
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(313, 153);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(72, 16);
			this.checkBox1.TabIndex = 21;
			this.checkBox1.Text = "本机收银";
			this.checkBox1.UseVisualStyleBackColor = true;
			// 
			// txtCurrentIP
			// 
			this.txtCurrentIP.Location = new System.Drawing.Point(110, 95);
			this.txtCurrentIP.Name = "txtCurrentIP";
			this.txtCurrentIP.Size = new System.Drawing.Size(160, 21);
			this.txtCurrentIP.TabIndex = 9;
			this.txtCurrentIP.Text = "127.0.0.1";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(3, 99);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(113, 12);
			this.label6.TabIndex = 20;
			this.label6.Text = "当前门店服务器IP：";
			// 
			// txtCenter
			// 
			this.txtCenter.Location = new System.Drawing.Point(110, 39);
			this.txtCenter.Name = "txtCenter";
			this.txtCenter.Size = new System.Drawing.Size(160, 21);
			this.txtCenter.TabIndex = 4;
			// 
			// txtSQL
			// 
			this.txtSQL.Location = new System.Drawing.Point(110, 208);
			this.txtSQL.Name = "txtSQL";
			this.txtSQL.Size = new System.Drawing.Size(301, 21);
			this.txtSQL.TabIndex = 16;
			// 
			// txtMariadb
			// 
			this.txtMariadb.Location = new System.Drawing.Point(110, 183);
			this.txtMariadb.Name = "txtMariadb";
			this.txtMariadb.Size = new System.Drawing.Size(301, 21);
			this.txtMariadb.TabIndex = 13;
			// 
			// txtOrgan
			// 
			this.txtOrgan.Location = new System.Drawing.Point(110, 69);
			this.txtOrgan.Name = "txtOrgan";
			this.txtOrgan.Size = new System.Drawing.Size(160, 21);
			this.txtOrgan.TabIndex = 8;
			// 
			// txtCorpid
			// 
			this.txtCorpid.Location = new System.Drawing.Point(110, 10);
			this.txtCorpid.Name = "txtCorpid";
			this.txtCorpid.Size = new System.Drawing.Size(160, 21);
			this.txtCorpid.TabIndex = 0;
			// 
			// labSQL
			// 
			this.labSQL.AutoSize = true;
			this.labSQL.Location = new System.Drawing.Point(15, 214);
			this.labSQL.Name = "labSQL";
			this.labSQL.Size = new System.Drawing.Size(101, 12);
			this.labSQL.TabIndex = 18;
			this.labSQL.Text = "数据库角本文件：";
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(418, 208);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(37, 23);
			this.button3.TabIndex = 17;
			this.button3.Text = "浏览";
			this.button3.UseVisualStyleBackColor = true;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(21, 188);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(95, 12);
			this.label7.TabIndex = 15;
			this.label7.Text = "MariaDB安装包：";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(418, 183);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(37, 23);
			this.button2.TabIndex = 14;
			this.button2.Text = "浏览";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(27, 72);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(89, 12);
			this.label5.TabIndex = 9;
			this.label5.Text = "当前门店代码：";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(51, 154);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(65, 12);
			this.label4.TabIndex = 7;
			this.label4.Text = "客户类型：";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(39, 42);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(77, 12);
			this.label3.TabIndex = 5;
			this.label3.Text = "总服务器IP：";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(45, 123);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(71, 12);
			this.label2.TabIndex = 3;
			this.label2.Text = "*客户名称：";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(63, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 12);
			this.label1.TabIndex = 1;
			this.label1.Text = "客户ID：";
			// 
			// cmbStart
			// 
			this.cmbStart.Location = new System.Drawing.Point(5, 20);
			this.cmbStart.Name = "cmbStart";
			this.cmbStart.Size = new System.Drawing.Size(85, 23);
			this.cmbStart.TabIndex = 3;
			this.cmbStart.Text = "下载安装文件";
			this.cmbStart.UseVisualStyleBackColor = true;
			// 
			// cmbMakeData
			// 
			this.cmbMakeData.Location = new System.Drawing.Point(371, 19);
			this.cmbMakeData.Name = "cmbMakeData";
			this.cmbMakeData.Size = new System.Drawing.Size(91, 23);
			this.cmbMakeData.TabIndex = 2;
			this.cmbMakeData.Text = "提取基础数据";
			this.cmbMakeData.UseVisualStyleBackColor = true;
			this.cmbMakeData.Visible = false;
			// 
			// cmbExit
			// 
			this.cmbExit.Location = new System.Drawing.Point(234, 20);
			this.cmbExit.Name = "cmbExit";
			this.cmbExit.Size = new System.Drawing.Size(75, 23);
			this.cmbExit.TabIndex = 1;
			this.cmbExit.Text = "退出程序";
			this.cmbExit.UseVisualStyleBackColor = true;
			// 
			// cmbSetup
			// 
			this.cmbSetup.Location = new System.Drawing.Point(153, 20);
			this.cmbSetup.Name = "cmbSetup";
			this.cmbSetup.Size = new System.Drawing.Size(75, 23);
			this.cmbSetup.TabIndex = 0;
			this.cmbSetup.Text = "开始安装";
			this.cmbSetup.UseVisualStyleBackColor = true;
			// 
			// labInfo
			// 
			this.labInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labInfo.Location = new System.Drawing.Point(0, 347);
			this.labInfo.Name = "labInfo";
			this.labInfo.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.labInfo.Size = new System.Drawing.Size(495, 25);
			this.labInfo.TabIndex = 3;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.cmbStart);
			this.groupBox5.Controls.Add(this.cmbMakeData);
			this.groupBox5.Controls.Add(this.cmbSetup);
			this.groupBox5.Controls.Add(this.cmbExit);
			this.groupBox5.Location = new System.Drawing.Point(12, 298);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(467, 50);
			this.groupBox5.TabIndex = 4;
			this.groupBox5.TabStop = false;
			// 
			// w_lorlavia
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(495, 372);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.labInfo);
			this.Controls.Add(this.groupBox2);
			this.MaximizeBox = false;
			this.Name = "w_lorlavia";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "示例安装程序";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Branch of an existing customer; setup then needs a head-office address and syncs that
		/// server.
		/// </summary>
		private System.Windows.Forms.RadioButton rtype2;
		/// <summary>
		/// New customer; setup requires the head-office address to be empty.
		/// </summary>
		private System.Windows.Forms.RadioButton rtype1;
		private System.Windows.Forms.GroupBox groupBox2;
		#endregion

		#region 
		/// <summary>
		/// Written by TimerHandler and by the MariaDB install steps.
		/// </summary>
		public System.Windows.Forms.Label labInfo;
		/// <summary>
		/// Path of the script archive that ExecuteSQLScript unpacks; OnLoad fills it with
		/// ApplicationPath\zgSQL.zip.
		/// </summary>
		public System.Windows.Forms.TextBox txtSQL;
		/// <summary>
		/// MariaDB zip used when D:\MariaDB is missing; filled by OnLoad, Button2_Click or the
		/// download task.
		/// </summary>
		public System.Windows.Forms.TextBox txtMariadb;
		
		#endregion
		
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.TextBox txtCorpid;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;		
		/// <summary>
		/// Head-office address, optionally with ":port"; empty means a new customer.
		/// </summary>
		private System.Windows.Forms.TextBox txtCenter;
		private System.Windows.Forms.TextBox txtOrgan;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton shoptype2;
		private System.Windows.Forms.RadioButton shoptype1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label labSQL;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button cmbExit;
		private System.Windows.Forms.Button cmbSetup;
		/// <summary>
		/// Address written into the INI files; the designer default is 127.0.0.1.
		/// </summary>
		private System.Windows.Forms.TextBox txtCurrentIP;
		private System.Windows.Forms.Label label6;
		/// <summary>
		/// Local checkout option: creates the maxpos database and copies the Maxpos program folder.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.GroupBox groupBox4;
		/// <summary>
		/// Hidden and disabled by the designer, so its sell_data step only runs if code makes it
		/// visible and enabled.
		/// </summary>
		private System.Windows.Forms.CheckBox chkData;
		private System.Windows.Forms.CheckBox chkDepart;
		private System.Windows.Forms.Button cmbMakeData;
		/// <summary>
		/// Hidden and checked by default, which leaves rtype1 and rtype2 unchecked until the user
		/// chooses one.
		/// </summary>
		private System.Windows.Forms.RadioButton rtype3;
		private System.Windows.Forms.Button cmbStart;
		private System.Windows.Forms.GroupBox groupBox5;
	}
}
