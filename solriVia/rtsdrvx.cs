/*
 * Sends product rows to scales of type "容大". StartTraffic builds the scale list, takes the oldest
 * lastdate among those scales and loads one product table for that date. When the table has rows,
 * it opens a progress dialog that runs sFunc, with both lists packed into the dialog's Tag. sFunc
 * connects to each scale through rtslabelscaleW.dll, keeps only the rows changed since that
 * scale's own date and sends them four at a time as JSON. sFunc1 does a similar send through
 * rtscaledrv.dll using fixed four-slot PLU arrays. Both callbacks write ReturnCode, message and
 * nowdate onto the scale rows; StartTraffic then copies each row to its matching scale and moves
 * lastdate to the database time only for a "00" result.
 */
using g;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.InteropServices;


namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// Sends products to scales whose type is "容大" through the rtscale drivers, showing progress in
    /// a dialog.
    /// </summary>
    public class rtsdrvx:objtraffic
    {

        /// <summary>
        /// Connections on this interface are keyed by the IP string, so the matching
        /// rtscaleDisConnectEx call must be given the same address that was used to connect;
        /// callers treat a negative return as "not reachable".
        /// </summary>
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleConnectEx(string RefLFZKFileName, string RefCFGFileName, string IPAddr);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleDisConnectEx(string IPAddr);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleConnect(string RefLFZKFileName, string RefCFGFileName, int SerialNO, string CommName, int BaudRate);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleDisConnect(int SerialNO);
        /// <summary>
        /// Every caller here passes a four-element PLU array and treats a return of 0 as success;
        /// when fewer than four rows remain, the unused slots are blanked rather than dropped, so
        /// the array length stays four.
        /// </summary>
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleTransferPLUCluster(PLU[] plu);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleClearPLUData();
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleTransferMessage(int id, string PMessage, int DataLen);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleGetPluWeight(ref double dWeight);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscaleTransferHotkey(int[] HotkeyTable, int TableIndex);
        [DllImport("rtscaledrv.dll")]
        public extern static int rtscalePLUToStr(PLU[] LPPLU, StringBuilder ptr);

        /// <summary>
        /// Same entry name as the rtscaledrv.dll import above but from rtslabelscaleW.dll, told
        /// apart here only by its parameter list.
        /// </summary>
        [DllImport("rtslabelscaleW.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "rtscaleConnect")]
        public extern static int rtscaleConnect(string Addr, int BaudRate, ref int connid);

        /// <summary>
        /// The C# name differs from the entry point because rtscaleDisConnect(int) from
        /// rtscaledrv.dll above already has the same parameter list, so the two imports could not
        /// share a name as overloads.
        /// </summary>
        [DllImport("rtslabelscaleW.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "rtscaleDisConnect")]
        public extern static int rtscaleDisConnectW(int connid);

        /// <summary>
        /// Takes the connection id filled in by the rtslabelscaleW rtscaleConnect, a JSON array of
        /// up to four products and the pack number; CharSet.Unicode marshals the JSON as UTF-16.
        /// sFunc treats any nonzero return as a failed pack.
        /// </summary>
        [DllImport("rtslabelscaleW.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "rtscaleDownLoadPLU")]
        public extern static int rtscaleDownLoadPLU(int connid, string PluJson, int ipack);


        /// <summary>
        /// Picks the oldest lastdate of these scales so one product query covers every scale; each
        /// scale then filters to its own date in sFunc.
        /// </summary>
        public override void StartTraffic()
        {
           

            int retcode = 0;
            string Name = "";
            string RefLFZKFileName = "";
            // This is a relative path, so it resolves against the process's current directory
            // rather than the application folder.
            string RefCFGFileName = ".\\system.cfg";

            string IPAddr = string.Empty;
            string plu_price_type = string.Empty;
            List<g.xdic> ScaleList = new List<xdic>();

            // This start value is replaced by the Min below before it is ever used.
            string ls_lastdate = "2099-12-31";
            int i = 0;
            int plu_id = 0;
            int bqh = 0;
            double price = 0;
            double spec_price = 0;
            int plu = 0;
            string code =string.Empty;
            int size_bind = 0;

            int shelfLifeDays = 0;
            int deadlineDays = 0;
            double weight = 0;
            int weightUnit = 0;
            int gj_flag = 0;


            int key = 0;
            string ls_nowdatetime = string.Empty;

            // The database's now() is used so that the lastdate stamped on successful scales
            // follows the server clock; line breaks that come back with the SQL result are
            // stripped so the text can be stored as a date.
            ls_nowdatetime = zg.GetSQLResult("select now()").Replace("\r\n","").Replace("\n","");

            // scalelist is read on the next line, so SetScaleList has to run first.
            SetScaleList(scales);
            // FindAll returns the same xdic objects, because xdic is a reference type, so results
            // that sFunc writes into ScaleList rows are also the rows held in scalelist.
            ScaleList = scalelist.FindAll(row => row.GetString("type") == "容大");
            // Min over an empty list throws, so this needs at least one "容大" scale in scalelist.
            ls_lastdate = ScaleList.Min(row => row.GetString("lastdate"));
            // A missing or bad date falls back to "2000-01-01", which sends every product.
            if (!base_function.IsDateTime(ls_lastdate)) ls_lastdate = "2000-01-01";

            // The product table is loaded once, using the oldest date among the scales; if the
            // result is not a List<xdic>, the as cast leaves ReTable null and control falls
            // through to the else branch below.
            ReTable = GetReTable(ls_lastdate) as List<xdic>;
            // An empty table returns before any scale is touched, so no scale gets a result and no
            // lastdate moves.
            if (ReTable != null && !(ReTable.Count > 0)) return;

            if (ReTable != null)
            {
                if (!(ReTable.Count > 0)) return;

                Jalmevik.Forest.Tiger.w_text_progress w_text_progress = new Jalmevik.Forest.Tiger.w_text_progress();
                w_text_progress.sFunc = this.sFunc;
                // The keys "ScaleList" and "sh_tld" must match the keys that sFunc and sFunc1 read
                // back out of their obj argument.
                w_text_progress.Tag = new xdic("ScaleList", ScaleList, "sh_tld", ReTable);
                // Blocks until sFunc has visited every scale; per-scale results are written into
                // the ScaleList rows.
                w_text_progress.ShowDialog();
            }
            else
            {

                // This branch is reached only when ReTable is null, so each scale that connects is
                // given the no-new-data message.
                foreach (xdic dict in ScaleList)
                {
                    IPAddr = ForestJson.GetItem(dict, "ip");

                    // The reference-file name passed here is an empty string, and the
                    // configuration file is the relative ".\\system.cfg"; a negative return marks
                    // the scale as unreachable, and that scale is skipped without a disconnect.
                    retcode = rtscaleConnectEx(RefLFZKFileName, RefCFGFileName, IPAddr);
                    if (retcode < 0)
                    {
                        dict["message"] = "电子称网络不通！";
                        dict["ReturnCode"] = "ConnectError";
                    }
                    else
                    {

                        ls_lastdate = dict.GetString("lastdate");
                        if (ReTable == null || ReTable.Count == 0)
                        {
                            dict["message"] = "无新数据需要下传！";
                        }
                        else
                        {

                            PLU[] aPLU = new PLU[4];

                            // Rounds up to whole groups of four, e.g. 10 products give 3 groups
                            // with the last two slots blanked.
                            size_bind = (int)Math.Ceiling((decimal)ReTable.Count / 4);

                            for (int j = 0; j < size_bind; j++)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    i = j * 4 + k;

                                    if (i >= ReTable.Count)
                                    {
                                        aPLU[k].Name = "";
                                        aPLU[k].LFCode = 0;
                                        aPLU[k].Code = "";
                                        aPLU[k].BarCode = 0;
                                        aPLU[k].UnitPrice = 0;
                                        aPLU[k].WeightUnit = 0;
                                        aPLU[k].Deptment = 0;
                                        aPLU[k].Tare = 0;
                                        aPLU[k].ShlefTime = 0;
                                        aPLU[k].PackageType = 0;
                                        aPLU[k].PackageWeight = 0;
                                        aPLU[k].Tolerance = 0;
                                        aPLU[k].Message1 = 0;
                                        aPLU[k].Reserved = 0;
                                        aPLU[k].Reserved1 = 0;
                                        aPLU[k].Message2 = 0;
                                        aPLU[k].Reserved2 = 0;
                                        aPLU[k].MultiLabel = 0;
                                        aPLU[k].Rebate = 0;
                                        aPLU[k].Account = 0;
                                        continue;
                                    }

                                    // Straight quotes become "#" and line breaks and commas are
                                    // removed, the same cleaning that sFunc and sFunc1 apply.
                                    Name = ReTable[i].GetString("name");
                                    Name = Name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                                    code = ReTable[i].GetString("code");
                                    plu_id = ReTable[i].GetInt32("sort");
                                    price = (double)ReTable[i].GetDecimal("price");
                                    spec_price=(double)ReTable[i].GetDecimal("spec_price");
                                    if (spec_price > 0 && spec_price < price) price = spec_price;

                                    bqh = ReTable[i].GetInt32("pz");
                                    plu = ReTable[i].GetInt32("plu");
                                    code = hjtm_fs == "商品编号" ? code.PadLeft(7, '0').Substring(1, 6) : code.Substring(code.Length - 1) + plu.ToString().PadLeft(5, '0');
                                    shelfLifeDays = ReTable[i].GetInt32("bzq");
                                    deadlineDays = ReTable[i].GetInt32("tjq");
                                    weight = (double)ReTable[i].GetDecimal("gdzl");
                                    weightUnit = (int)ReTable[i].GetDecimal("jjfs");
                                    gj_flag = (int)ReTable[i].GetDecimal("gjbz");
                                    key = (int)ReTable[i].GetDecimal("dzbz");


                                    aPLU[k].Name = Name;
                                    aPLU[k].LFCode = plu;
                                    aPLU[k].Code = code;
                                    aPLU[k].BarCode = 12;
                                    // Price goes to the driver in cents, e.g. 9.99 becomes 999.
                                    aPLU[k].UnitPrice = (int)Math.Round(price * 100, 0);
                                    // jjfs 0 maps to driver unit 4, any other value to 10.
                                    aPLU[k].WeightUnit = (weightUnit == 0 ? 4 : 10);
                                    aPLU[k].Deptment = 22;
                                    aPLU[k].Tare = 0;
                                    aPLU[k].ShlefTime = shelfLifeDays;
                                    aPLU[k].PackageType = 0;
                                    aPLU[k].PackageWeight = 0;
                                    aPLU[k].Tolerance = 0;
                                    aPLU[k].Message1 = 0;
                                    aPLU[k].Reserved = 0;
                                    aPLU[k].Reserved1 = 0;
                                    aPLU[k].Message2 = 0;
                                    aPLU[k].Reserved2 = 0;
                                    aPLU[k].MultiLabel = 0;
                                    aPLU[k].Rebate = 0;
                                    aPLU[k].Account = 0;
                                }

                                // Each group's result overwrites ReturnCode and message on the
                                // scale row, so after the loop the row shows only the last group's
                                // outcome. A failed group does not stop the remaining groups from
                                // being sent.
                                retcode = rtscaleTransferPLUCluster(aPLU);
                                if (retcode != 0)
                                {
                                    dict["ReturnCode"] = "TransactionError";
                                    dict["message"] = "传输失败：" + "TransactionError";
                                }
                                else
                                {
                                    dict["ReturnCode"] = "00";
                                    dict["message"] = "传输成功";
                                }
                            }

                            // The disconnect uses the same IP string that was used to connect.
                            rtscaleDisConnectEx(IPAddr);
                        }
                    }
                }
            }

            // Only a "00" result moves the scale's lastdate forward, so a failed scale resends
            // from its old date next time.
            foreach (str_scale scale1 in scales)
            {
                // Scale rows are matched to scales by code; a scale with no "容大" row matches
                // nothing, so its lastdate and Result stay as they were.
                List<xdic> scl = ScaleList.FindAll(row => row.GetString("code") == scale1.code);
                foreach (xdic dc in scl)
                {
                    if (ForestJson.GetItem(dc, "ReturnCode") == "00")
                    {
                        scale1.lastdate = ls_nowdatetime;
                    }
                    // Result is set whether or not the send succeeded; when several rows share one
                    // code, the last row checked is the one kept.
                    scale1.Result = dc;
                }
            }
          
        }

        /// <summary>
        /// Runs inside the progress dialog: for each scale connects, sends products changed since
        /// that scale's lastdate in packs of four as JSON, and appends progress lines to sb1.
        /// </summary>
        private object sFunc(object obj, object sb1)
        {
            string retStr = string.Empty;
            xdic dc = obj as xdic;

            // sFunc reads both lists back under the same keys that StartTraffic stored in the
            // dialog's Tag; ReTable here holds every product changed since the oldest scale date.
            List<xdic> ScaleList = dc["ScaleList"] as List<xdic>, ReTable = dc["sh_tld"] as List<xdic>;

            string asIpAddress = "";
            int retcode = 0;
            int i = 0;
            int j = 0;

            string Name = "";

            string code = string.Empty;
            int plu_id = 0;
            int bqh = 0;
            decimal price = 0;
            decimal spec_price = 0;
            int plu = 0;

            int shelfLifeDays = 0;
            int deadlineDays = 0;
            decimal weight = 0;
            int weightUnit = 0;
            int gj_flag = 0;
            int key = 0;

            int pc_id = 0;

            // This is the local PC clock, taken once per run, and it is only recorded as nowdate.
            // The lastdate that StartTraffic stamps comes from the database time instead.
            string str_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        
            foreach (xdic d1 in ScaleList)
            {

                // This reads the "ip" key, the same key used in StartTraffic's direct-connect
                // branch and in sFunc1.
                asIpAddress = d1.GetString("ip");

                (sb1 as StringBuilder).AppendLine("开始传输" + asIpAddress + "..."); 

                try
                {
                    // pc_id is set by the driver and is the handle every later call on this scale
                    // must use.
                    retcode = rtscaleConnect(asIpAddress, 0, ref pc_id);
                    if (retcode < 0)
                    {
                        d1["message"] = "电子称网络不通！";
                        d1["ReturnCode"] = "ConnectError";
                        (sb1 as StringBuilder).AppendLine("电子称网络不通！");
                        continue;
                    }
                 

                    string ls_lastdate = d1.GetString("lastdate");
                    // Same fallback as in StartTraffic: a missing or unparsable date becomes
                    // "2000-01-01", so every row in ReTable qualifies for this scale.
                    if (!base_function.IsDateTime(ls_lastdate)) ls_lastdate = "2000-01-01";

                    List<xdic> newsclist = null;

                    // Compares each row's moditime to this scale's own lastdate, so scales that
                    // were updated recently get fewer rows.
                    newsclist = ReTable.FindAll(row => row.GetDateTime("moditime") >= DateTime.Parse(ls_lastdate));
                        
                    if (newsclist == null || newsclist.Count == 0)
                    {
                        // This continue still runs the finally block, so the connection is closed.
                        d1["message"] = "无新数据需要下传！";
                        continue;
                    }

                 
                    // i is the pack number passed to the driver; the loop ends early once a pack
                    // is empty, so 10000 caps the run at 40000 products.
                    for (i = 0; i < 10000; i++)
                    {

                        retcode = 0;

                        // Shows the first item number of the pack, e.g. pack 2 shows "9 / 20".
                        if (i * 4 + 1 <= newsclist.Count)
                        {
                            string smg = string.Format("正在传输{0}: {1} / {2}", asIpAddress, i * 4 + 1, newsclist.Count);
                            (sb1 as StringBuilder).AppendLine(smg);
                          
                        }

                        List<xdic> l1 = new List<xdic>();

                        for (j = 0; j < 4; j++)
                        {
                            // retcode is reused here as the item index; it is reset to 0 at the
                            // top of each pack.
                            retcode = i * 4 + j;

                            // Stops filling once the rows run out, so only the final pack can hold
                            // fewer than four products; for example, 10 rows give packs of 4, 4
                            // and 2.
                            if (retcode >= newsclist.Count) break;

                            Name = newsclist[retcode].GetString("name");
                            Name = Name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                            code = newsclist[retcode].GetString("code");
                            plu_id = newsclist[retcode].GetInt32("sort");
                          
                            price = newsclist[retcode].GetDecimal("price");
                            spec_price = newsclist[retcode].GetDecimal("spec_price");
                            if (spec_price > 0 && spec_price < price) price = spec_price;

                            bqh = newsclist[retcode].GetInt32("pz");
                            plu = newsclist[retcode].GetInt32("plu");
                          
                            // The "商品编号" branch pads code to seven characters and takes six
                            // starting at index 1; for example, "12345" becomes "0012345" and then
                            // "012345". The other branch reads the last character, so an empty
                            // code throws here, and the catch below marks the scale failed.
                            code = hjtm_fs == "商品编号" ? code.PadLeft(7, '0').Substring(1, 6) : code.Substring(code.Length - 1) + plu.ToString().PadLeft(5, '0');
                            shelfLifeDays = newsclist[retcode].GetInt32("bzq");
                            deadlineDays = newsclist[retcode].GetInt32("tjq");
                            weight = newsclist[retcode].GetDecimal("gdzl");
                            weightUnit = (int)newsclist[retcode].GetDecimal("jjfs");
                            gj_flag = (int)newsclist[retcode].GetDecimal("gjbz");
                            key = (int)newsclist[retcode].GetDecimal("dzbz");

                            // Each product is built as an xdic whose keys become the JSON property
                            // names handed to rtscaleDownLoadPLU, unlike the fixed PLU structs
                            // used by the rtscaledrv.dll paths.
                            xdic aPLU = new xdic();

                            aPLU["Name"] = Name;
                            aPLU["PluName"] = Name;
                            aPLU["LFCode"] = plu;
                            aPLU["Code"] = code;
                            aPLU["BarCode"] = 12;
                            // Math.Round on a decimal rounds half to even, so cents halfway
                            // between two values go to the even one; for example, 1.005 becomes
                            // 100.5 and is sent as 100.
                            aPLU["UnitPrice"] = (int)Math.Round(price * 100, 0);
                            aPLU["WeightUnit"] =  (weightUnit == 0 ? 4 : 10);
                            // Department is 2 here, while both rtscaledrv.dll paths send 22.
                            aPLU["Deptment"] = 2;
                            aPLU["Tare"] = 0;
                            aPLU["ShlefTime"] = shelfLifeDays;
                            aPLU["PackageType"] = 0;
                            // Written as 0d so that PackageWeight goes into the JSON as a double,
                            // while the other zero fields are ints.
                            aPLU["PackageWeight"] = 0d;
                            aPLU["Tolerance"] = 0;
                            aPLU["Message1"] = 0;
                            aPLU["Reserved"] = 0;
                            aPLU["Reserved1"] = 0;
                            aPLU["Message2"] = 0;
                            aPLU["Reserved2"] = 0;
                            aPLU["MultiLabel"] = 0;
                            aPLU["Rebate"] = 0;
                            aPLU["Account"] = 0;

                            // These later assignments overwrite the earlier Message1 and Rebate
                            // values, so Message1 is sent as 1.
                            aPLU["Message1"] = 1;
                            aPLU["Message2"] = 0;

                            aPLU["LabelId"] = 0;
                            aPLU["Rebate"] = 0;
                            aPLU["QtyUnit"] = 0;

                            l1.Add(aPLU);
                        }

                        // An empty pack means every row has been sent and ends the loop; with 8
                        // rows, packs 0 and 1 are sent and pack 2 comes out empty.
                        if (l1.Count <= 0) break;

                        string json = xjson.to_string(l1);

                        // The pack number i goes to the driver as ipack, so packs for one scale
                        // are sent numbered 0, 1, 2 and so on; every scale restarts at 0.
                        retcode = rtscaleDownLoadPLU(pc_id, json, i);
                        if (retcode != 0)
                        {
                            d1["message"] = "传输失败！";
                            d1["ReturnCode"] = "DownloadPluError";
                            Console.WriteLine(json);
                            (sb1 as StringBuilder).AppendLine(asIpAddress + "电子称传输失败！");
                            break;
                        }

                        // Marked successful after each pack, so a later failed pack replaces it
                        // with the error.
                        d1["ReturnCode"] = "00";
                        d1["message"] = "传输成功";
                        d1["nowdate"] = str_date;
                    }

                    (sb1 as StringBuilder).AppendLine(asIpAddress + "电子称传输结束！");
                
                }
                catch (Exception exception)
                {
                    // The exception text is kept in the message so that the scale row shows why
                    // the transfer stopped.
                    d1["message"] = "传输失败:" + exception.Message;
                    d1["ReturnCode"] = "DownloadPluError";
                    (sb1 as StringBuilder).AppendLine(asIpAddress + "电子称传输失败！");
                // An exception stops the whole run, so the remaining scales are not tried and keep
                // their old results.
                break;
                }
                finally
                {
                    // Runs even after continue or break, so each opened connection is closed.
                    retcode = rtscaleDisConnectW(pc_id);
                }

                (sb1 as StringBuilder).AppendLine();

                // Pauses five seconds between scales, also after a scale that could not connect.
                System.Threading.Thread.Sleep(5000);

             }

            return null;
        }

    

        /// <summary>
        /// Variant of sFunc on the older rtscaledrv.dll interface that sends the whole table in
        /// fixed groups of four structs to every scale.
        /// </summary>
        private object sFunc1(object obj, object sb1)
        {
            string IPAddress = string.Empty;
            xdic dc = obj as xdic;

            List<xdic> ScaleList = dc["ScaleList"] as List<xdic>,ReTable = dc["sh_tld"] as List<xdic>;

            string RefLFZKFileName = "";
            string RefCFGFileName= ".\\system.cfg";
            int retcode=0;
            int i = 0;
            int j = 0;

            string Name = "";

            string code = string.Empty;
            int plu_id = 0;
            int bqh = 0;
            decimal price = 0;
            decimal spec_price = 0;
            int plu = 0;
            int size_bind = 0;

            int shelfLifeDays = 0;
            int deadlineDays = 0;
            decimal weight = 0;
            int weightUnit = 0;
            int gj_flag = 0;
            int key = 0;

            string ls_datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            foreach (xdic dict in ScaleList)
            {
                // i is reset for each scale, so the first progress line for each scale shows 1.
                i = 0;
                IPAddress = ForestJson.GetItem(dict, "ip");

                (sb1 as StringBuilder).AppendLine("开始传输" + IPAddress + "...");

                // Same connection call as StartTraffic's else branch. A negative return skips the
                // scale before any rows are counted, so the scale gets the connect error rather
                // than the no-data message.
                retcode = rtscaleConnectEx(RefLFZKFileName, RefCFGFileName, IPAddress);
                if (retcode < 0)
                {
                    dict["message"] = "电子称网络不通！";
                    dict["ReturnCode"] = "ConnectError";
                    (sb1 as StringBuilder).AppendLine("电子称网络不通！");
                    continue;
                }
                   
                if (ReTable == null || ReTable.Count == 0)
                {
                    dict["message"] = "无新数据需要下传！";
                }
                else
                {

                    PLU[] aPLU = new PLU[4];

                    // Rounds up to whole groups; for example, 9 rows give 3 groups, and the third
                    // group has one product and three blank slots.
                    size_bind = (int)Math.Ceiling((decimal)ReTable.Count / 4);

                    for (int j1 = 0; j1 < size_bind; j1++)
                    {

                        // i holds the last index of the previous group here, so the number shown
                        // is the first item of this group only from the second group onward.
                        string smg= string.Format("正在传输{0}: {1} / {2}",IPAddress,i+1,ReTable.Count);
                        (sb1 as StringBuilder).AppendLine(smg);

                        for (int k = 0; k < 4; k++)
                        {
                            i = j1 * 4 + k;

                            // Slots past the end are blanked, because the array is reused and
                            // would still hold the previous group's products.
                            if (i >= ReTable.Count)
                            {
                                aPLU[k].Name = "";
                                aPLU[k].LFCode = 0;
                                aPLU[k].Code = "";
                                aPLU[k].BarCode = 0;
                                aPLU[k].UnitPrice = 0;
                                aPLU[k].WeightUnit = 0;
                                aPLU[k].Deptment = 0;
                                aPLU[k].Tare = 0;
                                aPLU[k].ShlefTime = 0;
                                aPLU[k].PackageType = 0;
                                aPLU[k].PackageWeight = 0;
                                aPLU[k].Tolerance = 0;
                                aPLU[k].Message1 = 0;
                                aPLU[k].Reserved = 0;
                                aPLU[k].Reserved1 = 0;
                                aPLU[k].Message2 = 0;
                                aPLU[k].Reserved2 = 0;
                                aPLU[k].MultiLabel = 0;
                                aPLU[k].Rebate = 0;
                                aPLU[k].Account = 0;
                                continue;
                            }

                            Name = ReTable[i].GetString("name");
                            Name = Name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                            code = ReTable[i].GetString("code");
                            plu_id = ReTable[i].GetInt32("sort");
                          
                            price = ReTable[i].GetDecimal("price");
                            spec_price = ReTable[i].GetDecimal("spec_price");
                            if (spec_price > 0 && spec_price < price) price = spec_price;

                            bqh = ReTable[i].GetInt32("pz");
                            plu = ReTable[i].GetInt32("plu");
                          
                            code = hjtm_fs=="商品编号" ? code.PadLeft(7, '0').Substring(1, 6) : code.Substring(code.Length - 1) + plu.ToString().PadLeft(5, '0');
                            shelfLifeDays = ReTable[i].GetInt32("bzq");
                            deadlineDays = ReTable[i].GetInt32("tjq");
                            weight = ReTable[i].GetDecimal("gdzl");
                            weightUnit = (int)ReTable[i].GetDecimal("jjfs");
                            gj_flag = (int)ReTable[i].GetDecimal("gjbz");
                            key = (int)ReTable[i].GetDecimal("dzbz");


                            aPLU[k].Name = Name;
                            aPLU[k].LFCode = plu;
                            aPLU[k].Code = code;
                            aPLU[k].BarCode = 12;
                            // Same cents conversion and half-to-even rounding as in sFunc, done
                            // here on decimal values before the cast to int.
                            aPLU[k].UnitPrice =(int)Math.Round( price * 100,0);
                            aPLU[k].WeightUnit =  (weightUnit == 0 ? 4 : 10);
                            aPLU[k].Deptment = 22;
                            aPLU[k].Tare = 0;
                            aPLU[k].ShlefTime = shelfLifeDays;
                            aPLU[k].PackageType = 0;
                            aPLU[k].PackageWeight = 0;
                            aPLU[k].Tolerance = 0;
                            aPLU[k].Message1 = 0;
                            aPLU[k].Reserved = 0;
                            aPLU[k].Reserved1 = 0;
                            aPLU[k].Message2 = 0;
                            aPLU[k].Reserved2 = 0;
                            aPLU[k].MultiLabel = 0;
                            aPLU[k].Rebate = 0;
                            aPLU[k].Account = 0;
                        }

                        // As in StartTraffic, each group overwrites the scale's status and the
                        // loop keeps going after a failure, unlike sFunc, which stops sending to a
                        // scale at the first failed pack.
                        retcode = rtscaleTransferPLUCluster(aPLU);
                        if (retcode != 0)
                        {
                            dict["ReturnCode"] = "TransactionError";
                            dict["message"] = "传输失败：" + "TransactionError";
                        }
                        else
                        {
                            dict["ReturnCode"] = "00";
                            dict["message"] = "传输成功";
                            // The time comes from the local clock when sFunc1 starts, not from the
                            // database.
                            dict["nowdate"] = ls_datetime;
                        }
                    }

                    // The disconnect is given the same IP string that was used for the connect at
                    // the top of the loop.
                    rtscaleDisConnectEx(IPAddress);
                }
            }
            
            return null;
        }

    }
}
