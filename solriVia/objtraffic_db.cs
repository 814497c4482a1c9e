/*
 * Sends item data to scales whose type is 迪宝 through the native DataSend2 call in Dibalscop.dll,
 * after writing two files in the application folder. StartTraffic rewrites dibalscopScales.ini
 * with one numbered section per such scale and loads the items changed since the oldest of their
 * lastdate values into ReTable. GetTrafficObject then turns ReTable into comma-separated lines
 * that are saved as dibalscopItems.txt. Each scale has its own log file. After the call, a scale
 * counts as updated unless its log contains a socket failure message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Ports;
using Jalmevik.Data;
namespace Jalmevik.Forest.solriVia
{
    #region Dibal
    public class objtraffic_db : objtraffic
    {
        [DllImport("Dibalscop.dll")]
        private static extern string DataSend();//传输文件
        [DllImport("Dibalscop.dll")]
        private static extern string DataSend2();//传输文件
        /// <summary>
        /// Builds one CRLF-terminated line of twelve comma-separated fields per ReTable row. An
        /// empty ReTable gives an empty string.
        /// </summary>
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
            #region Dibal
            for (int i = 0; i < ReTable.Count; i++)
            {
                // Line breaks and commas are removed from the name and single quotes become #,
                // since a comma or line break would shift the fields of the line.
                lstr_name = ReTable[i].GetString("name"); lstr_name = lstr_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", ""); ;
                ls_code = ReTable[i].GetString("code");
                li_sort = ReTable[i].GetInt32("sort");
                ldb_price = DictionaryExtensions.GetDouble(ReTable[i], "price");
                ldb_hysj = DictionaryExtensions.GetDouble(ReTable[i], "spec_price");
                // A positive spec_price below price replaces it.
                if (ldb_hysj > 0 && ldb_hysj < ldb_price) ldb_price = ldb_hysj;
                li_pz = ReTable[i].GetInt32("pz");
                li_plu = ReTable[i].GetInt32("plu");
                // With 商品编号, code "98" pads to "0000098" and gives "000098".
                lstr_plu = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : ls_code.Substring(ls_code.Length - 1) + li_plu.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                ldb_gdzl = DictionaryExtensions.GetDouble(ReTable[i], "gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");

                ls_data += li_plu.ToString() + ",";
                ls_data += "000,";
                // The price is written with two decimals, e.g. 7.5 becomes 7.50.
                ls_data += ldb_price.ToString("0.00") + ",";
                ls_data += lstr_name + ",";
                ls_data += li_jjfs.ToString() + ",";
                ls_data += "0,";
                ls_data += li_bzq.ToString() + ",";
                ls_data += "0,";
                ls_data += lstr_plu + ",";
                ls_data += "0,";
                ls_data += "0,";
                ls_data += "0\r\n";
            }
            #endregion
            return ls_data;
        }
        public override void StartTraffic()
        {
            string ls_type = string.Empty;
            string ls_data = string.Empty;
            string ls_ip = string.Empty;
            string ls_name = string.Empty;
            string ls_file = string.Empty;
            string ls_date = "2099-12-31";
            string ls_filename = "dibalscopItems.txt";
            int i = 0;

            string inifile = Jalmevik.NoName.ApplicationPath + "\\dibalscopScales.ini";

            ls_file = Jalmevik.NoName.ApplicationPath + "\\dblogs\\";
            if (!Directory.Exists(ls_file)) Directory.CreateDirectory(ls_file);

            //defaultini 设置
            if (File.Exists(inifile)) File.Delete(inifile);
            // The INI file was deleted just above, so sections from scales no longer in the list
            // do not remain.
            OptionCarry defaultini = new OptionCarry(inifile);
            var alist = scales.FindAll(row => row.type == "迪宝");
            // The scales count is the number of 迪宝 scales, which equals the number of sections the
            // loop below writes.
            i = alist.Count;
            defaultini.SetString("CONFIG", "scales", i.ToString());
            defaultini.SetString("CONFIG", "showWindow", "1");
            defaultini.SetString("CONFIG", "closeTime", "2");
            i = 0;
            for (int x = 0; x < scales.Count; x++)
            {
                ls_type = scales[x].type;
                if (ls_type != "迪宝") continue;

                ls_ip = scales[x].ipaddress; ls_name = scales[x].name.Replace("[", "").Replace("]", "");
                // The earliest lastdate among these scales, compared as strings and starting from
                // 2099-12-31, decides which changes are loaded. With no 迪宝 scale it stays
                // 2099-12-31.
                if (string.Compare(scales[x].lastdate, ls_date) < 0) ls_date = scales[x].lastdate;
                i = i + 1;
                // Sections are numbered in list order from 1 and padded to two digits, e.g. the
                // third scale is scale03 with MasterAddress 3 and log dblogs\scale03.log.
                ls_name = "scale" + i.ToString().PadLeft(2, '0');
                scales[x].LogFile = Jalmevik.NoName.ApplicationPath + "\\dblogs\\scale" + i.ToString().PadLeft(2, '0') + ".log";
                // An old log is deleted so that the check after sending reads only this run's
                // output.
                if (File.Exists(scales[x].LogFile)) File.Delete(scales[x].LogFile);
                defaultini.SetString(ls_name, "MasterAddress", i.ToString());
                defaultini.SetString(ls_name, "IpAddress", ls_ip);
                defaultini.SetString(ls_name, "TxPort", "3001");
                defaultini.SetString(ls_name, "RxPort", "3000");
                defaultini.SetString(ls_name, "Model", "GAMMA500");
                defaultini.SetString(ls_name, "Display", "ALPHANUMERIC");
                defaultini.SetString(ls_name, "Sections", "0");
                defaultini.SetString(ls_name, "Group", "50");
                defaultini.SetString(ls_name, "logsPath", scales[x].LogFile);
            }
            // The INI file is saved as Unicode before the native call runs.
            defaultini.Save(System.Text.Encoding.Unicode, false);
            ReTable = GetReTable(ls_date) as List<xdic>;
            if (ReTable == null || ReTable.Count == 0)
            {
                return;
            }
            ls_data = this.GetTrafficObject() as string;
            if (ls_data == string.Empty)
            {
                return;
            }
            File.Delete(Jalmevik.NoName.ApplicationPath + "\\dibalscopItems.txt");
            File.WriteAllText(Jalmevik.NoName.ApplicationPath + "\\dibalscopItems.txt", ls_data, System.Text.Encoding.Unicode);
            ls_data = DataSend2();
            // The database time taken after the call becomes the new lastdate; only CRLF and LF
            // are stripped from it.
            string thisdate = zg.GetSQLResult("select now()").Replace("\r\n", "").Replace("\n", "");
            foreach (var row in scales)
            {
                ls_type = row.type;
                if (ls_type != "迪宝") continue;
                ls_data = base_function.ReadAllFormatText(row.LogFile);
                // A scale whose log lacks the "Client socket couldn't find" text is marked updated
                // with returncode "00". Otherwise its lastdate and Result are left as they were.
                if (ls_data.IndexOf("Client socket couldn't find") < 0)
                {
                    row.lastdate = thisdate;
                    row.Result["returncode"] = "00";
                }
            }
            System.Threading.Thread.Sleep(2000);
        }
    }
    #endregion
}
