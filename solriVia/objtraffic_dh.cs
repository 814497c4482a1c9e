/*
 * Sends PLU item records to scales through the native dhSendPluDefault call, which takes no
 * arguments and so gets its input from text files in the working directory. GetTrafficObject turns
 * item rows into one string of fixed-layout records, with a layout that depends on ai_type.
 * StartTraffic writes the PLU path, version and IP files and the PLU file, calls the DLL once, and
 * then marks each scale's result from Return.txt. sFunc sends a given item list in batches of
 * rowcount instead, rewriting the PLU file and calling the DLL once per batch while logging
 * progress to a StringBuilder.
 */
using g;
using Sybase.DataWindow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// rowcount, declared below, is the number of records sFunc puts into each PLU file before each
    /// DLL call.
    /// </summary>
    public class objtraffic_dh : objtraffic
    {
        /// <summary>
        /// 传输档数
        /// </summary>
        public int rowcount = 10;

        /// <summary>
        /// The entry point has no parameters and returns an int status code. Before each call,
        /// callers write everything it should send to the .ini files and the PLU file; StartTraffic
        /// and sFunc then interpret the returned code.
        /// </summary>
        [DllImport("DhScalePluNet.dll", EntryPoint = "dhSendPluDefault")]
        static extern private int dhSendPluDefault();

        public override object GetTrafficObject()
        {
            // A null argument makes the overload below fall back to ReTable.
            return GetTrafficObject(null);
        }
        /// <summary>
        /// Builds one string by appending one record per usable row, each ending in "\r\n". Any
        /// enumerable argument is used as the row source, such as a Skip/Take batch from sFunc;
        /// otherwise ReTable is used. Elements that are not xdic are skipped.
        /// </summary>
        public override object GetTrafficObject(object obj)
        {
            string plu = string.Empty;
            string name = string.Empty;
            int sort = 0;
            double price = 0;
            double hy_price = 0;
            int pz = 0;
            int plu_id = 0;
            int bzq = 0; // 保质期
            int tjq = 0;
            double weight = 0;
            int jjfs = 0;
            int gjbz = 0;
            int dzbz = 0;
            String code = string.Empty;
            System.Collections.IEnumerable btListSource = null;

            if (obj is System.Collections.IEnumerable)
            {
                btListSource = obj as System.Collections.IEnumerable;
            }
            else
            {
                btListSource = ReTable;
            }

            foreach (var dr in btListSource)
            {
                xdic shd = dr as xdic;
                if (shd == null) continue;
                name = shd.GetString("name");
                // Drops line breaks and commas so that each record stays on a single line of the
                // PLU text, and replaces apostrophes with '#'.
                name = name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                code = shd.GetString("code");
                sort = shd.GetInt32("sort");
                price = shd.GetDouble("price");
                hy_price = shd.GetDouble("spec_price");
                // The special price replaces the normal price only when it is positive and lower.
                // For example, price 12.5 with spec_price 9.9 gives 9.9, while spec_price 0 keeps
                // 12.5.
                if (hy_price > 0 && hy_price < price) price = hy_price;
                pz = shd.GetInt32("pz");
                plu_id = shd.GetInt32("plu");
                // In "商品编号" mode the code is "2" plus characters 2–7 of the item code left-padded
                // with zeros to 7. Otherwise it is "2", the last character of the
                // item code, and the plu number padded to five digits, e.g. code "1234567" with
                // plu 42 gives "2700042".
                code = (hjtm_fs == "商品编号" ? "2" + code.PadLeft(7, '0').Substring(1, 6) : "2" + code.Substring(code.Length - 1) + plu_id.ToString().PadLeft(5, '0'));
                bzq = shd.GetInt32("bzq");
                tjq = shd.GetInt32("tjq");
                weight = shd.GetDouble("gdzl");
                jjfs = shd.GetInt32("jjfs"); //分送方式，净重(00)或毛重(01)
                gjbz = shd.GetInt32("gjbz"); // 0-关闭；1开启
                dzbz = shd.GetInt32("dzbz"); // 0-关闭；1开启
                // 检查商品plu 加载正确的机器上
                if (plu_id > 9999 && iScaleType != "大华4")
                {
                    // Items with plu numbers of five or more digits are left out entirely unless
                    // iScaleType is the type tested above. Their four-digit PadLeft would not
                    // shorten them anyway.
                    continue;
                }
                // Shelf life is written as three digits, so values above 999 are replaced with 365
                // days.
                if (bzq > 999) bzq = 365;
                if (ai_type == 3) //pd775
                {
                    // Layout for ai_type 3: "1P", a four-digit plu, "A", the seven-character
                    // barcode code, then fixed-width numeric fields, and finally "##" plus the
                    // name.
                    plu += "1P";
                    plu += plu_id.ToString().PadLeft(4, '0');
                    plu += "A";
                    plu += code.Substring(0, 7);
                    // Price goes out in hundredths. For example, 12.5 becomes "1250", which is
                    // padded to "001250".
                    plu += (price * 100).ToString().PadLeft(6, '0'); // 单价
                    plu += jjfs.ToString(); // 计价方式
                    plu += "000000"; // 配方时间
                    plu += bzq.ToString().PadLeft(3, '0'); // 保质期
                    plu += "2222"; // 显示时间
                    plu += "0000000000000"; // 折扣法；金额固定价
                    plu += pz.ToString().PadLeft(5, '0');
                    plu += "00"; // 94设定标注属性；91Plu类型； 最后折扣方式 
                    plu += "00"; // 显示日期方式共（08）；92标签类别码
                    plu += "000000000000000000000000"; //从94开始判断；94：是否自动打印，95标注打印份数（303退货方式），96打印前称0重量判断，97-99数字菜码
                    // Names longer than 24 characters are cut to their first 24; shorter names are
                    // kept as they are.
                    plu += "##" + (name.Length >= 24 ? name.Substring(0, 24) : name); // 从此字符开始数据为16进制方式##
                    plu += "####\r\n";
                }
                else
                {
                    // Layout for ai_type 1 and 2. Example with plu 42, code "2700042", price 12.5,
                    // jjfs 0, bzq 7, pz 0 and ai_type 2: "0042" + "700042" + "001250" + "0" +
                    // "007" + "22" + "00000" + "0" + "A" + 18-character name + "B\r\n".
                    plu += plu_id.ToString().PadLeft(4, '0');
                    plu += code.Substring(1, 6);
                    if (ai_type == 1) // bz5
                    {
                        // ai_type 1 takes a five-digit price field, so 12.5 gives "01250". Other
                        // types use six digits.
                        plu += (price * 100).ToString().PadLeft(5, '0');
                    }
                    else
                    {
                        plu += (price * 100).ToString().PadLeft(6, '0');
                    }
                    plu += jjfs.ToString();
                    plu += bzq.ToString().PadLeft(3, '0');
                    // code always starts with "2" here, so this always appends "22".
                    plu += code.Substring(0, 1) + code.Substring(0, 1);
                    plu += pz.ToString().PadLeft(5, '0');
                    plu += "0";
                    // Pads the name with spaces and then cuts it, so the field is always exactly
                    // 18 characters.
                    plu += "A" + name.PadRight(18, ' ').Substring(0, 18);
                    plu += "B\r\n";
                }

            }
            // Returns an empty string when no row produced a record; both senders stop on that
            // result.
            return plu;
        }

        public override void StartTraffic()
        {
            string plu = string.Empty;
            string sIpAddress = string.Empty;
            int iRetCode = 0;
            string sType = string.Empty;
            string sIPList = string.Empty;

            string sScaleIpAddress = string.Empty;
            string sScaleType = string.Empty;
            string sScaleCommName = string.Empty;
            // The path for Return.txt is built from ApplicationPath, while the other .ini and PLU
            // files use paths relative to the working directory.
            OptionCarry iniFile = new OptionCarry(Jalmevik.NoName.ApplicationPath + "\\scaleaddress.ini");
            string sPort = string.Empty;
            string sLastDate = "2000-12-31";
            string sScaleTypeString = "大华" + ai_type.ToString();
            string plufilename = string.Empty;
            string sUpIP = string.Empty;
            int iCount = 0;

            //删除返回文档
            string returnfile = Jalmevik.NoName.ApplicationPath + "\\Return.txt";

            // ai_type chooses the PLU file name, and the same value goes into dhpluversion.ini and
            // dhip.ini. Any value other than 1, 2 or 3 throws before any file is touched.
            switch (ai_type)
            {
                case 1:
                    plufilename = "dhbz5.plu";
                    break;
                case 2:
                    plufilename = "dhbz6.plu";
                    break;
                case 3:
                    plufilename = "dhbz7.plu";
                    break;
                default:
                    throw new Exception("无效的大华电子称类型");
            }

            if (File.Exists("dhpluversion.ini")) File.Delete("dhpluversion.ini");
            if (File.Exists("dhplupathname.ini")) File.Delete("dhplupathname.ini");
            if (File.Exists("dhip.ini")) File.Delete("dhip.ini");
            // Return codes -12 to -14 below report these two files as empty, wrong, or pointing at
            // a missing PLU file, so both must be written before the DLL call.
            File.WriteAllText("dhplupathname.ini", "_PLU_PATH_\t" + plufilename, Encoding.Default);
            File.WriteAllText("dhpluversion.ini", "PLU_VERSION\t" + ai_type.ToString(), Encoding.Default);
            List<str_scale> rowsScale = scales.FindAll(row => row.type == iScaleType);
            // Reads the current time from the database server with MySQL date_format and strips
            // line breaks. A scale's lastdate is set to this value only when its send succeeds.
            Nowdate = zg.GetSQLResult("select date_format(now(),'%Y-%m-%d %H:%i:%s')").Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            SetScaleList(rowsScale);
            for (int i = 0; i < rowsScale.Count; i++)
            {
                sUpIP = rowsScale[i].ipaddress;
                // FindRow returns a row number above zero only when a grid row matches the IP.
                // Matching rows get status 1 here, which the result handling below replaces with 0
                // or -1.
                iCount = dw_list.FindRow(string.Format("Ipaddress='{0}'", sUpIP), 1, dw_list.RowCount);
                if (iCount > 0)
                {
                    dw_list.SetItemDouble(iCount, "status", 1);
                }
                // Each line of dhip.ini holds one target, written as IP, a tab, and ai_type.
                sIPList += sUpIP + "\t" + ai_type.ToString() + "\r\n";
            }
            File.WriteAllText("dhip.ini", sIPList, Encoding.Default);
            ReTable = GetReTable(sLastDate) as List<xdic>;
            // With no records, the method returns before Return.txt is deleted and before the DLL
            // is called, so matched grid rows keep status 1.
            if (ReTable.Count <= 0) return;
            if (File.Exists(returnfile)) File.Delete(returnfile);
            plu = GetTrafficObject() as string;
            if (plu == string.Empty) return;
            if (File.Exists(plufilename)) File.Delete(plufilename);
            File.WriteAllText(plufilename, plu, Encoding.Default);
            //调用dll直接传输
            try
            {
                iRetCode = dhSendPluDefault();
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message);
            }
            switch (iRetCode)
            {
                // Codes 0 and -6 both lead to per-scale handling from Return.txt. Any other code
                // only shows a message and leaves every status unchanged.
                case 0:
                case -6:
                    string errorlog = base_function.ReadAllFormatText("Return.txt");
                    // Sets the grid status of each scale of this type from Return.txt.
                    for (int i = 0; i < scales.Count; i++)
                    {
                        sScaleType = scales[i].type;
                        if (sScaleType != iScaleType) continue;
                        sIpAddress = scales[i].ipaddress;
                        iCount = dw_list.FindRow(string.Format("Ipaddress='{0}'", sIpAddress), 1, dw_list.RowCount);
                        if (iCount <= 0) continue;
                        // A scale counts as sent only if Return.txt contains its IP directly
                        // followed by a tab and "0". Any other entry, or no entry at all, counts
                        // as failure.
                        if (errorlog.IndexOf(sIpAddress + "\t0") >= 0)
                        {
                            scales[i].Result["ReturnCode"] = "00";
                            scales[i].Result["Message"] = "传输成功！";
                            scales[i].lastdate = Nowdate;
                            dw_list.SetItemDouble(iCount, "status", 0);
                        }
                        else
                        {
                            scales[i].Result["ReturnCode"] = "-1";
                            scales[i].Result["Message"] = "传输失败!!!";
                            dw_list.SetItemDouble(iCount, "status", -1);
                        }
                    }
                    // These scalelist items are checked against Return.txt in the same way, then
                    // copied into the str_scale with the same code. That replaces the Result
                    // dictionary the loop above filled, so a successful scale ends up with
                    // ReturnCode "OK" instead of "00".
                    foreach (var item in scalelist)
                    {
                        sIpAddress = item.GetString("ipaddress");
                        if (errorlog.IndexOf(sIpAddress + "\t0") >= 0)
                        {
                            item["ReturnCode"] = "OK";
                            item["Message"] = "传输成功！";
                            item["lastdate"] = Nowdate;
                            item["status"] = 0;
                        }
                        else
                        {
                            item["ReturnCode"] = "-1";
                            item["Message"] = "传输失败！";
                            item["status"] = -1;
                        }
                        str_scale scale = scales.Find(row => row.code == item.GetString("code"));
                        scale.Result = item;
                        // On failure, lastdate is not set on the item, so the scale gets whatever
                        // lastdate the item already held.
                        scale.lastdate = item.GetString("lastdate");
                    }
                    break;
                case -1:
                    MsgBox.ShowError("连接失败!");
                    break;
                case -2:
                    MsgBox.ShowError("通讯失败(服务器无响应，或服务器返回数据错误)");
                    break;
                case -3:
                    MsgBox.ShowError("发送失败(写发送缓冲失败)");
                    break;
                case -4:
                    MsgBox.ShowError("连接断开");
                    break;
                case -5:
                    MsgBox.ShowError("待发送数据为空");
                    break;
                case -7:
                    MsgBox.ShowError("目标IP为空");
                    break;
                case -9:
                    MsgBox.ShowError("通讯未全部成功，某IP出错，具体信息保存在return.txt中");
                    break;
                case -12:
                    MsgBox.ShowError("dhpluversion.int为空或设置错误");
                    break;
                case -13:
                    MsgBox.ShowError("dhplupathname.ini为空或设置错误");
                    break;
                case -14:
                    MsgBox.ShowError("dhplupathname.ini中读取的Plu路径不对,所指向的Plu文件不存在");
                    break;
                case -15:
                    MsgBox.ShowError("Plu文本为空或者设置错误(如:Plu版本与Plu文本内容不一致等)");
                    break;
                default:
                    MsgBox.ShowError("Plu资料下传失败!");
                    break;
            }
        }

        /// <summary>
        /// Reads "sh_tld" as the rows to send and "plufile" as the PLU file name from the xdic
        /// argument, and appends progress lines to sb1, which must be a StringBuilder. It writes
        /// none of the .ini files, so dhplupathname.ini must already name that PLU file. Always
        /// returns null.
        /// </summary>
        private object sFunc(object obj, object sb1)
        {
            string plu = string.Empty;
            xdic shxdic = obj as xdic;
            List<xdic> scalelst = shxdic["ScaleList"] as List<xdic>;
            List<xdic> btListSource = shxdic["sh_tld"] as List<xdic>;
            int rows = 0;
            int iRetCode = 0;
            String plufilename = string.Empty;
            String backstr = String.Empty, backmsg = String.Empty;
            plufilename = shxdic.GetString("plufile");

            // With 25 rows and rowcount 10, batches start at 0, 10 and 20 (sizes 10, 10 and 5) and
            // log "1 / 25", "11 / 25" and "21 / 25". At 30 the batch is empty and the loop ends. A
            // null or empty list skips the loop.
            for (rows = 0; btListSource != null && btListSource.Count > 0;)
            {
                var row = btListSource.Skip(rows).Take(rowcount);
                if (row == null || row.Count() == 0) break;

                String msg = string.Format("正在传输: {0} / {1}", rows + 1, btListSource.Count);
                (sb1 as StringBuilder).AppendLine(msg);

                if (row != null && row.Count() > 0)
                {
                    plu = GetTrafficObject(row) as string;

                    // A batch in which every row was skipped stops the whole transfer, including
                    // any later batches.
                    if (plu == string.Empty) break;

                    if (File.Exists(plufilename)) File.Delete(plufilename);
                    // Deleting Return.txt before each call keeps the result of one batch from
                    // being mixed with the next.
                    if (File.Exists("Return.txt")) File.Delete("Return.txt");
                    File.WriteAllText(plufilename, plu, Encoding.Default);

                    try
                    {
                        iRetCode = dhSendPluDefault();
                        System.Threading.Thread.Sleep(50);
                    }
                    catch (Exception ex)
                    {
                        backstr = "err";
                        backmsg = ex.Message;
                        // An exception from the call is treated as code -6, which, like every
                        // other non-zero code here, logs a failure and stops sending further
                        // batches.
                        iRetCode = -6;
                    }

                    if (iRetCode != 0)
                    {
                        msg = "传送失败！";
                        (sb1 as StringBuilder).AppendLine(msg);


                        break;
                    }
                }
                rows += rowcount;
            }
            return null;
        }


    }
}
