/*
 * A dialog that pushes PLU files, and optional nutrition note files, to a list of networked scales
 * through the native AclasSDK66 library and logs the progress. OnLoad initializes the SDK and
 * starts a background thread that walks the device list taken from Tag, calling StartProcess for
 * each file, which blocks until the SDK task ends. The SDK reports through OnProgressEvent, which
 * writes the shared _current/_total counters and the device's "RetCode" entry. A 300 ms UI timer
 * prints those counters, and appendlog routes every log line to the UI thread. When the list is
 * done the thread closes the dialog with OK, and OnClosed stops any running task before finalizing
 * the SDK.
 */
using g;

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Threading;
 

namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// w_Link66 的摘要说明。
    /// </summary>
    public partial class w_link66 : System.Windows.Forms.Form
    {
        public w_link66()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            richTextBox1.MouseClick += new MouseEventHandler(RichTextBox1_MouseClick);
        }

        private const string LibraryName = "AclasSDK66.dll";
        /// <summary>
        /// Result codes passed as nErrorCode to OnProgressEvent: 0 ends a task successfully, 1
        /// reports progress, 2 ends it terminated.
        /// </summary>
        private const int ASSDK_Err_Success = 0;
        private const int ASSDK_Err_Progress = 1;
        private const int ASSDK_Err_Terminate = 2;

        private const int ASSDK_ProtocolType_Pecr = 1;
        private const int ASSDK_ProtocolType_Hecr = 2;
        private const int ASSDK_ProtocolType_TSecr = 3;

        private const int ASSDK_ProtocolType_None = 0;

        /// <summary>
        /// Byte-packed so its layout matches the native device record field for field, with the
        /// fixed-length arrays sized exactly as the SDK expects; it is filled by
        /// AclasSDK_GetDevicesInfo, and only Addr, Port and ProtocolType are read back here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TASSDKDeviceInfo
        {
            public uint ProtocolType;
            public uint Addr;
            public uint Port;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Name;
            public uint ID;
            public uint Version;
            public byte Country;
            public byte DepartmentID;
            public byte KeyType;
            public ulong PrinterDot;
            public Int64 PrnStartDate;
            public uint LabelPage;
            public uint PrinterNo;
            public ushort PLUStorage;
            public ushort HotKeyCount;
            public ushort NutritionStorage;
            public ushort DiscountStorage;
            public ushort Note1Storage;
            public ushort Note2Storage;
            public ushort Note3Storage;
            public ushort Note4Storage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] FirmwareVersion;
            public byte DefaultProtocol;
            public byte LFCodeLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] DeviceId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] StockId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 155)]
            public byte[] Adjunct;
        }

        /// <summary>
        /// Only ASSDK_ProcType_Down is used, so every task here sends a file to the scale.
        /// </summary>
        private const int ASSDK_ProcType_Down = 0;
        private const int ASSDK_ProcType_UP = 1;
        private const int ASSDK_ProcType_Edit = 2;
        private const int ASSDK_ProcType_Del = 3;
        private const int ASSDK_ProcType_List = 4;
        private const int ASSDK_ProcType_Empty = 5;
        private const int ASSDK_ProcType_Reserve = 16;

        #region plu 数据源

        /// <summary>
        /// StartProcess takes these codes as four-digit strings: "0000" is the PLU file, and the
        /// nutrition notes map onto Note1–Note3 (12–14) and Note4 (28).
        /// </summary>
        private const int ASSDK_DataType_PLU = 0;
        private const int ASSDK_DataType_Unit = 1;
		private const int ASSDK_DataType_Department = 2;
        private const int ASSDK_DataType_HotKey = 3;
        private const int ASSDK_DataType_Group = 4;
        private const int ASSDK_DataType_Discount = 5;
		private const int ASSDK_DataType_Origin = 6;
        private const int ASSDK_DataType_Country = 7;
		private const int ASSDK_DataType_SlaughterHouse = 8;
        private const int ASSDK_DataType_Cuttinghall = 9;
        private const int ASSDK_DataType_Tare = 10;
        private const int ASSDK_DataType_Nutrition = 11;
        private const int ASSDK_DataType_Note1 = 12;
        private const int ASSDK_DataType_Note2 = 13;
        private const int ASSDK_DataType_Note3 = 14;
        private const int ASSDK_DataType_Options = 16;
        private const int ASSDK_DataType_CustomBarcode = 17;
        private const int ASSDK_DataType_LabelPrintRecord = 18;
        private const int ASSDK_DataType_HeaderInfo = 19;
        private const int ASSDK_DataType_FooterInfo = 20;
        private const int ASSDK_DataType_AdvertisementInfo = 21;
        private const int ASSDK_DataType_HeaderLogo = 22;
        private const int ASSDK_DataType_FooterLogo = 23;
        private const int ASSDK_DataType_LabelAdvertisement = 24;
        private const int ASSDK_DataType_VendorInfo = 25;
        private const int ASSDK_DataType_NutritionElement = 26;
        private const int ASSDK_DataType_NutritionInfo = 27;
        private const int ASSDK_DataType_Note4 = 28;

        #endregion

        /// <summary>
        /// 初始化 SDK(必须调用)
        /// </summary>
        /// <returns>成功|失败</returns>
        [DllImport(LibraryName)]
        public static extern bool AclasSDK_Initialize(Pointer Adjuct = null);

        [DllImport(LibraryName)]
        public static extern void AclasSDK_Finalize();

        /// <summary>
        /// StdCall callback the SDK invokes while a task runs; the delegate instance passed in must
        /// stay alive until the task finishes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TASSDKOnProgressEvent(uint nErrorCode, uint Index, uint Total, IntPtr lpUserData);

        /// <summary>
        /// SDK 获取设备信息
        /// </summary>
        /// <param name="Addr">目标设备IP</param>
        /// <param name="Port">目标设备端口号</param>
        /// <param name="ProtocolType">目标设备使用的通讯协议</param>
        /// <param name="DeviceInfo">设备信息变量</param>
        /// <returns>true:成功  false:失败</returns>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]        
        public static extern bool AclasSDK_GetDevicesInfo(uint Addr, uint Port, uint ProtocolType, ref TASSDKDeviceInfo DeviceInfo);

        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int AclasSDK_GetNetworkSectionDevicesInfo(uint Addr, uint Port, uint ProtocolType, IntPtr lpDeviceInfos, uint dwCount);

        [DllImport(LibraryName)]
        public static extern IntPtr AclasSDK_ExecTaskA(uint Addr, uint Port, uint ProtocolType, uint ProcType, uint DataType, String FileName, TASSDKOnProgressEvent OnProgress, Pointer lpUserData);

        /// <summary>
        /// Of the three ExecTask entry points only the A variant is called, with its string
        /// marshalled by the default DllImport rules.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AclasSDK_ExecTask(uint Addr, uint Port, uint ProtocolType, uint ProcType, uint DataType, String FileName, TASSDKOnProgressEvent OnProgress, Pointer lpUserData);

        [DllImport(LibraryName)]
        public static extern IntPtr AclasSDK_ExecTaskW(uint Addr, uint Port, uint ProtocolType, uint ProcType, uint DataType, String FileName, TASSDKOnProgressEvent OnProgress, Pointer lpUserData);

        [DllImport(LibraryName)]
        public static extern int AclasSDK_GetLastTaskError();

        [DllImport(LibraryName)]
        public static extern void AclasSDK_StopTask(IntPtr TaskHandle);

        [DllImport(LibraryName)]
        public static extern void AclasSDK_WaitForTask(IntPtr TaskHandle);

        /// <summary>
        /// _current and _total are written by the SDK callback and read by the UI timer;
        /// CurrentDevice is shared by the worker thread and the callback so results land on the
        /// device being sent.
        /// </summary>
        System.Windows.Forms.Timer _timer;
        string IpAddress = String.Empty;
        int _current = 0;
        int _total = 0;
        xdic CurrentDevice = null;
        /// <summary>
        /// Milliseconds the dialog stays open after the last device; a click on the log raises it
        /// to 40000.
        /// </summary>
        int	il_sleep=2000;
        Thread thUpdate = null;
        // The download task thUpdate waits for, so that closing the window can stop it.
        IntPtr _task = IntPtr.Zero;
        /// <summary>
        /// Tag must hold a List&lt;xdic&gt; of devices, each with "ip", "code", "PluFile" and
        /// optionally "FormFile"; the SDK is initialized before any task can start.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            AclasSDK_Initialize();
            // Stored as a delegate because Control.Invoke needs one to run the append on the UI
            // thread.
            _appendlog = __appendlog;

            List<xdic> items = Tag as List<xdic>;
            _timer = new System.Windows.Forms.Timer();
            _timer.Tick += _timer_Tick;
            _timer.Interval = 300;
            _timer.Start();
            thUpdate = new Thread(() =>
            {
                foreach (xdic item in items)
                {
                    try
                    {
                        // Set before any task so the callback records this device's result.
                        this.CurrentDevice = item;
                        IpAddress = item.GetString("ip");
                        // Devices without an address or a PLU file are skipped without a log line.
                        if (IpAddress == String.Empty)
                        {
                            continue;
                        }
                        if (item.GetString("PluFile") == String.Empty)
                        {
                            continue;
                        }

                        string content = string.Format("开始电子称传输({0}):{1}......\r\n", item.GetString("code"), IpAddress);
                        appendlog(content);

                        //如果有营养成分，先配置营养成分
                        string FormFile = item.GetString("FormFile");
                        // The nutrition file is read once and split by its "index" field into up
                        // to four note files, each sent before the PLU file.
                        if (FormFile != String.Empty && System.IO.File.Exists(FormFile))
                        {
                            string jsonFormat = base_function.ReadAllFormatText(FormFile);
                            List<object> rows = ((Object[])jsonFormat.to_object()).ToList();
                            for (int li_index = 1; li_index <= 4; li_index++)
                            {
                                // Rows are xdic entries; an index with no rows produces no file
                                // and no transfer.
                                List<object> li_rows = rows.FindAll(row => (row as xdic).GetInt32("index") == li_index);
                                if (li_rows == null || li_rows.Count <= 0)
                                    continue;
                                // The note file is written next to the form file, named by
                                // appending "note" and the index, and is overwritten on each run.
                                string ls_note = (FormFile + "note") + li_index.ToString();
                                string ls_formats = li_rows.to_result("PLUID,Value", "\t");
                                ls_formats = "PLUID\tValue\r\n" + ls_formats;
                                System.IO.File.WriteAllText(ls_note, ls_formats, System.Text.Encoding.Default);
                                // Index 1 gives 11+1=12 → "0012", 2 gives "0013", 3 gives "0014";
                                // index 4 is not 15 but "0028", the Note4 type.
                                string ls_type = li_index != 4 ? (ASSDK_DataType_Nutrition + li_index).ToString().PadLeft(4, '0') : "0028";
                                StartProcess(IpAddress, ls_type, ls_note);
                            }
                        }

                        // Only the PLU download's own result counts, not a success left by a nutrition file.
                        item["RetCode"] = -1;
                        // "0000" is ASSDK_DataType_PLU; StartProcess returns only after the SDK
                        // task has ended.
                        StartProcess(IpAddress, "0000", item.GetString("PluFile"));
                        Thread.Sleep(300);
                        while (_total > 0 && !CurrentDevice.ContainsKey("RetCode"))
                        {
                            Thread.Sleep(200);
                        }

                        // Success is reported only when the callback stored ASSDK_Err_Success; a
                        // -1 left because the device was not found, or a terminate code 2, both
                        // read as failure.
                        content = string.Format("电子称传输结束({0}):{1}......{2}!\r\n\r\n", item.GetString("code"), IpAddress
                            , item.GetString("RetCode") == "0" ? "成功" : "失败");

                        appendlog(content);

                        // Stamps the current time under the "aaaa" key of the device entry.
                        CurrentDevice["aaaa"] = DateTime.Now;
                    }
                    catch
                    {

                    }
                }

                // Read only after all devices are done, so a click on the log before this point
                // lengthens the wait.
                Thread.Sleep(il_sleep);
                // The dialog belongs to the UI thread, so it is closed there.
                this.Invoke(new Action(() =>
                {
                    this.DialogResult = DialogResult.OK;
                    Close();
                }));
            });
            // A background thread does not keep the process running if the application exits
            // first.
            thUpdate.IsBackground= true;
            // Started from the message loop: Mono raises OnLoad while it creates the handle, and until
            // then InvokeRequired is false on every thread, so the thread's log would touch the form
            BeginInvoke(new Action(thUpdate.Start));

        }

        /// <summary>
        /// Lets the operator keep the finished log on screen for 40 seconds instead of 2.
        /// </summary>
        void RichTextBox1_MouseClick(object sender, MouseEventArgs e)
        {
            il_sleep = 40000;
        }

        Action<string> _appendlog = null;
        /// <summary>
        /// Invoke is synchronous, so a worker thread waits here until the text is in the box.
        /// </summary>
        void appendlog(string line)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(_appendlog, line);
            }
            else
            {
                __appendlog(line);
            }
        }

        /// <summary>
        /// Appends and moves the caret to the end so the newest line stays in view.
        /// </summary>
        void __appendlog(string line)
        {
            this.richTextBox1.AppendText(line);
            this.richTextBox1.SelectionStart = this.richTextBox1.TextLength;
            this.richTextBox1.SelectionLength = 0;
            this.richTextBox1.ScrollToCaret();
        }

        /// <summary>
        /// Logs a line only while a task has reported progress; once _current reaches _total the
        /// counter is reset, so the final "n / n" line is printed once and the timer then stays
        /// silent.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_total < 1)
                return;
            if (IpAddress == String.Empty)
                return;
            string content = string.Format("{0}:{1} / {2}\r\n", IpAddress, _current, _total);
            appendlog(content);
            if (_current >= _total)
                _total = 0;
        }
        /// <summary>
        /// Converts the type string and dotted address, asks the SDK for the device's actual port
        /// and protocol, then runs a download task and blocks until it ends. If the device query
        /// fails nothing is sent and no callback fires.
        /// </summary>
        private void StartProcess(string as_ip, string as_type, string as_file)
        {
            uint li_addr;
            // Throws FormatException on a non-numeric type, caught by the worker thread's catch.
            uint li_type = Convert.ToUInt32(as_type);            
            li_addr = MakeHostToDWord(as_ip);
            IpAddress = as_ip;
            TASSDKDeviceInfo loDevicesInfo = new TASSDKDeviceInfo();
            // Port 0 and protocol 0 (ASSDK_ProtocolType_None) are passed so the SDK fills in the
            // device's own values, which the task call then uses.
            if (AclasSDK_GetDevicesInfo(li_addr, 0, 0, ref loDevicesInfo))
            {
                TASSDKOnProgressEvent loEvent = new TASSDKOnProgressEvent(OnProgressEvent);
                // The handle is kept in _task so OnClosed can stop the task while this thread
                // waits.
                _task = AclasSDK_ExecTaskA(loDevicesInfo.Addr, loDevicesInfo.Port, loDevicesInfo.ProtocolType, ASSDK_ProcType_Down, li_type, as_file, loEvent, null);
                AclasSDK_WaitForTask(_task);
                _task = IntPtr.Zero;
                // The SDK calls loEvent until the task ends, so it is kept from collection till then.
                GC.KeepAlive(loEvent);
            }
        }

        /// <summary>
        /// Order matters: the timer is stopped first so it no longer logs, the task is stopped so
        /// the waiting thread can return, the thread is ended, and only then is the SDK finalized.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _timer.Stop();
            _timer.Dispose();
            _timer = null;

            try
            {
                // A running download is stopped, since Abort does not reach a thread waiting in the SDK.
                if (_task != IntPtr.Zero) AclasSDK_StopTask(_task);
                thUpdate.Abort();
                thUpdate.Join();
            }
            catch
            { }
            // The SDK is finalized once no task of thUpdate uses it.
            AclasSDK_Finalize();
            base.OnClosed(e);
        }

        /// <summary>
        /// Sends a fixed PLU file to a fixed address on the UI thread, which blocks until the task
        /// ends, then restarts the progress timer.
        /// </summary>
        private void btnDownLoad_Click(object sender, EventArgs e)
        {            
            StartProcess("192.168.1.188", "0000", @"d:\Jalmevik\Test\dj_plu.1");
            _timer.Start();
        }

        /// <summary>
        /// Called by the SDK during a task; only the success and terminate codes store a result on
        /// CurrentDevice, while progress just updates the counters read by the timer.
        /// </summary>
        public void OnProgressEvent(uint nErrorCode, uint Index, uint Total, IntPtr lpUserData)
        {
            switch (nErrorCode)
            {
                case ASSDK_Err_Success:
                    // No device is set when the task comes from btnDownLoad_Click, so the result
                    // is not recorded.
                    if (CurrentDevice != null)
                        CurrentDevice["RetCode"] = ASSDK_Err_Success;
                    break;
                case ASSDK_Err_Progress:
                    string content = string.Format("{0} / {1}", Index, Total);
                    System.Console.WriteLine(content);
                    _current = (int)Index;
                    _total = (int)Total;
                    break;
                case ASSDK_Err_Terminate:
                    System.Console.WriteLine("ASSDK_Err_Terminate");
                    CurrentDevice["RetCode"] = nErrorCode;
                    break;
                default:
                    System.Console.WriteLine("default:{0}", nErrorCode);
                    break;
            }
        }

        public uint MakeHostToDWord(string sHost)
        {
            int i;
            string[] sIP_S;
            uint nResult = 0;
            sIP_S = sHost.Split('.');
            // Anything but four parts yields 0, which no device query can match.
            if (sIP_S.Length != 4) return nResult;
            for (i = 0; i < sIP_S.Length; i++)
            {
                // A part above 255 returns the octets summed so far; a non-numeric part throws
                // from Convert.ToUInt32.
                if (Convert.ToUInt32(sIP_S[i]) >= 0 && Convert.ToUInt32(sIP_S[i]) <= 255)
                {
                    nResult = nResult + (Convert.ToUInt32(sIP_S[i]) << (3 - i) * 8);
                }
                else
                    return nResult;
            }
            return nResult;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Releases designer components only on an explicit dispose, not from the finalizer.
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
        private RichTextBox richTextBox1;

       
        /// <summary>
        /// Builds a read-only, monospaced log box filling the fixed-size dialog, which opens
        /// centered on screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richTextBox1
            // 
            this.richTextBox1.Font = new System.Drawing.Font("Courier New", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox1.Location = new System.Drawing.Point(3, 6);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(552, 312);
            this.richTextBox1.TabIndex = 11;
            this.richTextBox1.Text = "";
            // 
            // w_link66
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(559, 324);
            this.Controls.Add(this.richTextBox1);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "w_link66";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "顶尖电子称传输窗口";
            this.ResumeLayout(false);

        }
        #endregion

      
    }
}
