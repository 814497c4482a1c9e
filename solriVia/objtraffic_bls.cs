/*
 * Sends item data to scales whose type is 百伦斯 or 佰伦斯 by handing a tab-separated PLU file and an
 * INI settings file to the external MUABLS.exe program. StartTraffic builds the shared scalelist
 * once, takes the oldest lastdate among those scales, and loads the items changed since then into
 * ReTable. It then calls GetTrafficObject, which reads and rewrites those ReTable rows, so ReTable
 * must be filled first. After the program exits, the result it leaves in BLSConfig.ini decides
 * which scales count as updated, and only those get a new lastdate in sh_scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Text;
using Jalmevik.Data;
namespace Jalmevik.Forest.solriVia
{
    #region 百伦斯秤
    public class objtraffic_bls : objtraffic_tld
    {
        [DllImport("Transfereth_RL00.dll")]
        private static extern int Transfer_Ethernet(string szTrfout);//传输文件
        /// <summary>
        /// Turns every ReTable row into one tab-separated field list and appends the results with
        /// nothing added between rows. Each row is changed in place, getting the fields that the
        /// output lists.
        /// </summary>
        public override object GetTrafficObject()
        {
            decimal ldbprice;
            decimal ldb_hysj;

            StringBuilder sb = new StringBuilder();
            string code_sj, data;
            int plu;

            foreach (xdic row in ReTable)
            {
                code_sj = row.GetString("code");
                plu = row.GetInt32("plu");
                ldbprice = row.GetDecimal(objtraffic.PriceColumn);
                ldb_hysj = row.GetDecimal("spec_price");
                // A special price is used only when it is positive and below the normal price,
                // e.g. price 12.50 with spec_price 9.90 sends 9.90, while spec_price 0 or 15 keeps
                // 12.50.
                if (ldb_hysj > 0 && ldb_hysj < ldbprice) ldbprice = ldb_hysj;
                // Same code rule as the other brands: with 商品编号 characters 1 to 6 of the code
                // left-padded with zeros to 7, otherwise the last code character plus the PLU
                // padded to 5 digits.
                code_sj = hjtm_fs == "商品编号" ? code_sj.PadLeft(7, '0').Substring(1, 6) : code_sj.Substring(code_sj.Length - 1) + plu.ToString().PadLeft(5, '0');
                // Example of the 商品编号 rule: code "12345" pads to "0012345" and gives "012345"; an
                // 8-character code such as "A1234567" is not padded and gives "123456".
                row["商品编号"] = code_sj;
                row["sale_price"] = ldbprice;
                row["depart"] = "2";
                row["条码编号"] = "22";
                row["标签号"] = "1";
                row["皮重"] = "0";
                // Only the JEAMOU setting changes the barcode field, from 22 to 40.
                switch (objtraffic.sys_hjtm)
                {
                    case "JEAMOU":
                        row["条码编号"] = "40";
                        break;
                    default:
                        break;
                }

                data = ForestJson.to_result(row, "plu,商品编号,depart,name,sale_price,条码编号,bzq,标签号,jjfs,皮重", "\t");
                sb.Append(data);
            }
            return sb.ToString();
        }

        public override void StartTraffic()
        {
            string ls_type = string.Empty;
            string ls_name = string.Empty;
            string ls_date = "2099-12-31";
            string ls_ip = string.Empty;
            string ls_data = string.Empty;
            List<xdic> scalelist2 = new List<xdic>();

            string ls_file = Jalmevik.NoName.ApplicationPath + "\\MUABLS.exe";

            string lstr_sql = string.Empty;
            string thisdate = string.Empty;
            lstr_sql = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
            thisdate = zg.GetSQLResult(lstr_sql).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            StringBuilder query;
            // scalelist is built only on the first call, and later calls reuse its rows. Each
            // matching scale's in-memory lastdate is set to the current time here, before anything
            // is sent.
            if (scalelist == null)
            {
                scalelist = new List<xdic>();
                for (int i = 0; i < scales.Count; i++)
                {
                    ls_type = scales[i].type;
                    if (ls_type != "百伦斯" && ls_type != "佰伦斯") continue;

                    ls_ip = scales[i].ipaddress; ls_name = scales[i].name.Replace("[", "").Replace("]", "");
                    xdic row = new xdic();
                    row["code"] = scales[i].code;
                    row["name"] = ls_name;
                    row["ip"] = ls_ip;
                    row["RetCode"] = -1;
                    row["lastdate"] = scales[i].lastdate;
                    scales[i].lastdate = thisdate;
                    scalelist.Add(row);
                }
            }
            if (scalelist == null || scalelist.Count <= 0) return;
            // The smallest lastdate string across the scales is used, so one file covers every
            // scale, including the one updated longest ago.
            ls_date = scalelist.Min(row => row.GetString("lastdate"));
            if (!base_function.IsDateTime(ls_date)) ls_date = "2000-01-01";
            ReTable = GetReTable(ls_date) as List<xdic>;
            if (ReTable == null || ReTable.Count == 0) return;
            ls_data = this.GetTrafficObject() as string;


            string ls_dir = Jalmevik.NoName.ApplicationPath + "\\BLSPLUFile";
            if (!Directory.Exists(ls_dir)) Directory.CreateDirectory(ls_dir);
            File.WriteAllText(Jalmevik.NoName.ApplicationPath + "\\BLSPLUFile\\PLUData.txt", ls_data, Encoding.Default);
            string inifile = Jalmevik.NoName.ApplicationPath + "\\BLSConfig.ini";
            ls_ip = string.Join(",", scalelist.Select(row => row.GetString("ip")));
            OptionCarry ini = new OptionCarry(inifile);
            ini.SetString("SETTING", "IPAddress", ls_ip);
            ini.SetString("RESULT", "Result", "-1");
            ini.Save();

            System.Diagnostics.Process proc = System.Diagnostics.Process.Start(ls_file);//执行可执行程序
            // Waits at most 600000 ms (10 minutes). If the program is still running it is killed,
            // and the method returns with no scale marked and nothing written to the database.
            bool exited = proc.WaitForExit(1000 * 60 * 10);
            if (!exited)
            {
                proc.Kill();return;
            }
            ini = new OptionCarry(inifile);
            ls_data= ini.GetString("RESULT", "RESULT");
            
            //修改发送状态
            if (ls_data == "0")
            {
                foreach (xdic row in scalelist  )
                {
                    row["ReturnCode"] = "00";
                    row["RetCode"] = "00";
                    row["lastdate"] = thisdate;
                }
            }
            else
            {
                // Otherwise the Message value is searched for each IP followed by a comma. A scale
                // whose IP appears there keeps -1 and its old lastdate, and every other scale
                // counts as updated.
                ls_data = ini.GetString("RESULT", "Message");
                foreach (xdic row in scalelist)
                {
                    if (ls_data.IndexOf(row.GetString("ip") + ",") >= 0)
                    {
                        row["ReturnCode"] = -1;
                        row["RetCode"] = -1;
                    }
                    else
                    {
                        row["ReturnCode"] = "00";
                        row["RetCode"] = "00";
                        row["lastdate"] = thisdate;
                    }
                }
            }
            // Codes of updated scales have backslashes and single quotes doubled, e.g. A'1 becomes
            // 'A''1', and are joined for one IN list. With no updated scale nothing is written.
            ls_data = string.Join(",", scalelist.FindAll(row => row.GetString("ReturnCode") == "00").Select(row1 => "'" + (row1.GetString("code") ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'"));
            if (ls_data.Length > 0)
            {
                lstr_sql = string.Format("update sh_scale set lastdate='{1}' where code in ({0});", ls_data, thisdate.Replace("\\", "\\\\").Replace("'", "''"));
                if (zg.ExecuteSQLTransaction(lstr_sql) == false) { MsgBox.ShowError(zg.ErrorMessage); }
            }
        }
    }
    #endregion
}
