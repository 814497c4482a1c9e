/*
 * Pushes PLU files to a list of networked scales and shows the tools' console output in a
 * read-only text box. On load, a 100 ms timer fires once, disposes itself and starts a background
 * thread. That thread reads the List<xdic> from Tag and writes a batch file of AclasSDKConsole
 * commands. It then runs one external tool per entry whose plufile exists, chosen by the entry's
 * type, and stores the exit code under "RetCode". Output reaches the text box through appendText,
 * which marshals to the UI thread. After the loop the thread waits il_sleep milliseconds and
 * closes the form, and closing kills the current tool if it is still running.
 */
using g;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Jalmevik;
using System.Diagnostics;

namespace Jalmevik.Forest.solriVia {
	public class w_djform : Form {
		private System.Windows.Forms.Timer _timer;
		/// <summary>
		/// Pause in milliseconds between the end of the uploads and the automatic close; a click on
		/// the text box raises it to 40000 so the log can be read.
		/// </summary>
		private int il_sleep = 2000;
		/// <summary>
		/// Running line number shared by every tool's output, so numbering continues from one scale
		/// to the next.
		/// </summary>
		private int _counter = 0;
		private Process _proc = null;
		/// <summary>
		/// Set on the UI thread when closing starts and on the upload thread when it finishes, and
		/// read by appendText from both threads, hence volatile.
		/// </summary>
		private volatile bool _exited = false;
		/// <summary>
		/// The current item's "FormFile" path, set before that item's tool runs; go and yhgo_dll
		/// check it to decide whether notes are sent as well.
		/// </summary>
		private string formfile = string.Empty;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private IContainer components = null;

		public w_djform() {
			this.InitializeComponent();

			// Once closing starts, appendText queues no more lines for the text box.
			this.FormClosing += (s1, e1) => this._exited = true;
			// Stops asynchronous output reading before killing the tool, then waits and releases
			// it; errors are ignored, for instance when the tool exits between the HasExited check
			// and Kill.
			this.FormClosed += (s1, e1) => {
				try {
					if (this._proc != null && !this._proc.HasExited) {
						this._proc.CancelOutputRead();
						this._proc.Kill();
						this._proc.WaitForExit();
						this._proc.Close();
					}
				} catch { }
			};
			this.richTextBox1.MouseClick += new MouseEventHandler(this.RichTextBox1_MouseClick);
		}

