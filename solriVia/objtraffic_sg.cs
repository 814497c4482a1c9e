using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DigiTraffic;

namespace Jalmevik.Forest.solriVia
{
    #region 寺冈秤
    /// <summary>
    /// Writes one PLU file of 14 comma-separated fields per line for all 寺冈 scales of the group and
    /// sends it through DigiTraffic's MainFrm, which tries each scale and writes DigiResult.txt.
    /// </summary>
    public class objtraffic_sg : objtraffic
    {
        /// <summary>
        /// 字段: 0 PLU,1 货号,2 组号,3 单价,4 会员价,5 皮重,6 保质期,7 特价期,8 固定重量,9 计价方式,10 过期标志,11 打折标志,12 品名,13 标签号
        /// </summary>
        public override object GetTrafficObject()
        {
            double ldb_price, ldb_spec;
            string ls_code, ls_name;
            int li_plu;
            StringBuilder sb = new StringBuilder();

            foreach (xdic row in ReTable)
            {
                ls_code = row.GetString("code");
                li_plu = row.GetInt32("plu");
                ldb_price = row.GetDouble(PriceColumn);
                ldb_spec = row.GetDouble("spec_price");
                if (ldb_spec > 0 && ldb_spec < ldb_price) ldb_price = ldb_spec;
                ls_code = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : ls_code.Substring(ls_code.Length - 1) + li_plu.ToString().PadLeft(5, '0');
                // A comma or line break in the name would change the field count of the line.
                ls_name = row.GetString("name").Replace(",", "").Replace("\r", "").Replace("\n", "");
                sb.Append(li_plu.ToString() + "," + ls_code + "," + row.GetInt32("sort").ToString() + "," + ldb_price.ToString("0.00") + ",");
                sb.Append(row.GetDouble("memprice").ToString("0.00") + "," + row.GetInt32("pz").ToString() + "," + row.GetInt32("bzq").ToString() + ",");
                sb.Append(row.GetInt32("tjq").ToString() + "," + row.GetDouble("gdzl").ToString("0.000") + "," + row.GetInt32("jjfs").ToString() + ",");
                sb.Append(row.GetInt32("gjbz").ToString() + "," + row.GetInt32("dzbz").ToString() + "," + ls_name + "," + row.GetInt32("bqh").ToString() + "\r\n");
            }
            return sb.ToString();
        }

        public override void StartTraffic()
        {
            string ls_nowdate, ls_lastdate, ls_result;
            string ls_PluFile = NoName.ApplicationPath + "\\sg_plu.txt";
            string ls_ResultFile = "DigiResult.txt";

            ls_nowdate = zg.GetSQLResult("select date_format(now(),'%Y-%m-%d %H:%i:%s')").Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            if (scales == null || scales.Count <= 0) return;
            // One file for every scale of the group, from the oldest lastdate.
            ls_lastdate = scales.Min(row => row.lastdate);
            if (!base_function.IsDateTime(ls_lastdate)) ls_lastdate = "2000-01-01";
            ReTable = GetReTable(ls_lastdate) as List<xdic>;
            if (ReTable == null || ReTable.Count == 0) return;
            File.WriteAllText(ls_PluFile, GetTrafficObject() as string, Encoding.Default);

            // MainFrm writes DigiResult.txt in the working folder once every scale has been tried.
            if (File.Exists(ls_ResultFile)) File.Delete(ls_ResultFile);
            using (MainFrm frm = new MainFrm())
            {
                frm.is_ipaddress = string.Join(",", scales.Select(row => row.ipaddress));
                frm.filename = ls_PluFile;
                frm.ShowDialog();
            }
            ls_result = File.Exists(ls_ResultFile) ? base_function.readFile(ls_ResultFile) : string.Empty;
            foreach (str_scale scale in scales)
            {
                if (ls_result.IndexOf(scale.ipaddress + "->OK!") >= 0)
                {
                    scale.Result["returncode"] = "00";
                    scale.Result["Message"] = "传送成功!";
                    scale.lastdate = ls_nowdate;
                }
                else
                {
                    // An empty lastdate keeps w_scale from moving this scale's date forward.
                    scale.Result["returncode"] = "false";
                    scale.Result["Message"] = "传送失败";
                    scale.lastdate = string.Empty;
                }
            }
        }
    }
    #endregion
}
