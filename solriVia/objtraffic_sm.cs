/*
 * Sends item data to scales of two model types. It writes a PLU file per scale and a batch file of
 * command lines that run a command named digicon. StartTraffic builds the shared scalelist once,
 * loads each scale's changed rows into ReTable and formats them with GetTrafficObject. Scales that
 * got a file are handed to a w_djform dialog. After the dialog closes, the log in the digicon
 * folder is searched for each scale's address followed by " Successfully", which sets the scale's
 * result and moves its lastdate to the database time read at the start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.IO;

using Jalmevik.Data;

namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// Base for objtraffic_sm110 and objtraffic_sm120, which add nothing, so both model types share
    /// this formatting and sending.
    /// </summary>
    public class objtraffic_sm : objtraffic
    {
       
        /// <summary>获取电子秤数据格式 </summary>
        public override object GetTrafficObject()
        {
            string ls_syspc = string.Empty;
            string ls_name = string.Empty;
            int li_syssort = 0;
            double lm_price = 0;
            double lm_specprice = 0;
            string ls_bcode = string.Empty;

            int li_pz = 0;
            int li_pno = 0;
            int li_bzq = 0;
            int li_tjq = 0;
            double lm_aprice = 0;
            int li_jjfs = 0;
            int li_dzbz = 0;
            int li_gjbz = 0;
            int li_bqh = 0;

            string ls_jx = string.Empty;

            StringBuilder lst_sb = new System.Text.StringBuilder();
            for (int i = 0; i < ReTable.Count; i++)
            {
                ls_name = ReTable[i].GetString("name");
                // Commas and line breaks are removed from the name because they would split the
                // field or the line.
                ls_name = ls_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                // Names of 10 characters or more are cut through base_function.GetChineseSubstring with a limit
                // of 18.
                if (ls_name.Length >= 10)
                    ls_name = base_function.GetChineseSubstring(ls_name, 18);
                ls_bcode = ReTable[i].GetString("code");
                li_syssort = ReTable[i].GetInt32("sort");
                lm_price = ReTable[i].GetDouble(PriceColumn);
                lm_specprice = ReTable[i].GetDouble("spec_price");
                // A positive spec_price below the PriceColumn price wins: 8.00 replaces 10.00, but
                // a spec_price of 0 or 12.00 leaves 10.00.
                if (lm_specprice > 0 && lm_specprice < lm_price) lm_price = lm_specprice;
                li_pz = ReTable[i].GetInt32("pz");
                li_pno = ReTable[i].GetInt32("plu");
                // By product code, the barcode is characters 1 to 6 of the code left-padded with
                // zeros to 7. Otherwise it is the last character of the code
                // followed by the PLU padded to five digits: code "2301", PLU 42 gives "100042".
                ls_bcode = hjtm_fs == "商品编号" ? ls_bcode.PadLeft(7, '0').Substring(1, 6) : ls_bcode.Substring(ls_bcode.Length - 1) + li_pno.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                lm_aprice = ReTable[i].GetDouble("gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                li_bqh = ReTable[i].GetInt32("bqh");
                ls_jx = ReTable[i].GetString("producer");

                ls_syspc = li_pno.ToString() + ",";
                ls_syspc = ls_syspc + ls_bcode + ",";
                ls_syspc = ls_syspc + ls_name + ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                // Price is written with two decimals, so 3.5 becomes "3.50".
                ls_syspc = ls_syspc + lm_price.ToString("0.00") + ",";	//单价
                ls_syspc = ls_syspc + li_jjfs.ToString() + ",";	//计价方式
                ls_syspc += "2," + "6,";
                ls_syspc += "5,";//给定效期
                ls_syspc = ls_syspc + li_bzq.ToString() + ",";	//保质期
                ls_syspc += "0,";
                // The label number has a floor of 17: bqh 12 or 0 writes 17, and bqh 20 writes 20.
                ls_syspc = ls_syspc + (li_bqh >= 17 ? li_bqh.ToString() : "17") + ",";	//标签号
                ls_syspc += "181,";	//班次信息
                // The producer field is empty when there is no producer; otherwise the producer is
                // written after the 产地: label.
                ls_syspc = ls_syspc + (ls_jx == string.Empty ? "" : "产地:" + ls_jx) + ",";
                // Twelve empty fields follow the producer before gjbz closes the line.
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += ",";
                ls_syspc += li_gjbz.ToString();
                ls_syspc += "\r\n";
                lst_sb.Append(ls_syspc);
            }
            return lst_sb.ToString();
        }
        /// <summary>
        /// Runs one send cycle. It blocks on the modal dialog, so results are known only after that
        /// dialog is closed.
        /// </summary>
        public override void StartTraffic()
        {
            String ls_type = String.Empty;
            String ls_name = String.Empty;
            String ls_lastdate = "2099-12-31";
            string ls_ipaddr = string.Empty;
            string ls_startdll = string.Empty;

            string ls_PluFile = NoName.ApplicationPath + "\\sm_plu.txt";
            List<g.xdic> str_retcode = new List<g.xdic>();
            string ls_sql = string.Empty;
            string ls_rsdate = string.Empty;

            StringBuilder stb_sh = new StringBuilder();
            string reStr = string.Empty;
            string insStr = string.Empty;
            string filepath = string.Empty;
            Process proc = new Process();
            
            ls_sql = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
            // The database time is read once, before any data is loaded, and is the value a
            // successful scale's lastdate takes.
            ls_rsdate = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

            // The scale list is built only on the first call. Each scale's lastdate is saved into
            // the item and cleared; only a success in the log below moves it to the database time.
            if (scalelist == null)
            {
                scalelist = new List<g.xdic>();
                for (int i = 0; i < scales.Count; i++)
                {
                    ls_type = scales[i].type;
                    // Only the two accepted model type strings are listed. The type is stored in
                    // the item because the command line differs between the two models.
                    if (ls_type != "寺冈SM110" && ls_type != "寺冈SM120") continue;
                    
                    ls_ipaddr = scales[i].ipaddress;
                    ls_name = scales[i].name.Replace("[", "").Replace("]", "");

                    g.xdic li_item = new g.xdic();
                    li_item["code"] = scales[i].code;
                    li_item["name"] = ls_name;
                    li_item["ip"] = ls_ipaddr;
                    li_item["PluFile"] = ls_PluFile;
                    li_item["RetCode"] = -1;
                    li_item["lastdate"] = scales[i].lastdate;
                    li_item["type"] = ls_type;
                    scales[i].lastdate = string.Empty;
                    scalelist.Add(li_item);
                }
            }
            if (scalelist == null || scalelist.Count <= 0) return;
            foreach (g.xdic li_item in scalelist)
            {
                ls_lastdate = ForestJson.GetItem(li_item, "lastdate");
                // ReTable is reloaded per scale from the lastdate kept in its item. That value is
                // never changed here, so later calls reuse the date from the first call.
                ReTable = GetReTable(ls_lastdate) as List<g.xdic>;
                if (ReTable == null || ReTable.Count == 0)
                {
                    li_item["PluFile"] = string.Empty;
                    continue;
                }
                insStr = GetTrafficObject() as string;
                // Output shorter than 10 characters is treated as nothing to send. The empty
                // PluFile then keeps the scale out of the dialog list.
                if (insStr.Length < 10)
                {
                    li_item["PluFile"] = string.Empty;
                    continue;
                }
                
                // The data folder is created on demand before the first file is written into it.
                filepath = NoName.ApplicationPath + "\\digicon\\data";
                if (!Directory.Exists(filepath))
                    Directory.CreateDirectory(filepath);

                // The scale code is the file extension, keeping one file per scale.
                ls_PluFile = NoName.ApplicationPath + "\\digicon\\data\\\\sm_plu." + ForestJson.GetItem(li_item, "code");
                li_item["PluFile"] = ls_PluFile;
                File.Delete(ls_PluFile);
                File.WriteAllText(ls_PluFile, insStr, Encoding.Default);

                filepath = NoName.ApplicationPath + "\\";
                // The first model type adds :sm110 after the address, and the other passes the
                // address alone. Both name the same PLU file and plu_template.json.
                if (li_item.GetString("type") == "寺冈SM110")
                {
                    filepath = string.Format("digicon -P -s {0}:sm110 -i \"{1}\" -m plu_template.json", li_item.GetString("ip"), ls_PluFile);
                }
                else if (li_item.GetString("type") == "寺冈SM120")
                {
                    filepath = string.Format("digicon -P -s {0} -i \"{1}\" -m plu_template.json", li_item.GetString("ip"), ls_PluFile);
                }
                stb_sh.AppendLine(filepath);
            }
            // sm.bat is rewritten on every call with one command line per scale that has data. It
            // is empty when no scale has any.
            filepath = NoName.ApplicationPath + "\\digicon\\sm.bat";
            File.WriteAllText(filepath, stb_sh.ToString(), Encoding.Default);

            // Only scales whose PluFile was kept are passed to the dialog and checked afterwards.
            List<xdic> li_arrdic = scalelist.FindAll(delegate(xdic row)
            {
                return row.GetString("PluFile") != string.Empty;
            });
            if (li_arrdic != null && li_arrdic.Count > 0)
            {
                filepath = NoName.ApplicationPath + "\\digicon\\digicon_detail.log";
                // The old log is removed first, so only output written while the dialog was open
                // can mark a scale as sent.
                if (File.Exists(filepath)) File.Delete(filepath);
                w_djform win = new w_djform();
                // The dialog receives the scale list through Tag, and ShowDialog does not return
                // until the dialog is closed.
                win.Tag = li_arrdic;
                win.ShowDialog();

                // If no log exists after the dialog, no scale's result or lastdate is changed.
                if (File.Exists(filepath))
                {
                    string rcon = base_function.ReadAllFormatText(filepath);
                    reStr = string.Empty;
                    foreach (str_scale li_scale in scales)
                    {
                        string ls_stmp = li_scale.ipaddress + " Successfully";
                        // A match at position 0 of the log is not counted. Only the scales sent
                        // to in the dialog are checked.
                        if (!li_arrdic.Exists(row => row.GetString("code") == li_scale.code)) continue;
                        if (rcon.IndexOf(ls_stmp) > 0)
                        {
                            li_scale.Result["retmsg"] = "传送成功!";
                            li_scale.Result["returncode"] = "01";
                            li_scale.Result["Message"] = "传送成功!";
                            li_scale.lastdate = ls_rsdate;
                            // This "00" overwrites the "01" set above, so a successful scale ends
                            // with "00".
                            li_scale.Result["returncode"] = "00";
                        }
                        else
                        {
                            // A failed scale keeps its current lastdate.
                            li_scale.Result["returncode"] = "false";
                            li_scale.Result["Message"] = "传送失败:no error";
                        }
                    }
                }
            }
        }
    }
}