		/// <summary>
		/// Native write used by yhgo_dll; its negative results are mapped to messages there.
		/// </summary>
		[DllImport("elsdk.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern int elsdk_write(StringBuilder ip, int type, StringBuilder file_path);

		/// <summary>
		/// Load only starts the timer, so the upload thread begins after Load returns, once the
		/// form can receive BeginInvoke and Invoke calls.
		/// </summary>
		private void w_djform_Load(object sender, EventArgs e) {
			this._timer = new System.Windows.Forms.Timer();
			this._timer.Tick += new EventHandler(this.Timer_Tick);
			this._timer.Interval = 100;
			this._timer.Start();
		}

		/// <summary>
		/// queued is true only on the marshalled call, so a line already queued before closing
		/// started is still shown.
		/// </summary>
		private void appendText(string line, bool queued = false) {
			if (this._exited && !queued) return;
			try {
				// Lines come from the upload thread and the tools' output callbacks; they are queued
				// in order to the UI thread, which owns the text box, and shown there even if closing
				// has started meanwhile.
				if (this.InvokeRequired) {
					this.BeginInvoke(new Action<string, bool>(this.appendText), line, true);
					return;
				}
				this.richTextBox1.AppendText(line);
				this.richTextBox1.SelectionStart = this.richTextBox1.TextLength;
				this.richTextBox1.SelectionLength = 0;
			} catch { }
		}

		private void Timer_Tick(object sender, EventArgs e) {
			// 发送电子秤数据
			string ls_result = string.Empty;
			StringBuilder sb = new StringBuilder();
			string ls_path;
		
			// Disabled and disposed on the first tick, so the upload thread is started only once.
			_timer.Enabled = false;
			_timer.Dispose();
			int code = -1;
			new Thread(() => {
				// A background thread, so it does not keep the application alive once the UI has
				// gone.
				Thread.CurrentThread.IsBackground = true;
				var list = (this.Tag as List<xdic>);
				//1.创建bat
				foreach (var item in list) {
					// These two types and "易衡" are uploaded with their own tools in step 3, so
					// they get no line in the batch file.
					if (item.GetString("type") == "寺冈SM110" || item.GetString("type") == "寺冈SM120") {
						continue;
					} else if (item.GetString("type") == "易衡") {
						continue;
					}
					//yh200 tcp协议
					ls_result = string.Format(@"d:\jalmevik\solrivia\AclasSDKConsole.exe -h ""{0}"" -t Down -b PLU -n ""{1}"" -f Ansi", item.GetString("ip"), item.GetString("plufile"));
					sb.AppendLine(ls_result);
				}
				//2.写bat
				if (sb.Length > 10) {
					try {
						ls_result = sb.ToString();
						ls_path = Jalmevik.NoName.ApplicationPath + "\\temp\\";
						if (!System.IO.Directory.Exists(ls_path))
							System.IO.Directory.CreateDirectory(ls_path);
						File.WriteAllText(ls_path + "\\dj.bat", sb.ToString());
					} catch { }
				}
				//3.依次执行文件上传
				foreach (var item in list) {
					var ip = item.GetString("ip");
					var file = item.GetString("plufile");
					this.formfile = item.GetString("FormFile");
					// Entries with no plufile, or whose file is missing, are skipped and get no
					// RetCode.
					if (file == null || file == string.Empty || !File.Exists(file)) {
						continue;
					}
					//把下载的每包数据文件发到秤上
					this.appendText(string.Format("download {0} for {1}...\r\n", file, ip));
					_proc = null;
					if (item.GetString("type") == "寺冈SM110" || item.GetString("type") == "寺冈SM120") {
						_proc = this.sggo(ip, item.GetString("type"), file, line => this.appendText(line));
					} else if (item.GetString("type") == "易衡") {
						_proc = this.yhgo(ip, file, line => this.appendText(line));
					} else {
						_proc = this.go(ip, file, line => this.appendText(line));
					}
					if (_proc != null) {
						// getexitcode waits again, reads the exit code and releases the process;
						// it returns -9 if the code cannot be read.
						code = this.getexitcode(_proc);
					}
					item["RetCode"] = code;
				}//上传循环结束
				// Set before the pause, so output lines arriving late are dropped while the
				// finished log stays visible for il_sleep ms.
				this._exited = true;
				Thread.Sleep(il_sleep);
				// Closed on the UI thread, unless the user has closed the window already; then its
				// handle is gone and Invoke throws, which is let go.
				try {
					this.Invoke(new Action(() => { if (this.Visible) this.Close(); }));
				} catch (InvalidOperationException) { }
			}).Start();
		}//timer tick


		private Process sggo(string ip, string type, string plupath, Action<string> write) {
			string suffix = string.Empty;
			// SM110 gets ":sm110" appended to the address passed with -s; SM120 uses the plain ip.
			if (type == "寺冈SM110")
				suffix = ":sm110";
			ProcessStartInfo psi;
			psi = new ProcessStartInfo();
			psi.FileName = NoName.ApplicationPath + "\\digicon\\digicon.exe";
			psi.Arguments = string.Format(" -P -s {0}{1} -i \"{2}\" -m plu_template.json", ip, suffix, plupath);
			psi.WorkingDirectory = NoName.ApplicationPath + "\\digicon";
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			psi.RedirectStandardOutput = true;
			var proc = new Process();
			proc.StartInfo = psi;
			// OutputDataReceived also fires with null Data when the stream closes, so each run
			// ends with one numbered empty line.
			proc.OutputDataReceived += (s1, e1) => write(++_counter + ": " + e1.Data + "\r\n");
			proc.Start();
			proc.BeginOutputReadLine();
			proc.WaitForExit();
			return proc;
		}

		/// <summary>
		/// Downloads the PLU file, then, if formfile exists, sends up to four note files. The
		/// returned process is the last one started, so RetCode reflects the last note upload when
		/// notes were sent.
		/// </summary>
		private Process go(string ip, string plupath, Action<string> write) {
			const int COUNT_OF_NOTES = 4;
			int li_index = 0;
			//下载码表
			ProcessStartInfo psi;
			psi = new ProcessStartInfo();
			psi.FileName = "AclasSDKConsole.exe";
			psi.Arguments = string.Format("-h \"{0}\" -t Down -b PLU -n \"{1}\" -f Ansi", ip, plupath);
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			psi.RedirectStandardOutput = true;
			this.appendText(psi.FileName + " " + psi.Arguments);
			var proc = new Process();
			proc.StartInfo = psi;
			proc.OutputDataReceived += (s1, e1) => write(++this._counter + ": " + e1.Data + "\r\n");
			proc.Start();
			proc.BeginOutputReadLine();
			proc.WaitForExit();
			if (formfile != string.Empty && File.Exists(formfile)) {
				string text = base_function.ReadAllFormatText(formfile);
				List<object> items = (global::g.xjson.to_object(text) as object[]).ToList<object>();
				//写note
				li_index = 0;
				// li_index is raised before use, so the indexes tried are 1 to 4; an index with no
				// rows is skipped.
				while (li_index < COUNT_OF_NOTES) {
					li_index++;
					var notes = items.FindAll(row => (row as xdic).GetInt32("index") == li_index);
					if (notes == null || notes.Count <= 0)
						continue;
					// For example, formfile "a.json" at index 2 gives "a.jsonnote2", which is sent
					// with -b NOTE2.
					string filename = this.formfile + "note" + li_index.ToString();
					string json = ForestJson.to_result(notes, "PLUID,Value", "\t");
					// The file starts with the header line "PLUID<tab>Value", followed by one
					// tab-separated row per note.
					json = "PLUID\tValue\r\n" + json;
					File.WriteAllText(filename, json, Encoding.Default);
					psi = new ProcessStartInfo();
					psi.FileName = "AclasSDKConsole.exe";
					psi.Arguments = string.Format("-h \"{0}\" -t Down -b NOTE" + li_index.ToString() + " -n \"{1}\" -f Ansi", ip, filename);
					psi.UseShellExecute = false;
					psi.CreateNoWindow = true;
					psi.RedirectStandardOutput = true;
					this.appendText(psi.FileName + " " + psi.Arguments);
					proc = new Process();
					proc.StartInfo = psi;
					proc.OutputDataReceived += (s1, e1) => write(++_counter + ": " + e1.Data + "\r\n");
					proc.Start();
					proc.BeginOutputReadLine();
					// Each note upload waits at most five minutes (5 * 60 * 1000 = 300000 ms);
					// getexitcode later waits on the last one without a limit.
					proc.WaitForExit(5 * 60 * 1000);
				}
			} //if
			return proc;
		}//end of go

		/// <summary>
		/// The returned code and errmsg come from the first write. A second write, with the same ip
		/// and path, runs only when formfile exists.
		/// </summary>
		private int yhgo_dll(string ip, string plupath, ref string errmsg) {
			string msg;
			var code = -1;
			StringBuilder str1 = new StringBuilder(200);
			StringBuilder str2 = new StringBuilder(200);
			str1.Append(ip);
			str2.Append(plupath);

			// -1 and -2 map to a network message, -3 to a file read message and -4 to a format
			// message; every other value counts as "ok".
			int result = elsdk_write(str1, 9, str2);
			switch (result) {
				case -1:
				case -2:
					msg = "check net or ip";
					break;
				case -3:
					msg = "read file error";
					break;
				case -4:
					msg = "text format error";
					break;
				default:
					msg = "ok";
					break;
			}
			code = result;
			errmsg = msg;
			Console.WriteLine("dll return code:" + code.ToString());
			Console.WriteLine(formfile);
			//加个延时
			Thread.Sleep(200);
			//解决note上传问题 2015.03.18
			str2 = new StringBuilder(200);
			str2.Append(plupath);
			//如果有电子面签
			if (System.IO.File.Exists(formfile)) {
				result = elsdk_write(str1, 8, str2);
				switch (result) {
					case -1:
					case -2:
						msg = "check net or ip";
						break;
					case -3:
						msg = "read file error";
						break;
					case -4:
						msg = "text format error";
						break;
					default:
						msg = "ok";
						break;
				}
			} // if IO.File.Exists(formfile)
			return code;
		}

		private Process yhgo(string ip, string plupath, Action<string> write) {
			ProcessStartInfo psi;
			psi = new ProcessStartInfo();
			psi.FileName = "EHEScaleCMD.exe";
			// The plupath is prefixed with ".\", so it is resolved against the working directory.
			psi.Arguments = string.Format(@"-h {0} -f .\{1} -m update", ip, plupath);
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			psi.RedirectStandardOutput = true;
			var proc = new Process();
			proc.StartInfo = psi;
			proc.OutputDataReceived += (s1, e1) => write(++_counter + ": " + e1.Data + "\r\n");
			proc.Start();
			proc.BeginOutputReadLine();
			proc.WaitForExit();
			return proc;
		}
		private int getexitcode(Process proc) {
			try {
				proc.WaitForExit();
				var code = proc.ExitCode;
				proc.Close();
				return code;
			} catch {
				return -9;
			}
		}

		private void RichTextBox1_MouseClick(object sender, MouseEventArgs e) {
			// The pause value is read only when Sleep is called, so a click after the pause has
			// begun does not lengthen it.
			il_sleep = 40000;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// richTextBox1
			// 
			this.richTextBox1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox1.Location = new System.Drawing.Point(12, 12);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new System.Drawing.Size(534, 252);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.Text = "";
			// 
			// w_djform
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(558, 276);
			this.Controls.Add(this.richTextBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "w_djform";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "电子秤传输程序";
			this.Load += new System.EventHandler(this.w_djform_Load);
			this.ResumeLayout(false);

		}
	}
}
