/*
 * Loads the products changed since the oldest lastdate among the scales and writes them once to
 * tld\plu.txt. For each scale it then writes a small transfer file and calls StartProcess,
 * recording the outcome in that scale's Result and lastdate. Because one file serves the whole
 * group, a scale that is behind makes every scale receive the older changes too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalmevik.Forest.solriVia
{
    #region 托利多秤
    /// <summary>
    /// Writes one tab-separated PLU file for the scales of the group and sends it to each scale
    /// with Transfer_Ethernet, given a transfer file that names the scale's IP and the PLU file.
    /// Subclasses change the format (GetTrafficObject) or the send step (StartProcess).
    /// </summary>
    public class objtraffic_tld : objtraffic
    {
        [DllImport("Transfereth.dll", EntryPoint = "Transfer_Ethernet")]
        private static extern int Transfer_Ethernet(string szTrfout);

        public override object GetTrafficObject()
        {
            decimal ldb_price, ldb_spec;
            string ls_code;
            int li_plu;
            StringBuilder sb = new StringBuilder();

            foreach (xdic row in ReTable)
            {
                ls_code = row.GetString("code");
                li_plu = row.GetInt32("plu");
                ldb_price = row.GetDecimal(objtraffic.PriceColumn);
                ldb_spec = row.GetDecimal("spec_price");
                if (ldb_spec > 0 && ldb_spec < ldb_price) ldb_price = ldb_spec;
                row["itemcode"] = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : ls_code.Substring(ls_code.Length - 1) + li_plu.ToString().PadLeft(5, '0');
                row["sale_price"] = ldb_price.ToString("0.00");
                row["name"] = row.GetString("name").Replace("\t", "").Replace("\r", "").Replace("\n", "");
                // Each row contributes only these eight columns, in this order, separated by tabs.
                sb.Append(ForestJson.to_result(row, "plu,itemcode,name,sale_price,jjfs,bzq,pz,bqh", "\t"));
            }
            return sb.ToString();
        }

        public override void StartTraffic()
        {
            string ls_nowdate, ls_lastdate, ls_data, ls_trf;
            string ls_dir = NoName.ApplicationPath + "\\tld";
            int li_ret;

            // The database time is taken before the rows are loaded, so any change made while the
            // transfer runs falls after the new lastdate and is sent next time.
            ls_nowdate = zg.GetSQLResult("select date_format(now(),'%Y-%m-%d %H:%i:%s')").Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            if (scales == null || scales.Count <= 0) return;
            // Min compares strings, which matches time order for the "yyyy-MM-dd HH:mm:ss" form.
            // An empty lastdate, left by an earlier failure, sorts first and falls back to
            // 2000-01-01, so everything is resent.
            ls_lastdate = scales.Min(row => row.lastdate);
            if (!base_function.IsDateTime(ls_lastdate)) ls_lastdate = "2000-01-01";
            ReTable = GetReTable(ls_lastdate) as List<xdic>;
            // When nothing has changed, the method returns before any scale's Result or lastdate
            // is touched.
            if (ReTable == null || ReTable.Count == 0) return;
            ls_data = GetTrafficObject() as string;

            Directory.CreateDirectory(ls_dir);
            // Encoding.Default writes in the system ANSI code page.
            File.WriteAllText(ls_dir + "\\plu.txt", ls_data, Encoding.Default);
            foreach (str_scale scale in scales)
            {
                ls_trf = ls_dir + "\\trf_" + scale.code + ".txt";
                // The transfer file gives the scale's IP address on the first line and the full
                // path of plu.txt on the second.
                File.WriteAllText(ls_trf, scale.ipaddress + "\r\n" + ls_dir + "\\plu.txt\r\n", Encoding.Default);
                li_ret = StartProcess(ls_trf);
                // Only a 0 return moves the scale's lastdate forward.
                if (li_ret == 0)
                {
                    scale.Result["returncode"] = "00";
                    scale.Result["Message"] = "传送成功!";
                    scale.lastdate = ls_nowdate;
                }
                else
                {
                    scale.Result["returncode"] = li_ret.ToString();
                    scale.Result["Message"] = "传送失败:" + li_ret.ToString();
                    // A failed transfer clears lastdate, which forces a full resend for the whole
                    // group on the next run.
                    scale.lastdate = string.Empty;
                }
            }
        }

        public override int StartProcess(object obj1)
        {
            // A subclass can override this step; this version passes the transfer file path to the
            // native call and returns its code unchanged.
            return Transfer_Ethernet(obj1 as string);
        }
    }
    #endregion
}
