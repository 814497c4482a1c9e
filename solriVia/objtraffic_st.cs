/*
 * Sends one shared set of PLU records to every scale whose type starts with a given prefix,
 * through an imported DLL function that takes the data as a string. StartTraffic picks the
 * earliest lastdate among those scales, loads ReTable once from it and formats every row with
 * GetTrafficObject. Each scale then receives the same data in turn. A background thread polls that
 * scale's log file until the log shows the send, and the log text decides the return code and
 * whether lastdate moves to the database time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

using Jalmevik.Data;


namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// Declares imported functions to test a connection, send PLU data, send key data and clear a
    /// scale; StartTraffic calls only the PLU send.
    /// </summary>
    public class objtraffic_st : objtraffic
    {
        /// <summary>
        /// 测试石田秤是否能连接成功
        /// </summary>
        /// <param name="IpAddress"></param>
        /// <param name="PortNo"></param>
        /// <returns></returns>
        [DllImport("scsdll.dll")]
        public static extern double scTestConnectAstra(string IpAddress, double PortNo);

        /// <summary>
        /// 传送商品资料给石田秤
        /// </summary>
        /// <param name="PluData"></param>
        /// <param name="IpAddress"></param>
        /// <param name="PortNo"></param>
        /// <param name="showWindow"></param>
        /// <returns></returns>
        [DllImport("scsdll.dll")]
        public static extern double scSendPluAstra(string PluData, string IpAddress, double PortNo, bool showWindow);
        /// <summary>
        /// 传送功能表给石田秤
        /// </summary>
        /// <param name="KeyData"></param>
        /// <param name="IpAddress"></param>
        /// <param name="PortNo"></param>
        /// <returns></returns>
        [DllImport("scsdll.dll")]
        public static extern double scSendKeyAstra(string KeyData, string IpAddress, int PortNo);

        /// <summary>
        /// 清空石田秤资料库
        /// </summary>
        /// <param name="IpAddress"></param>
        /// <param name="PortNo"></param>
        /// <returns></returns>
        [DllImport("scsdll.dll")]
        public static extern int scDeleteAllDataAstra(string IpAddress, int PortNo);


        /// <summary>
        /// Returns the StringBuilder itself, not a string, so callers convert it with ToString.
        /// Each row becomes one LF-terminated record whose inline comments give the field
        /// positions. The name is the last field, so nothing follows it on the line.
        /// </summary>
        public override object GetTrafficObject()
        {
            string ls_syspc = string.Empty;
            string ls_name = string.Empty;
            int li_syssort = 0;
            double lm_price = 0;
            double lm_specprice = 0;
            int li_pz = 0;
            int li_pno = 0;
            int li_bzq = 0;
            int li_tjq = 0;
            double lm_aprice = 0;
            int li_jjfs = 0;
            int li_dzbz = 0;
            int li_gjbz = 0;
            string ls_bcode = string.Empty;

            StringBuilder stb_new = new System.Text.StringBuilder();

            for (int i = 0; i < ReTable.Count; i++)
            {
                ls_name = ReTable[i].GetString("name");
                // Besides apostrophes, commas and line breaks, the bell, backspace and vertical
                // tab characters are also stripped from the name.
                ls_name = ls_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "").Replace("\a", "").Replace("\b", "").Replace("\v", "");
                ls_bcode = ReTable[i].GetString("code");

                li_syssort = ReTable[i].GetInt32("sort");
                // Price is read from the price column rather than PriceColumn. A positive, lower
                // spec_price still replaces it.
                lm_price = ReTable[i].GetDouble("price");
                lm_specprice = ReTable[i].GetDouble("spec_price");
                if (lm_specprice > 0 && lm_specprice < lm_price) lm_price = lm_specprice;
                li_pz = ReTable[i].GetInt32("pz");
                li_pno = ReTable[i].GetInt32("plu");
                ls_bcode = hjtm_fs == "商品编号" ? ls_bcode.PadLeft(7, '0').Substring(1, 6) : ls_bcode.Substring(ls_bcode.Length - 1) + li_pno.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                lm_aprice = ReTable[i].GetDouble("gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                ls_syspc = li_pno.ToString().PadLeft(5, '0') + ",";		// 品号(2 File name) 
                ls_syspc = ls_syspc + li_jjfs.ToString() + ",";			// 计价方式(5) 
                // Price is sent in cents with no decimals: 12.34 becomes 1234 and 0.5 becomes 50.
                ls_syspc = ls_syspc + (lm_price * 100).ToString("0") + ",";			// 单价(7) 
                ls_syspc += "0,0,";						// 包装重量(8 weight)、皮重(9 tare)
                ls_syspc += "1,";							// 特价标记(10 bargain class)
                ls_syspc = ls_syspc + li_bzq.ToString() + ",";	// 保质期(11 unfitflag month)
                ls_syspc += "0,";								// 打印次数(12 number of print)
                // The same barcode fills both this field and the subcode field further on.
                ls_syspc = ls_syspc + ls_bcode + ",";	// 封页条码(14 subcodeafter)
                ls_syspc += "0,0,0,";							// 子编码处理(15 subcodedefault)、条码前缀(16 subprefix)、分销商区分(17 prefixmark)
                ls_syspc = ls_syspc + ls_bcode + ",";	// 字编码(18 subcode)
                ls_syspc += "0,0,0,0,0,";						// 薄膜袋序号(19 mebrain number)、菜单编号(20 document number)、底标(21 groundlabel)、文件No(22 filename)、链接号(23 menunumer)
                ls_syspc += "2,";							// 级别(24 level)
                ls_syspc = ls_syspc + ls_name + "\n";	// 品名(25 productname)
                ls_syspc = ls_syspc + "";		// 品名2(26 productname2)

                stb_new.Append(ls_syspc);
            }
            return stb_new;
        }

        /// <summary>
        /// Runs one blocking send cycle. Each matching scale may hold the caller for up to 120 s
        /// while its log is polled.
        /// </summary>
        public override void StartTraffic()
        {
            string reStr = string.Empty;
            double returncode = 0;
            string ls_result = string.Empty;
            string ip = string.Empty;
            string type = string.Empty;
            string name = string.Empty;
            string lastdate = "2099-12-31";
            string nowtime = string.Empty;
            double port = 0;
            string filepath = NoName.ApplicationPath + "\\st.ini";
            string ls_logFile = string.Empty;

            //生成石田秤商品 
            for (int i = 0; i < scales.Count; i++)
            {
                type = scales[i].type;
                if (!type.StartsWith("石田")) continue;
                ip = scales[i].ipaddress;
                name = scales[i].name.Replace("[", "").Replace("]", "");
                // String.Compare keeps the smaller lastdate text. With date-time text of the same
                // layout that is the earliest date, and an empty lastdate sorts before any date.
                if (String.Compare(scales[i].lastdate, lastdate) < 0)
                    lastdate = scales[i].lastdate;
            }
            // All scales get the same rows, so a scale with a newer lastdate also receives rows it
            // already has. If no scale matches, the initial default date is used.
            ReTable = GetReTable(lastdate) as List<g.xdic>;
            if (ReTable == null || ReTable.Count == 0) return;

            // ToString turns the returned StringBuilder into the text passed to each send.
            reStr = GetTrafficObject().ToString();
            if (reStr == string.Empty) return;
            // The database time is read after the data is built. It becomes lastdate for each
            // scale whose send is confirmed.
            nowtime = zg.GetSQLResult("select now()").Replace("\r\n", "").Replace("\n", "");
            // st_plu.txt only keeps a copy; the send passes reStr directly.
            File.WriteAllText(NoName.ApplicationPath + "\\st_plu.txt", reStr, Encoding.Default);

            // Port comes from the Port key of the Main section in st.ini. A missing file or a
            // value of zero or less falls back to this.Port.
            if (File.Exists(filepath))
            {
                OptionCarry li_option = new OptionCarry(filepath);
                port = li_option.GetInt32("Main", "Port");
            }
            if (port <= 0) port = this.Port;

            for (int i = 0; i < scales.Count; i++)
            {
                type = scales[i].type;
                if (!type.StartsWith("石田")) continue;
                ip = scales[i].ipaddress;
                name = scales[i].name.Replace("[", "").Replace("]", "");
                // The log name is relative, so it resolves against the current directory: SCS_,
                // then the address, then today's date as yyyyMMdd. Deleting it first means only
                // this send's output can be read.
                ls_logFile = "SCS_" + ip + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                if (File.Exists(ls_logFile)) File.Delete(ls_logFile);

                try
                {
                    // An exception from the call stores its message and skips the scale, leaving
                    // its returncode and lastdate unchanged.
                    returncode = scSendPluAstra(reStr, ip, port, true);
                }
                catch (Exception ex)
                {
                    scales[i].Result["Message"] = ex.Message;
                    continue;
                }


                // A background thread polls the log every 800 ms until "Send PLU" appears. It
                // gives up after 120 s and signals either way, so the event is closed only after
                // the thread is done with it.
                AutoResetEvent signal = new AutoResetEvent(false);
                ls_result = string.Empty;
                DateTime ldt_end = DateTime.Now.AddSeconds(120);
                // ls_result is shared with this thread and is read only after WaitOne returns,
                // once the thread has stopped writing it.
                new Thread(delegate()
                {
                    Thread.CurrentThread.IsBackground = true;
                    while (DateTime.Now < ldt_end)
                    {
                        try
                        {
                            // A read failure, such as the log not existing yet, is retried after
                            // the same 800 ms pause.
                            ls_result = base_function.ReadAllFormatText(ls_logFile);
                            if (ls_result.IndexOf("Send PLU") < 0)
                            {
                                Thread.Sleep(800);
                                continue;
                            }
                        }
                        catch
                        {
                            Thread.Sleep(800);
                            continue;
                        }
                        break;
                    }
                    signal.Set();
                }).Start();
                signal.WaitOne();
                signal.Close();
                signal = null;

                // Only a log of this scale that shows "Send PLU" without "failed" counts as
                // success and moves lastdate forward.
                if (ls_result.IndexOf("Send PLU") < 0 || ls_result.IndexOf("Send PLU failed") >= 0)
                {
                    // "01" means either no confirmation came within the time limit or the log
                    // reported a failure.
                    scales[i].Result["returncode"] = "01";
                }
                else
                {
                    scales[i].Result["returncode"] = "00";
                    scales[i].lastdate = nowtime;
                }
            }
            Thread.Sleep(500);
        }
    }
}
