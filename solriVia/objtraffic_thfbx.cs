/*
 * Sends one PLU file to every scale of a single type through functions imported from FBx.dll.
 * StartTraffic reads one stored lastdate for that type through GetLastTime, loads ReTable from it
 * and has GetTrafficObject format every row into thfbx.txt. Each matching scale is pinged and then
 * sent the file under its numeric code. The return code sets the result, a message for known
 * errors, the status column of the scale's dw_list row and, on success, lastdate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using System.IO;

using Jalmevik.Data;

namespace Jalmevik.Forest.solriVia
{
    public class objtraffic_thfbx : objtraffic
    {
        /// <summary>太航FBX秤 </summary>
        [DllImport("FBx.dll")]
        private static extern int DownAllPLU(IntPtr apphandle, int chenhao, ref string addr, ref string FileName, int ComStyle, Char Flag, int sm, int iFB);

        /// <summary>太航秤大华FBX秤</summary>
        [DllImport("FBx.dll")]
        private static extern int DownAddPLU(IntPtr apphandle, int chenhao, ref string addr, ref string FileName, int ComStyle, Char Flag, int sm, int iFB);

        /// <summary>
        /// Writes one line per ReTable row with 17 comma-separated fields: PLU, barcode, name,
        /// price, two zeros, shelf life, pricing mode and nine zeros.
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
                ls_name = ls_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                ls_bcode = ReTable[i].GetString("code");

                li_syssort = ReTable[i].GetInt32("sort");
                lm_price = ReTable[i].GetDouble("price");
                lm_specprice = ReTable[i].GetDouble("spec_price");
                if (lm_specprice > 0 && lm_specprice < lm_price) lm_price = lm_specprice;
                li_pz = ReTable[i].GetInt32("pz");
                li_pno = ReTable[i].GetInt32("plu");
                // A 2 is put in front of the usual barcode: code "2301" by product code gives "2"
                // + "002301" = "2002301".
                ls_bcode = "2" + (hjtm_fs == "商品编号" ? ls_bcode.PadLeft(7, '0').Substring(1, 6) : ls_bcode.Substring(ls_bcode.Length - 1) + li_pno.ToString().PadLeft(5, '0'));
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                lm_aprice = ReTable[i].GetDouble("gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                // A PLU above 99999 throws and stops the whole format, so no scale is sent
                // anything in that run.
                if (li_pno > 99999) throw new WarningException("PLU号超限, 大华秤只接收5位!");
                // Shelf life above 999 is replaced by 365: 1200 is sent as 365, while 999 stays
                // 999.
                if (li_bzq > 999) li_bzq = 365;

                ls_syspc = li_pno.ToString() + ",";
                ls_syspc = ls_syspc + ls_bcode + ",";
                // Names longer than 23 characters are cut to their first 23.
                ls_syspc = ls_syspc + (ls_name.Length > 23 ? ls_name.Substring(0, 23) : ls_name) + ",";
                ls_syspc = ls_syspc + lm_price.ToString("0.00") + ",";	//单价
                ls_syspc += "0,0,";	//编码模式+子编码
                ls_syspc = ls_syspc + li_bzq.ToString() + ",";	//保质期
                ls_syspc = ls_syspc + li_jjfs.ToString() + ",";	//计价方式
                ls_syspc += "0,0,0,0,0,0,0,0,0";		//保鲜期
                // AppendLine ends each line with Environment.NewLine, which is CRLF on Windows.
                stb_new.AppendLine(ls_syspc);
            }
            return stb_new.ToString();
        }
        /// <summary>
        /// One lastdate is used for every scale of the type, so they all receive the same rows.
        /// </summary>
        public override void StartTraffic()
        {
            
            string str_data = string.Empty;
            int returncode = 0;
            string ip = string.Empty;
            string lastdate = "2000-12-31";
            string typeInfo = "太航FBX";
            string fullfilename = string.Empty;
            string scaletype = string.Empty;
            string msg = string.Empty;
            string nowtime = string.Empty;
            int row = 0;
            int ichenhao = 0;
            g.xdic li_item = null;

            li_item = GetLastTime(zg, OrganCode, typeInfo) as g.xdic;
            if (li_item != null) lastdate = li_item.GetString("lastdate");
            // A stored lastdate that is not a valid date falls back to a fixed default.
            if (!base_function.IsDateTime(lastdate)) lastdate = "2000-12-01";

            ReTable = GetReTable(lastdate) as List<g.xdic>;
            // No changed rows ends the run before any file is written or anything is sent.
            if (ReTable.Count == 0)
                return;
            str_data = GetTrafficObject() as string;
            if (str_data == string.Empty) return;
            // Database time is taken after the data is built. It is set as lastdate on each scale
            // whose call returns zero or more.
            nowtime = zg.GetSQLResult("select now()").Replace("\r\n", "").Replace("\n", "");

            //生成大华秤文件
            fullfilename = NoName.ApplicationPath + "\\thfbx.txt";
            if (File.Exists(fullfilename)) File.Delete(fullfilename);
            File.WriteAllText(fullfilename, str_data, Encoding.Default);
            for (int i = 0; i < scales.Count; i++)
            {
                scaletype = scales[i].type;
                if (scaletype != typeInfo) continue;

                ip = scales[i].ipaddress;
                // The scale's row in dw_list is found by matching its address.
                row = dw_list.FindRow(string.Format("Ipaddress='{0}'", ip), 1, dw_list.RowCount);
                // An unreachable address only sets the row's status to -1; the scale's result and
                // lastdate are left as they were.
                if (!base_function.ping(ip))
                {
                    dw_list.SetItemDouble(row, "status", -1);
                }
                else
                {
                    if (row > 0)
                    {
                        dw_list.SetItemDouble(row, "status", 1);
                    }
                    // The scale code is parsed as the scale number, so a non-numeric code throws a
                    // FormatException and stops the loop.
                    ichenhao = int.Parse(scales[i].code);
                    // scaletype has already matched typeInfo, so it never
                    // equals "新增" here, and DownAllPLU is always the call made.
                    if (scaletype == "新增")
                    {
                        returncode = DownAddPLU(Handle, ichenhao, ref ip, ref fullfilename, 0, ',', 0, 1);
                    }
                    else
                    {
                        // ip and fullfilename are passed by reference, and the same fullfilename
                        // variable is reused for every later scale.
                        returncode = DownAllPLU(Handle, ichenhao, ref ip, ref fullfilename, 0, ',', 0, 1);
                    }

                    // 数据传输过程中返回的错误代码 
                    scales[i].Result["returncode"] = returncode >= 0 ? "00" : "01";
                    // Zero or any positive return counts as success.
                    if (returncode >= 0) scales[i].lastdate = nowtime;

                    msg = string.Empty;
                    // Only -1 to -5 get a message; any other negative value fails with an empty
                    // message.
                    switch (returncode)
                    {
                        case -1:
                            msg = "网络连接错误";
                            break;
                        case -2:
                            msg = "发送数据错误";
                            break;
                        case -3:
                            msg = "与秤通讯失败";
                            break;
                        case -4:
                            msg = "手动停止传输";
                            break;
                        case -5:
                            msg = "文件不存在";
                            break;
                    }
                    scales[i].Result["retmsg"] = msg;
                    // Status ends at 0 on success or -1 on failure, replacing the 1 set after the
                    // ping.
                    dw_list.SetItemDouble(row, "status", returncode >= 0 ? 0 : -1);
                }
            }
        }
    }
}
