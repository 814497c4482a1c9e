/*
 * Sends PLU records from a comma-separated text file to one or more scales, and gives
 * single-purpose buttons for other scale operations. On load, each valid address in is_ipaddress
 * becomes a row of listView1 and an entry of plu. The thread th1 then goes through the rows in
 * order, calling SendPluData for each scale and showing progress in the row's status column. When
 * it finishes it writes DigiResult.txt and sets DialogResult OK. The worker shares il_index,
 * is_msg and isResult with the UI thread and passes row updates through synchronous Invoke calls.
 * Each button connects to the address in edt_ipaddr on port 2000 plus its last octet and does one
 * job: delete or send departments and main groups, delete PLUs or preset keys, read a kind of
 * record into the list, delete the listed records, or show the PLU count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;//为了Marshal类
using System.Threading;
using Jalmevik.Forest;

namespace DigiTraffic
{
    public partial class MainFrm : Form
    {
        /// <summary>
        /// Address of the scale being contacted. SendPlu and every button handler overwrite it
        /// before connecting, so it holds whichever address was set last, by either thread.
        /// </summary>
        string IPADDR = "192.168.100.120";//需要输入秤的IP
        /// <summary>
        /// Button handlers overwrite this with GetPortFromIP before connecting, so 2195 holds only
        /// until the first click. SendPluData uses a local of the same name instead.
        /// </summary>
        int IPPORT = 2195;

        //传输数据
        public string is_ipaddress = "192.168.100.120";
        /// <summary>
        /// Path of the PLU text file. SendPluData reads it again for every scale, so all scales get
        /// the same lines.
        /// </summary>
        public string filename = @"c:\a.txt";

        /// <summary>
        /// Kept in step with listView1: MainFrm_Load adds an entry and a row together, so index k
        /// in both refers to the same scale. SendPlu takes the address from here by row index.
        /// </summary>
        public List<DigiPluData> plu = new List<DigiPluData>();

        /// <summary>
        /// Runs SendPlu. The FormClosing handler uses IsAlive to decide whether a close must wait.
        /// </summary>
        public Thread th1 = null;
        /// <summary>
        /// il_index and is_msg carry a row number and a status text from the worker to
        /// DisplaySendMessage. The worker sets them just before a synchronous Invoke, so the UI
        /// thread reads them before they change again.
        /// </summary>
        public int il_index = 0;
        public string is_msg = null;
        public string isResult = string.Empty;
        /// <summary>
        /// Counts the rows added in MainFrm_Load.
        /// </summary>
        private int li_row = 0;
        // Set when the window is closed while th1 sends: th1 stops after the current scale.
        private volatile bool ib_stop = false;
        // The kind of record the list shows, set by the receive buttons; each clear button deletes
        // only its own kind, so row numbers or other records are never taken for record numbers.
        private string is_records = string.Empty;
        public MainFrm()
        {
            // Creates the controls and hooks MainFrm_Load to Load. It must run before anything
            // below touches a control.
            InitializeComponent();

            // While th1 sends, closing the window is put off: th1 stops after the current scale,
            // writes DigiResult.txt and then closes the window with DialogResult OK.
            FormClosing += (s1, e1) =>
            {
                // A close goes straight through when no send was started, when th1 has already
                // ended, or when SendPlu itself has set DialogResult OK after writing its file.
                if (th1 == null || !th1.IsAlive || DialogResult == DialogResult.OK) return;
                ib_stop = true;
                e1.Cancel = true;
            };
        }

        //初始化数据
        private void MainFrm_Load(object sender, EventArgs e)
        {
            // The scale list starts with three columns: position, address and status.
            // DisplaySendMessage and SetSendStatus write to index 2, the status column.
            ColumnHeader columnheader;//用来定义插入的列的属性 名称，宽度，这些
            columnheader = new ColumnHeader();
            columnheader.Text = "序号";
            columnheader.Width = 50;
            columnheader.TextAlign = HorizontalAlignment.Right;
            listView1.Columns.Add(columnheader);//插入该属性

            columnheader = new ColumnHeader();
            columnheader.Text = "IP";//出列的名称
            columnheader.Width = 150;//宽度
            columnheader.TextAlign = HorizontalAlignment.Left;//设置列标题对齐方式
            listView1.Columns.Add(columnheader);//插入该属性

            columnheader = new ColumnHeader();
            columnheader.Text = "状态";//出列的名称
            columnheader.Width = 150;//宽度
            columnheader.TextAlign = HorizontalAlignment.Right;//设置列标题对齐方式
            listView1.Columns.Add(columnheader);//插入该属性

            listView1.FullRowSelect = true;

            //==============
            ListViewItem lvitem = null;

            string ip_add = is_ipaddress;
            string[] myip = ip_add.Split(',');

            for (int i = 0; i <= myip.Length - 1; i++)
            {
                // An entry that fails base_function.IsIpAddress goes into neither listView1 nor
                // plu, which keeps the two lists aligned.
                bool lb_ret = base_function.IsIpAddress(myip[i]);
                if (!lb_ret)
                {
                    continue;
                }

                lvitem = new ListViewItem();
                lvitem.Tag = myip[i];
                // The shown number is the entry's position in the split list plus one, not a row
                // count. With "a,x,b" where x is invalid, the rows read "1" and "3"; li_index
                // below stores the same position.
                lvitem.Text = (i + 1).ToString();
                lvitem.SubItems.Add(myip[i]);
                lvitem.SubItems.Add("");

                // Every row starts with the in-progress text until SendPlu reaches it.
                lvitem.SubItems[2].Text = "正在传输......";

                listView1.Items.Add(lvitem);

                DigiPluData lst_data = new DigiPluData();
                lst_data.Errmsg = "";
                lst_data.ip = myip[i];
                lst_data.IsCommpleted = false;
                lst_data.li_index = i;
                plu.Add(lst_data);
                li_row++;
            }

            //启动发送线程
            th1 = new Thread(new ThreadStart(SendPlu));
            // Started from the message loop: Mono raises Load while it creates the handle, and until then
            // Invoke runs on the calling thread
            BeginInvoke(new Action(th1.Start));
        }

        //循环发送
        public void SendPlu()
        {
            // Declared once for all scales. SendPluData writes it only when it catches an
            // exception.
            string Errmsg = string.Empty;

            // Loops over the list rows, whose count equals plu's. Setting ib_stop stops the loop
            // before the next scale, but the scale being sent finishes first.
            for (int i = 0; i <= listView1.Items.Count - 1 && !ib_stop; i++)
            {
                is_msg = "正在传输......";
                il_index = i;
                // The row shows the in-progress text before the connection attempt, which can
                // block.
                this.Invoke(new MethodInvoker(DisplaySendMessage));

                IPADDR = plu[i].ip;
                // Entries added by MainFrm_Load have already passed IsIpAddress. A scale skipped
                // here keeps its in-progress text and adds nothing to isResult.
                if (IPADDR == string.Empty)
                {
                    continue;
                }

                bool lb_ret1 = base_function.IsIpAddress(IPADDR);
                if (!lb_ret1)
                {
                    continue;
                }

                // A false result becomes "False:" plus Errmsg. For example, an unacknowledged PLU
                // shows "False:SendLabelPLU:<code>".
                bool result = SendPluData(IPADDR, filename, ref Errmsg);
                if (!result)
                {
                    is_msg = "False:" + Errmsg;
                }
                else
                {
                    is_msg = "OK!";
                }

                isResult = isResult + IPADDR + "->" + is_msg;
                this.Invoke(new MethodInvoker(DisplaySendMessage));
            }

            // Written also when closing stopped the loop early; it then holds only the scales that
            // were reached.
            base_function.ue_writeFile("DigiResult.txt", isResult);
            // DialogResult is set only after DigiResult.txt has been written, on the UI thread.
            this.Invoke(new MethodInvoker(() => DialogResult = DialogResult.OK));
        }

        //显示发送的结果信息
        void DisplaySendMessage()
        {
            // Must run on the UI thread, so SendPlu calls it only through Invoke. It writes is_msg
            // into the status column of row il_index.
            listView1.Items[il_index].SubItems[2].Text = is_msg;
        }

        //显示发送的状态
        public void SetSendStatus(int li_index, string msg)
        {
            // Resets the status column of row li_index to the in-progress text.
            listView1.Items[li_index].SubItems[2].Text = "正在传输......";
        }

        //--------------------------------------------------
        private bool SendPluData(string ls_ip, string ls_filename, ref string Errmsg)
        {
            int li_handle;
            int rslt;
            PluFIle plustr;
            string tempCode;

            // This local shadows the field, so sending leaves the field IPPORT unchanged.
            int IPPORT = GetPortFromIP(ls_ip);

            // A handle of 0 or less means there is no connection. The file below is still read,
            // but nothing is sent and false is returned without touching Errmsg.
            li_handle = DllCall.Connect(ls_ip, IPPORT);

            //抽出plu.txt中数据  
            string strdata = base_function.readFile(filename);

            //以换行为分隔符
            String[] strline = strdata.Split('\n');

            // A true result means that the connection opened and the scale acknowledged (6) every
            // PLU sent; skipped lines do not change it. A number field that does not parse or a PLU
            // not acknowledged ends the transfer to this scale: it is disconnected and false returned.
            if (li_handle > 0)
            {
                // The try covers parsing, the progress Invoke and each send, so any exception ends
                // the transfer to this scale.
                try
                {
                    for (int i = 0; i < strline.Length; i++)
                    {
                        // Removing "\r" makes files with CRLF line ends split the same as LF
                        // files. Otherwise the last field would keep a trailing "\r".
                        string strdata1 = strline[i].Replace("\r", "");
                        String[] strField = strdata1.Split(',');
                        // Lines without exactly 14 fields are skipped without notice, including
                        // the empty piece after a final newline. A 14-field line whose numeric
                        // fields don't parse is not skipped; it throws instead.
                        if (strField.Length != 14)
                        {
                            continue;
                        }

                        // The progress counts pieces of the file, skipped ones included, and goes
                        // to the current scale's row because SendPlu has set il_index. For
                        // example, it shows "3 / 120".
                        is_msg = i.ToString() + " / " + strline.Length.ToString();
                        this.Invoke(new MethodInvoker(DisplaySendMessage));

                        // Fields used: 0 PLU number, 2 main group, 3 unit price, 6 UBDate, 9
                        // weight unit, 12 name, 13 label format. The other fields are ignored;
                        // BarFormat and EANFlags are fixed for every PLU.
                        plustr = new PluFIle();
                        // Initialize runs before any field is set, so the fixed-size arrays used
                        // by SetBytes below exist.
                        plustr.Initialize();

                        // int.Parse and double.Parse throw FormatException on a non-numeric field.
                        plustr.PLUNo = int.Parse(strField[0]);
                        plustr.WeightUnit = int.Parse(strField[9]);
                        plustr.UPriceOverride = 0;
                        // The price is stored in hundredths, rounded: "8.70" becomes 870.
                        plustr.UPrice = (int)Math.Round(double.Parse(strField[3]) * 100);

                        plustr.LabelFormat1 = int.Parse(strField[13]);
                        plustr.BarFormat = 6;
                        plustr.EANFlags = 2;

                        // The item code is the PLU number padded to 6 digits with leading zeros,
                        // then to 10 with trailing zeros. For example, 123 becomes "000123" and
                        // then "0001230000", and 1234567 becomes "1234567000". A code of 10 or
                        // more digits is left as it is, and SetBytes cuts it to the length of
                        // ItemCode.
                        tempCode = plustr.PLUNo.ToString();
                        if (tempCode.Length < 6)
                        {
                            tempCode = new string('0', 6 - tempCode.Length) + tempCode;  //前方加0         
                        }
                        if (tempCode.Length < 10)
                        {
                            tempCode = tempCode + new string('0', 10 - tempCode.Length);  //后方加0        
                        }
                        SetBytes(plustr.EAN_Data.ItemCode, tempCode);

                        plustr.EAN_Data.BarCodeType = 0;
                        plustr.EAN_Data.BarRightData = 1;

                        plustr.MG = int.Parse(strField[2]);
                        plustr.SBDate = 0;
                        plustr.UBDate = int.Parse(strField[6]);

                        // Every PLU gets the same fixed special-message and ingredient texts in
                        // slot 0, both at font size 20.
                        plustr.SPMessage[0].TwsFontSize = 20;
                        SetBytes(plustr.SPMessage[0].TxtValue, "苏州(南)");

                        plustr.Ingredient[0].TwsFontSize = 20;
                        SetBytes(plustr.Ingredient[0].TxtValue, "成份成1");



                        plustr.Commodity[0].TwsFontSize = 21;
                        //------------------------------------
                        strField[12] = strField[12].Replace("（", "(").Replace("）", ")");

                        // The full-width parentheses are replaced before the length is measured. A
                        // name that base_function.GetChineseStringLength reports as longer than 16
                        // is cut to 16 by GetChineseSubstring.
                        if (base_function.GetChineseStringLength(strField[12]) > 16)
                        {
                            strField[12] = base_function.GetChineseSubstring(strField[12], 16);
                        }

                        SetBytes(plustr.Commodity[0].TxtValue, strField[12]);

                        int size = Marshal.SizeOf(plustr);

                        // Only 6 counts as acknowledged. Any other code is thrown as
                        // "SendLabelPLU:<code>", which the catch turns into Errmsg.
                        rslt = DllCall.SendLabelPLU(li_handle, ref plustr);
                        if (rslt != 6) throw new Exception("SendLabelPLU:" + rslt.ToString());

                        Application.DoEvents();
                    }
                }
                catch (Exception err)
                {
                    // The connection is closed here because the throw skips the Disconnect on the
                    // success path below.
                    Errmsg = err.Message;
                    DllCall.Disconnect(li_handle);
                    return false;
                }

                // This runs on the sending thread; the label belongs to the UI thread.
                this.Invoke(new MethodInvoker(() => lbStatus.Text = "OK"));
                Application.DoEvents();

                // Reached only after every line has been handled and each sent PLU acknowledged.
                DllCall.Disconnect(li_handle);
                return true;
            }
            // Reached only when Connect failed.
            return false;
        }
        //字符转换字节
        private void SetBytes(byte[] dstbyt, string srcstr)
        {
            // Uses the platform's default encoding and copies at most dstbyt.Length bytes. Longer
            // text is cut, possibly in the middle of a multi-byte character, and shorter text
            // leaves the rest of dstbyt as it was.
            byte[] bytes = Encoding.Default.GetBytes(srcstr);
            Buffer.BlockCopy(bytes, 0, dstbyt, 0, Math.Min(bytes.Length, dstbyt.Length));
        }
        //字节转换字符串
        private string GetString(byte[] srcbyt)
        {
            // Decodes the whole array, so any trailing zero bytes become '\0' characters in the
            // shown text.
            return Encoding.Default.GetString(srcbyt);
        }
        //获取端口号根据ＩＰ
        private int GetPortFromIP(string szIPAddr)
        {
            string[] strIp = szIPAddr.Split('.');
            if (strIp != null && strIp.Length >= 4)
            {
                return 2000 + int.Parse(strIp[3]);
            }
            return 0;
        }
        private void btn_del_dept_Click(object sender, EventArgs e)
        {
            // Deletes all departments on the scale whose address is in edt_ipaddr. The result of
            // DelAllDepts is not checked, and nothing is shown.
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                DllCall.DelAllDepts(li_handle);
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_del_mg_Click(object sender, EventArgs e)
        {
            // Same pattern as btn_del_dept_Click, deleting all main groups.
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                DllCall.DelAllMGs(li_handle);
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_del_plu_Click(object sender, EventArgs e)
        {
            // Same pattern as btn_del_dept_Click, deleting all PLUs.
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                DllCall.DelAllPlus(li_handle);
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_send_dept_Click(object sender, EventArgs e)
        {
            // Sends departments 1 to 20, named "部门1" to "部门20", and stops at the first code other
            // than 6. The label then reads "OK" whether the loop ran to 20 or stopped early.
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                for (int i = 1; i <= 20; i++)
                {
                    DeptFile deptdata = new DeptFile();
                    deptdata.Initialize();

                    deptdata.RecordNo = i;
                    SetBytes(deptdata.Name, String.Format("部门{0}", i));
                    int rslt = DllCall.SendDepartment(li_handle, ref deptdata);
                    if (rslt != 6)
                        break;
                    // The handler holds the UI thread, so DoEvents lets the label repaint with the
                    // last acknowledged number.
                    lbStatus.Text = string.Format("{0}", i);
                    Application.DoEvents();
                }
                lbStatus.Text = "OK";
                Application.DoEvents();

                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_send_mg_Click(object sender, EventArgs e)
        {
            // Sends main groups 1 to 20, named "主组1" to "主组20", each with LnDeptNo 5. Like the
            // department loop, it stops at the first code other than 6.
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                for (int i = 1; i <= 20; i++)
                {
                    MGFile mgdata = new MGFile();
                    mgdata.Initialize();

                    mgdata.RecordNo = i;
                    mgdata.LnDeptNo = 5;
                    SetBytes(mgdata.Name, String.Format("主组{0}", i));
                    int rslt = DllCall.SendMainGroup(li_handle, ref mgdata);
                    if (rslt != 6)
                        break;
                    lbStatus.Text = string.Format("{0}", i);
                    Application.DoEvents();
                }
                lbStatus.Text = "OK";
                Application.DoEvents();

                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_send_plu_Click(object sender, EventArgs e)
        {
        }

        private void btn_receive_plutrans_Click(object sender, EventArgs e)
        {
            int li_handle;
            // MrNo is passed to each read. It is 0 for the first read, and after each success it
            // becomes the RecordNo just read.
            int MrNo = 0;
            int li_retry = 0;
            bool bcontinue = true;

            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                // Resets the list first: it sets is_records and rebuilds the columns so rows land
                // under the right headings. The list is emptied even when no record comes back.
                FuncDispPLUTransData_Init();

                // Called once after connecting and before reading; its result is not checked.
                DllCall.SyncDateTime(li_handle);

                while (bcontinue)
                {
                    PLUTotalTranFile itemtran = new PLUTotalTranFile();
                    itemtran.Initialize();
                    int rslt = DllCall.ReadPLUTTLTrans(li_handle, MrNo, ref itemtran);
                    switch (rslt)
                    {
                        case 0:
                            {
                                FuncPLUTransDispData(itemtran);
                                // A successful read also resets the 225 counter, so only
                                // consecutive 225 codes count toward the limit.
                                MrNo = itemtran.RecordNo;
                                li_retry = 0;
                                break;
                            }
                        // 224, 226 and codes not listed end the loop. 225 reads again with the same MrNo, at
                        // most 10 times in a row.
                        case 224:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 226:    //无交易标志位1
                            {
                                bcontinue = false;
                                break;
                            }
                        case 225:
                            {
                                bcontinue = ++li_retry < 10;
                                break;
                            }
                        default:
                            {
                                bcontinue = false;
                                break;
                            }
                    }
                }

                // "OK" is shown however the loop ended.
                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_clearplutrans_Click(object sender, EventArgs e)
        {
            // When the list holds another kind of record, or the scale rows from MainFrm_Load, the
            // click returns before connecting.
            if (is_records != "PLUTrans") return;
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                // Deletion uses the number in the first column of each row: the record number,
                // since the list shows records of this kind (is_records).
                // Only records shown in the list are deleted, and the list is emptied afterwards.
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    string strTemp = listView1.Items[i].SubItems[0].Text;
                    int temp;
                    if (int.TryParse(strTemp, out temp))
                    {
                        // The result of each deletion is not checked, so the list is cleared even
                        // when the scale refuses some records.
                        DllCall.DelPLUTTLTrans(li_handle, temp);
                    }
                }
                listView1.Items.Clear();
                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        /// <summary>
        /// These columns must stay in the order FuncPLUTransDispData adds values. Column 0 holds
        /// the RecordNo that btn_clearplutrans_Click parses.
        /// </summary>
        private void FuncDispPLUTransData_Init()
        {
            is_records = "PLUTrans";
            listView1.Columns.Clear();
            listView1.Items.Clear();
            listView1.Columns.Add("No.");
            listView1.Columns.Add("PLU No.");
            listView1.Columns.Add("单价");
            listView1.Columns.Add("重量");
            listView1.Columns.Add("数量");
            listView1.Columns.Add("总价");
            listView1.Columns.Add("日期");
            listView1.Columns.Add("时间");
            listView1.Columns.Add("秤号");
            listView1.Columns.Add("前价");
            listView1.Columns.Add("后价");
            listView1.Columns.Add("品项代码");
            listView1.Columns.Add("品项名称");
        }

        /// <summary>
        /// Column order must match FuncReceiptDetailDispData; column 0 holds the RecordNo read by
        /// btn_clear_rpt_Click.
        /// </summary>
        private void FuncDispReceiptDetailData_Init()
        {
            is_records = "ReceiptDetail";
            listView1.Columns.Clear();
            listView1.Items.Clear();
            listView1.Columns.Add("No.");
            listView1.Columns.Add("PLU No.");
            listView1.Columns.Add("单价");
            listView1.Columns.Add("价格");
            listView1.Columns.Add("重量");
            listView1.Columns.Add("数量");
            listView1.Columns.Add("日期");
            listView1.Columns.Add("时间");
            listView1.Columns.Add("秤号");
            listView1.Columns.Add("品项代码");
            listView1.Columns.Add("品项名称");
            listView1.Columns.Add("状态");
        }

        /// <summary>
        /// Column order must match FuncReceiptTotalDispData; column 0 holds the RecordNo read by
        /// btn_clear_total_Click.
        /// </summary>
        private void FuncDispReceiptTotalData_Init()
        {
            is_records = "ReceiptTotal";
            listView1.Columns.Clear();
            listView1.Items.Clear();
            listView1.Columns.Add("No.");
            listView1.Columns.Add("总价");
            listView1.Columns.Add("总重");
            listView1.Columns.Add("总数");
        }

        /// <summary>
        /// Column order must match FuncStockDispData; column 0 holds the RecordNo read by
        /// btn_clear_stock_Click.
        /// </summary>
        private void FuncDispStockData_Init()
        {
            is_records = "Stock";
            listView1.Columns.Clear();
            listView1.Items.Clear();
            listView1.Columns.Add("No.");
            listView1.Columns.Add("日期");
            listView1.Columns.Add("时间");
            listView1.Columns.Add("秤号");
            listView1.Columns.Add("PLU No.");
            listView1.Columns.Add("重量或数量");
            listView1.Columns.Add("盘点类型");
            listView1.Columns.Add("(非)称重");
            listView1.Columns.Add("状态");
        }

        /// <summary>
        /// Prices come in hundredths and are shown with "N2", so a UPrice of 870 shows "8.70".
        /// Weights come in thousandths and are shown with "N3", so 1250 shows "1.250". Both formats
        /// follow the current culture, which under en-US adds group separators: 123456 shows
        /// "1,234.56".
        /// </summary>
        private void FuncPLUTransDispData(PLUTotalTranFile plutransitem)
        {
            List<string> items = new List<string>();
            items.Add(plutransitem.RecordNo.ToString());
            items.Add(plutransitem.PLUNo.ToString());
            items.Add(((double)plutransitem.UPrice / 100.0).ToString("N2"));
            items.Add(((double)plutransitem.Weight / (double)1000).ToString("N3"));
            items.Add(plutransitem.QTY.ToString());
            items.Add(((double)plutransitem.TPrice / 100.0).ToString("N2"));
            items.Add(plutransitem.Date.ToString());
            items.Add(plutransitem.Time.ToString());
            items.Add(plutransitem.ScaleNo.ToString());
            items.Add(((double)plutransitem.BPrice / 100.0).ToString("N2"));
            items.Add(((double)plutransitem.APrice / 100.0).ToString("N2"));
            items.Add(GetString(plutransitem.ItemCode));
            items.Add(GetString(plutransitem.ItemName));
            ListViewItem item = new ListViewItem(items.ToArray());
            listView1.Items.Add(item);
        }

        private void FuncReceiptDetailDispData(ReceiptDetail rptdetail)
        {
            List<string> items = new List<string>();
            items.Add(rptdetail.RecordNo.ToString());
            items.Add(rptdetail.PluNo.ToString());
            items.Add(((double)rptdetail.Uprice / 100.0).ToString("N2"));
            items.Add(((double)rptdetail.NPrice / 100.0).ToString("N2"));
            items.Add(((double)rptdetail.Weight / (double)1000).ToString("N3"));
            items.Add(rptdetail.QTY.ToString());
            items.Add(rptdetail.SaleDate.ToString());
            items.Add(rptdetail.SaleTime.ToString());
            items.Add(rptdetail.ScalePtNo.ToString());
            items.Add(GetString(rptdetail.ItemCode));
            items.Add(GetString(rptdetail.ItemName));
            // Tests bit 2 of the top byte, mask 0x04000000. For example, 0x04000000 shows "已删除"
            // and 0x03000000 shows "正常".
            if (((rptdetail.ItemStatus >> 24) & 0x04) != 0)
                items.Add("已删除");
            else
                items.Add("正常");
            ListViewItem item = new ListViewItem(items.ToArray());
            listView1.Items.Add(item);
        }

        /// <summary>
        /// The scaling is the same as in FuncPLUTransDispData: PriceWTax in hundredths and Weight
        /// in thousandths.
        /// </summary>
        private void FuncReceiptTotalDispData(ReceiptTotal rpttotal)
        {
            List<string> items = new List<string>();
            items.Add(rpttotal.RecordNo.ToString());
            items.Add(((double)rpttotal.PriceWTax / 100.0).ToString("N2"));
            items.Add(((double)rpttotal.Weight / (double)1000).ToString("N3"));
            items.Add(rpttotal.QTY.ToString());
            ListViewItem item = new ListViewItem(items.ToArray());
            listView1.Items.Add(item);
        }

        private void FuncStockDispData(StockOperation stockdata)
        {
            List<string> items = new List<string>();
            items.Add(stockdata.RecordNo.ToString());
            items.Add(stockdata.Date.ToString());
            items.Add(stockdata.Time.ToString());
            items.Add(stockdata.ScaleNo.ToString());
            items.Add(stockdata.PluNo.ToString());
            items.Add(stockdata.WeightOrQTY.ToString());
            string strType = "";
            // A StockType outside 0 to 6 leaves the cell empty. ItemType outside 0 and 1, and
            // Status outside 0 to 2, do the same below.
            switch (stockdata.StockType)
            {
                case 0:
                    strType = "订货";
                    break;
                case 1:
                    strType = "收货";
                    break;
                case 2:
                    strType = "退仓";
                    break;
                case 3:
                    strType = "调拨";
                    break;
                case 4:
                    strType = "盘点(整箱)";
                    break;
                case 5:
                    strType = "盘点(散装)";
                    break;
                case 6:
                    strType = "盘点(格斗)";
                    break;
            }
            items.Add(strType);
            string strItemType = "";
            switch (stockdata.ItemType)
            {
                case 0:
                    strItemType = "称重";
                    break;
                case 1:
                    strItemType = "非称重";
                    break;
            }
            items.Add(strItemType);
            string strStatus = "";
            switch (stockdata.Status)
            {
                case 0:
                    strStatus = "正常记录";
                    break;
                case 1:
                    strStatus = "临时删除记录";
                    break;
                case 2:
                    strStatus = "删除记录";
                    break;
            }
            items.Add(strStatus);
            ListViewItem item = new ListViewItem(items.ToArray());
            listView1.Items.Add(item);
        }

        /// <summary>
        /// Same read loop as btn_receive_plutrans_Click, using ReadReceiptDetail and filling the
        /// list with FuncReceiptDetailDispData.
        /// </summary>
        private void btn_receive_rpt_Click(object sender, EventArgs e)
        {
            int li_handle;
            int MrNo = 0;
            int li_retry = 0;
            bool bcontinue = true;

            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                FuncDispReceiptDetailData_Init();

                DllCall.SyncDateTime(li_handle);

                while (bcontinue)
                {
                    ReceiptDetail itemrpt = new ReceiptDetail();
                    itemrpt.Initialize();
                    int rslt = DllCall.ReadReceiptDetail(li_handle, MrNo, ref itemrpt);
                    switch (rslt)
                    {
                        case 0:
                            {
                                FuncReceiptDetailDispData(itemrpt);
                                // MrNo becomes the RecordNo just read, and the next call passes it
                                // to the scale.
                                MrNo = itemrpt.RecordNo;
                                li_retry = 0;
                                break;
                            }
                        case 224:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 226:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 225:
                            {
                                bcontinue = ++li_retry < 10;
                                break;
                            }
                        default:
                            {
                                bcontinue = false;
                                break;
                            }
                    }
                }

                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_clear_rpt_Click(object sender, EventArgs e)
        {
            // Returns before connecting unless the list holds receipt detail records.
            if (is_records != "ReceiptDetail") return;
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    string strTemp = listView1.Items[i].SubItems[0].Text;
                    int temp;
                    if (int.TryParse(strTemp, out temp))
                    {
                        // The result is not checked, and the list is cleared afterwards whatever
                        // the scale answered.
                        DllCall.DelReceiptDetailRD(li_handle, temp);
                    }
                }
                listView1.Items.Clear();
                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        /// <summary>
        /// Same read loop as btn_receive_plutrans_Click, using ReadReceiptTotal and filling the
        /// list with FuncReceiptTotalDispData.
        /// </summary>
        private void btn_recieve_total_Click(object sender, EventArgs e)
        {
            int li_handle;
            int MrNo = 0;
            int li_retry = 0;
            bool bcontinue = true;

            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                FuncDispReceiptTotalData_Init();

                DllCall.SyncDateTime(li_handle);

                while (bcontinue)
                {
                    ReceiptTotal itemrpt = new ReceiptTotal();
                    itemrpt.Initialize();
                    int rslt = DllCall.ReadReceiptTotal(li_handle, MrNo, ref itemrpt);
                    switch (rslt)
                    {
                        case 0:
                            {
                                FuncReceiptTotalDispData(itemrpt);
                                MrNo = itemrpt.RecordNo;
                                li_retry = 0;
                                break;
                            }
                        case 224:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 226:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 225:
                            {
                                bcontinue = ++li_retry < 10;
                                break;
                            }
                        default:
                            {
                                bcontinue = false;
                                break;
                            }
                    }
                }

                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_clear_total_Click(object sender, EventArgs e)
        {
            // Returns before connecting unless the list holds receipt total records.
            if (is_records != "ReceiptTotal") return;
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    string strTemp = listView1.Items[i].SubItems[0].Text;
                    int temp;
                    if (int.TryParse(strTemp, out temp))
                    {
                        // Only the record numbers shown in column 0 are deleted, and the results
                        // are not checked.
                        DllCall.DelReceiptTotalRD(li_handle, temp);
                    }
                }
                listView1.Items.Clear();
                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        /// <summary>
        /// Stock records are read the same way as the other receive buttons: start at 0, advance by
        /// RecordNo, and stop on 224, 226 or an unlisted code, or after 10 225s in a row.
        /// </summary>
        private void btn_receive_stock_Click(object sender, EventArgs e)
        {
            int li_handle;
            int MrNo = 0;
            int li_retry = 0;
            bool bcontinue = true;

            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                // Sets is_records to "Stock", which is the only value btn_clear_stock_Click
                // accepts.
                FuncDispStockData_Init();

                DllCall.SyncDateTime(li_handle);

                while (bcontinue)
                {
                    StockOperation itemrpt = new StockOperation();
                    itemrpt.Initialize();
                    int rslt = DllCall.ReadStock(li_handle, MrNo, ref itemrpt);
                    switch (rslt)
                    {
                        case 0:
                            {
                                FuncStockDispData(itemrpt);
                                MrNo = itemrpt.RecordNo;
                                li_retry = 0;
                                break;
                            }
                        case 224:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 226:
                            {
                                bcontinue = false;
                                break;
                            }
                        case 225:
                            {
                                bcontinue = ++li_retry < 10;
                                break;
                            }
                        default:
                            {
                                bcontinue = false;
                                break;
                            }
                    }
                }

                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_clear_stock_Click(object sender, EventArgs e)
        {
            // Returns before connecting unless the list holds stock records.
            if (is_records != "Stock") return;
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    string strTemp = listView1.Items[i].SubItems[0].Text;
                    int temp;
                    if (int.TryParse(strTemp, out temp))
                    {
                        // The result of each deletion is not checked, and the list is cleared
                        // afterwards.
                        DllCall.DelStockRD(li_handle, temp);
                    }
                }
                listView1.Items.Clear();
                lbStatus.Text = "OK";
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        /// <summary>
        /// Deletes the preset key file on the scale in edt_ipaddr. The result is not checked, and
        /// nothing is shown.
        /// </summary>
        private void btn_pskdel_Click(object sender, EventArgs e)
        {
            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);
            int li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                DllCall.DelPSKFile(li_handle);
                DllCall.Disconnect(li_handle);
            }
        }

        /// <summary>
        /// Does a single read with record number 0. Code 0 shows Number_Plu, and 224 and 226 each
        /// show a message. Code 225 or any other code shows nothing, and the connection is closed
        /// in every case.
        /// </summary>
        private void btn_scale_data_Click(object sender, EventArgs e)
        {
            int li_handle;
            int MrNo = 0;

            IPADDR = edt_ipaddr.Text;
            IPPORT = GetPortFromIP(IPADDR);

            li_handle = DllCall.Connect(IPADDR, IPPORT);
            if (li_handle > 0)
            {
                ScaleDataFile itemdata = new ScaleDataFile();
                itemdata.Initialize();
                int rslt = DllCall.ReadScaleData(li_handle, MrNo, ref itemdata);
                switch (rslt)
                {
                    case 0:
                        {
                            MessageBox.Show(String.Format("PLU Count:{0}", itemdata.Number_Plu.ToString()));
                            break;
                        }
                    case 224:
                        {
                            MessageBox.Show("Error Reading");
                            break;
                        }
                    case 226:
                        {
                            MessageBox.Show("No Data");
                            break;
                        }
                    case 225:
                        {
                            break;
                        }
                }
                Application.DoEvents();
                DllCall.Disconnect(li_handle);
            }
        }

        private void btn_psk_Click(object sender, EventArgs e)
        {
        }
    }
}
