/*
 * Sends changed items to every scale of type 碧彩 through PLUTransferFunc. StartTraffic writes a
 * numbered NAME/IP section per such scale into bizerbaconfig.ini and takes the oldest of their
 * lastdate values as the cut-off for GetReTable. It must fill ReTable before calling
 * GetTrafficObject, which turns those rows into comma-separated lines for PLUIn.txt. After the
 * native call it reads TransferLog.txt and sets Result, and on success lastdate, on each scale
 * whose IP starts a log line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Text;
using Jalmevik.Data;
namespace Jalmevik.Forest.solriVia
{
    #region 必成
    /// <summary>
    /// Writes PLUIn.txt for the 碧彩 scales listed in bizerbaconfig.ini and sends it with
    /// PLUTransferFunc from SXCOMDLL.dll.
    /// </summary>
    public class objtraffic_bc : objtraffic
    {
        [DllImport("SXCOMDLL.dll")]
        private static extern int PLUTransferFunc();
        public override object GetTrafficObject()
        {
            #region 变量
            string ls_type = string.Empty;
            string ls_ip = string.Empty;
            int li_sort = 0;
            double ldb_price, ldb_hysj;
            int li_pz = 0, li_plu, li_bzq, li_tjq;
            double ldb_gdzl; int li_jjfs, li_gjbz, li_dzbz;
            string lstr_name = string.Empty;
            string ls_code = string.Empty;
            string lstr_plu = string.Empty;
            string ls_object = string.Empty;
            string ls_data = string.Empty;
            #endregion
            #region 这里存储数据
            System.Text.StringBuilder sb = new StringBuilder();
            // An empty ReTable leaves the builder empty, so the method returns an empty string.
            for (int i = 0; i < ReTable.Count; i++)
            {
                // Quotes become # and line breaks and commas are removed, so a name can neither
                // split the row nor add a field.
                lstr_name = ReTable[i].GetString("name"); lstr_name = lstr_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", ""); ;
                ls_code = ReTable[i].GetString("code");
                li_sort = ReTable[i].GetInt32("sort");
                ldb_price = DictionaryExtensions.GetDouble(ReTable[i], "price");
                ldb_hysj = DictionaryExtensions.GetDouble(ReTable[i], "spec_price");
                if (ldb_hysj > 0 && ldb_hysj < ldb_price) ldb_price = ldb_hysj;
                li_pz = ReTable[i].GetInt32("pz");
                li_plu = ReTable[i].GetInt32("plu");
                // With 商品编号, code "12345" pads to "0012345" and gives "012345". Otherwise code
                // "10023" with plu 7 gives "300007". An empty code throws in that branch.
                lstr_plu = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : ls_code.Substring(ls_code.Length - 1) + li_plu.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                ldb_gdzl = DictionaryExtensions.GetDouble(ReTable[i], "gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                // Shelf life above 999 days is replaced with 365.
                if (li_bzq > 999) li_bzq = 365;//必成没有999的保质期

                ls_data = "0,";//电子秤传 0
                // A PLU of 42 is written as "00042"; values over 99999 keep all their digits.
                ls_data += li_plu.ToString("00000") + "," + "";//PLU 5位
                ls_data += lstr_name + ",";//name
                // Price is sent in cents, e.g. 12.34 becomes "1234".
                ls_data += (ldb_price * 100).ToString("0") + ",";
                ls_data += li_jjfs.ToString() + ",";
                ls_data += "0,";//reference weight 是否有皮重
                ls_data += li_gjbz.ToString() + ",";//tare weight 皮重
                ls_data += li_bzq.ToString() + ",";
                ls_data += "0,";//是否打印日期 0或1
                ls_data += "01,";
                ls_data += li_pz.ToString() + ",";// speed label  打印格式1
                ls_data += "plu01@plu02@plu03@plu04@plu05,";//打印格式字符串
                // The code field ends the row with no trailing comma. AppendLine then adds the
                // line break, so the output ends with one.
                ls_data += lstr_plu;
                sb.AppendLine(ls_data);
            }
            #endregion
            return sb.ToString();
        }
        public override void StartTraffic()
        {
            string ls_type = string.Empty;
            string ls_data = string.Empty;
            string ls_ip = string.Empty;
            string ls_name = string.Empty;
            string ls_file = string.Empty;
            // string.Compare puts null before any string, so a scale with a null lastdate sets the
            // cut-off to null. With no 碧彩 scales the cut-off stays at this start value.
            string ls_date = "2099-12-31";
            string ls_filename = "PLUIn.txt";
            int i = 0;
            OptionCarry ini = new OptionCarry(Jalmevik.NoName.ApplicationPath + "\\bizerbaconfig.ini");
            #region 设置必成配置
            for (int x = 0; x < scales.Count; x++)
            {
                ls_type = scales[x].type;
                if (ls_type != "碧彩") continue;
                ls_ip = scales[x].ipaddress; ls_name = scales[x].name.Replace("[", "").Replace("]", "");
                if (string.Compare(scales[x].lastdate, ls_date) < 0) ls_date = scales[x].lastdate;
                // Sections are numbered 1, 2 and so on in the order of the 碧彩 scales in the list.
                i = i + 1; ls_filename = ls_filename + "\r\n" + i.ToString();
                ini.SetString(i.ToString(), "NAME", ls_name);
                ini.SetString(i.ToString(), "IP", ls_ip);
            }
            // SCALENUM is the number of sections written above. Sections numbered above it from a
            // larger earlier run stay in the file.
            ini.SetString("CONFIG", "SCALENUM", i.ToString());
            ini.Save();
            #endregion
            // If GetReTable returns something other than a List<xdic>, the as cast gives null and
            // nothing is sent.
            ReTable = GetReTable(ls_date) as List<xdic>;
            if (ReTable == null || ReTable.Count <= 0)
            {
                return;
            }
            ls_data = this.GetTrafficObject() as string;
            if (ls_data == string.Empty) return;

            // File.Delete does not throw when the file is missing. The new file is written in the
            // system default encoding.
            File.Delete(Jalmevik.NoName.ApplicationPath + "\\PLUIn.txt");
            File.WriteAllText(Jalmevik.NoName.ApplicationPath + "\\PLUIn.txt", ls_data, Encoding.Default);
            string tmpfile = Jalmevik.NoName.ApplicationPath + "\\TransferLog.txt";
            // The old log is removed so only this run's lines are read back.
            if (File.Exists(tmpfile)) File.Delete(tmpfile);
            
            // The outcome of each scale is judged below from TransferLog.txt, not from this return
            // value.
            i = PLUTransferFunc();
            // The database time is taken after the transfer and becomes lastdate for each scale
            // that succeeded.
            string thisdate = zg.GetSQLResult("select now()").Replace("\r\n", "").Replace("\n", "");
            string[] lss;
            ls_data = base_function.readFile(tmpfile);
            // Splitting on '\n' alone leaves a '\r' at the end of CRLF lines. StartsWith still
            // matches, but retmsg and Message keep that '\r'.
            lss = ls_data.Split('\n');
            // Every scale is checked, not only 碧彩 ones. A scale whose IP starts no log line keeps
            // its Result and lastdate unchanged.
            foreach (var row in scales)
            {
                foreach (var ls in lss)
                {
                    // Only the first line that starts with the scale's IP and a comma is used.
                    if (ls.StartsWith(row.ipaddress + ","))
                    {
                        row.Result["retmsg"] = ls;
                        row.Result["returncode"] = "01";
                        i = ls.IndexOf(":");
                        // Every occurrence of the IP followed by a comma is removed, leaving the
                        // log text for that scale.
                        row.Result["Message"] = ls.Replace(row.ipaddress + ",", "");
                        // Marked successful only when 传输完毕 appears after the start of the line;
                        // otherwise the return code stays "01".
                        if (ls.IndexOf("传输完毕") > 0)
                        {
                            row.lastdate = thisdate;
                            row.Result["returncode"] = "00";
                        }
                        break;
                    }
                }
            }
            System.Threading.Thread.Sleep(3000);
        }
    }
    #endregion
}
