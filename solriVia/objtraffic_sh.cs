/*
 * Sends item price data to every scale of one type through a batch download function in an
 * imported DLL. StartTraffic builds the matching scales into the shared scalelist once. For each
 * scale it then loads changed rows into ReTable, turns them into comma-separated lines with
 * GetTrafficObject and writes them to a per-scale file. All those files are listed in one define
 * file, which is handed to the DLL together with a result file path. After the call, the result
 * file decides, per scale, the message text and whether its lastdate moves to the database time
 * read at the start.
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
    /// Relies on base class state: ReTable must be loaded before GetTrafficObject is called, and
    /// scalelist persists from one StartTraffic call to the next.
    /// </summary>
    public class objtraffic_sh : objtraffic
    {
        /// <summary>
        /// 上海数衡秤一台在线下载函数
        /// </summary>
        /// <param name="DownloadDefineFileName">定义文件名</param>
        /// <param name="ResultDefineFileName">下传结果返回文件名</param>
        /// <returns></returns>
        [DllImport("DB3API.dll")]
        private static extern int DB3DownloadPLUSimple(string DownloadDefineFileName, string ResultDefineFileName);

        /// <summary>
        /// 上海数衡秤多台在线下载函数
        /// </summary>
        /// <param name="DownloadDefineFileName">定义文件名</param>
        /// <param name="ResultDefineFileName">下传结果返回文件名</param>
        /// <returns></returns>
        [DllImport("DB3API.dll")]
        private static extern int DB3DownloadPLUBatchSimple(string DownloadDefineFileName, string ResultDefineFileName);

        /// <summary>
        /// Turns every row of ReTable into one CRLF-terminated line of ten comma-separated fields:
        /// PLU, name, barcode, price, three empty fields, pricing mode, shelf life and gjbz. An
        /// empty ReTable gives an empty string, which StartTraffic treats as nothing to send.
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
            int li_bqh = 0;
            string ls_bcode = string.Empty;

            StringBuilder stb_new = new System.Text.StringBuilder();

            for (int i = 0; i < ReTable.Count; i++)
            {
                ls_name = ReTable[i].GetString("name");
                // Apostrophes become '#', and line breaks and commas are removed, since a comma
                // inside the name would shift every later field of the line.
                ls_name = ls_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                ls_bcode = ReTable[i].GetString("code");

                li_syssort = ReTable[i].GetInt32("sort");
                lm_price = ReTable[i].GetDouble(PriceColumn);
                lm_specprice = ReTable[i].GetDouble("spec_price");
                // The special price replaces the normal price only when it is positive and lower:
                // price 12.50 with spec_price 9.90 writes 9.90, while spec_price 0 keeps 12.50.
                if (lm_specprice > 0 && lm_specprice < lm_price) lm_price = lm_specprice;
                li_pz = ReTable[i].GetInt32("pz");
                li_pno = ReTable[i].GetInt32("plu");
                // By product code, code "2301" is padded to "0002301" and characters 1 to 6 give
                // "002301". Otherwise the last code character and the PLU padded to five digits
                // are joined, so code "2301" with PLU 42 gives "100042".
                ls_bcode = hjtm_fs == "商品编号" ? ls_bcode.PadLeft(7, '0').Substring(1, 6) : ls_bcode.Substring(ls_bcode.Length - 1) + li_pno.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                lm_aprice = ReTable[i].GetDouble("gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                li_bqh = ReTable[i].GetInt32("bqh");

                ls_syspc = li_pno.ToString() + ",";
                ls_syspc = ls_syspc + ls_name + ",";
                ls_syspc = ls_syspc + ls_bcode + ",";
                // Two decimals are always written, so a price of 5 becomes "5.00".
                ls_syspc = ls_syspc + lm_price.ToString("0.00") + ",";	//单价
                ls_syspc += ",";//皮重
                ls_syspc += ",";//包装重量
                ls_syspc += ",";//特价
                ls_syspc = ls_syspc + li_jjfs.ToString() + ",";	//计价方式
                ls_syspc = ls_syspc + li_bzq.ToString() + ",";	//保质期
                ls_syspc += li_gjbz.ToString();
                ls_syspc += "\r\n";
                stb_new.Append(ls_syspc);
            }
            return stb_new.ToString();
        }
        /// <summary>
        /// Runs one send cycle for all matching scales. The DLL call and the fixed 3 s wait block
        /// the caller until the results are read.
        /// </summary>
        public override void StartTraffic()
        {
            string reStr = string.Empty;
            string ip = string.Empty;
            string type = string.Empty;
            string name = string.Empty;
            string lastdate = "2099-12-31";
            string ipaddr = string.Empty;
            string startdll = string.Empty;

            string ls_PluFile = NoName.ApplicationPath + "\\sh_plu.txt";
            List<g.xdic> str_retcode = new List<g.xdic>();
            string ls_sql = string.Empty;
            string ls_rsdate = string.Empty;

            StringBuilder stb_sh = new StringBuilder();
            string insStr = string.Empty;
            string ShDefinepath = NoName.ApplicationPath + "\\ShDefineFile.ini";
            string ShResultPath = NoName.ApplicationPath + "\\ShResultFile.txt";

            g.xdic li_item = null;

            {
                ls_sql = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
                // Database time is read before any rows are loaded, and it is the value a
                // successful scale's lastdate takes. Line breaks are stripped from the query
                // result.
                ls_rsdate = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

                // Built only on the first call. The item keeps the old lastdate, and the scale's
                // lastdate is cleared until the result file shows the send succeeded.
                if (scalelist == null)
                {
                    scalelist = new List<g.xdic>();
                    for (int i = 0; i < scales.Count; i++)
                    {
                        type = scales[i].type;
                        // Only scales with this one type string join the list; scales of other
                        // types are left untouched.
                        if (type != "上海数衡") continue;
                        ipaddr = scales[i].ipaddress;
                        name = scales[i].name.Replace("[", "").Replace("]", "");

                        li_item = new g.xdic();
                        li_item["code"] = scales[i].code;
                        li_item["name"] = name;
                        li_item["ip"] = ipaddr;
                        li_item["PluFile"] = ls_PluFile;
                        li_item["RetCode"] = -1;
                        li_item["lastdate"] = scales[i].lastdate;
                        scales[i].lastdate = string.Empty;
                        scalelist.Add(li_item);
                    }
                }
                // With no matching scales, nothing is written and the DLL is not called.
                if (scalelist == null || scalelist.Count <= 0) return;

                // The define file starts with a general section allowing 20 threads. A download
                // section follows, holding one ip=file line per scale that has data.
                insStr = "[GeneralDefine]\r\nMaxThread=20\r\n\r\n[DownloadDefine]";
                stb_sh.AppendLine(insStr);
                foreach (g.xdic li_item1 in scalelist)
                {
                    // Each scale reloads ReTable from the lastdate saved in its item. That item
                    // value is never updated here, so every later call starts from the date taken
                    // on the first call.
                    lastdate = ForestJson.GetItem(li_item1, "lastdate");
                    ReTable = GetReTable(lastdate) as List<g.xdic>;
                    if (ReTable == null || ReTable.Count == 0)
                    {
                        // Clearing PluFile marks the scale as having nothing to send. It gets no
                        // define line, so the result check below marks it failed unless the result
                        // file still lists its ip with =0.
                        li_item1["PluFile"] = string.Empty;
                        continue;
                    }
                    // GetTrafficObject reads ReTable, so it must follow the reload above.
                    reStr = GetTrafficObject() as string;
                    if (reStr == string.Empty)
                    {
                        li_item1["PluFile"] = string.Empty;
                        continue;
                    }

                    // The scale code becomes the file extension, so code 03 writes sh_plu.03 and
                    // scales never overwrite each other's file.
                    ls_PluFile = NoName.ApplicationPath + "\\sh_plu." + ForestJson.GetItem(li_item1, "code");
                    li_item1["PluFile"] = ls_PluFile;
                    File.Delete(ls_PluFile);
                    File.WriteAllText(ls_PluFile, reStr, Encoding.Default);

                    insStr = string.Format("{0}={1}", li_item1.GetString("ip"), ls_PluFile);
                    stb_sh.AppendLine(insStr);
                }
                // Old define and result files are removed, so a result file left from an earlier
                // run cannot be read as this run's outcome.
                if (File.Exists(ShDefinepath)) File.Delete(ShDefinepath);
                if (File.Exists(ShResultPath)) File.Delete(ShResultPath);

                File.WriteAllText(ShDefinepath, stb_sh.ToString(), Encoding.Default);

                //dll调用
                DB3DownloadPLUBatchSimple(ShDefinepath, ShResultPath);
                // Waits 3 s after the DLL call returns, then reads each scale's "ip=0" (sent) line
                // from the result file.
                Thread.Sleep(3000);
                // A missing result file gives an empty array, which marks every scale as failed.
                string[] ls_results = File.Exists(ShResultPath) ? File.ReadAllLines(ShResultPath, Encoding.Default) : new string[0];
                foreach (g.xdic li_item1 in scalelist)
                {
                    str_scale scale = scales.Find(row => row.code == li_item1.GetString("code"));
                    // Array.IndexOf needs a whole line that exactly matches the ip followed by =0.
                    // Extra spaces or any other code on that line count as failure.
                    bool lb_sent = Array.IndexOf(ls_results, li_item1.GetString("ip") + "=0") >= 0;
                    li_item1["RetCode"] = lb_sent ? 0 : -1;
                    scale.Result["Message"] = lb_sent ? "传输成功！" : "传输失败！";
                    // Only success moves lastdate. Otherwise it keeps its current value, which is
                    // empty after the first call has built the list.
                    if (lb_sent) scale.lastdate = ls_rsdate;
                }
            }
        }
    }
}
