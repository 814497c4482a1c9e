/*
 * Sends product records to every scale of the one type handled here. StartTraffic writes each
 * matching scale's code, IP, port 3001 and name to scaleaddress.ini, with RESULT reset to -1. It
 * then loads rows changed since the earliest scale lastdate, has GetTrafficObject turn them into
 * comma-separated label lines, and saves them to hh_plu.txt. That file goes to the native
 * SendDataToScale call for all listed codes at once. Afterwards the ini is read again, and only
 * scales whose RESULT reads "0" are marked sent and get their lastdate advanced.
 */
using g;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.InteropServices;



namespace Jalmevik.Forest.solriVia
{
    public class objtraffic_hh : objtraffic
    {
        /// <summary>
        /// Native entry points; CharSet.Ansi marshals each string argument as an ANSI character
        /// pointer, and every call returns an int status.
        /// </summary>
        [DllImport("TransferScale.dll", CharSet=CharSet.Ansi)]
        public extern static int TestCallFun(int a, int b, string c);
        [DllImport("TransferScale.dll", CharSet = CharSet.Ansi)]
        public extern static int TestShowForm();
        
        [DllImport("TransferScale.dll", CharSet = CharSet.Ansi)]
        public extern static int RecvDataFromScale(int ScaleNo,int DataType,int FromNo,int ToNo,string DestFileName);
        
        [DllImport("TransferScale.dll", CharSet = CharSet.Ansi)]
        public extern static int SendDataToScale(string ScaleNoList,int DataType,string DataFileName,int DataFormat);
        
        [DllImport("TransferScale.dll", CharSet = CharSet.Ansi)]
        public extern static int DeleteDataFromScale(string ScaleNoList, int DataType, int FromNo, int ToNo);
        public override void StartTraffic()
        {
            string res = string.Empty;
            int code = 0;
            string ipaddress = string.Empty;
            string scaletype = string.Empty;
            string name = string.Empty;
            string plulist = string.Empty;
            OptionCarry ini1 = new OptionCarry(NoName.ApplicationPath + "\\scaleaddress.ini");
            string ls_nowdatetime = string.Empty;
            string ls_lastdate = "2099-12-31";
            string IpNoList = string.Empty;
            string plu_filename = string.Empty;
            int TsDataType = 0;
            int ret = 0;

            // Database time taken before the send, so rows changed while sending are picked up by
            // the next run.
            ls_nowdatetime = zg.GetString("select now()");
            SetScaleList(scales);

            foreach (g.xdic dic in scalelist)
            {
                scaletype = dic.GetString("type");
                // Scales of any other type are skipped entirely and never reach the ini or the
                // code list.
                if (scaletype != "辉宏") continue;
              
                ipaddress = dic.GetString("ipaddress");
                name = dic.GetString("name").Replace("[", "").Replace("]", "");
                // Keeps the smallest lastdate, compared as text starting from a far-future value,
                // so one query covers the scale that is furthest behind.
                if (string.Compare(dic.GetString("lastdate"), ls_lastdate) < 0) ls_lastdate = dic.GetString("lastdate");

                code = dic.GetInt32("code");
                dic["id"] = code;
                ini1.SetString(code.ToString(), "IP", ipaddress);
                ini1.SetString(code.ToString(), "PORT", "3001");
                ini1.SetString(code.ToString(), "NAME", name);
                // Resetting RESULT to -1 means a "0" left in the file by an earlier run cannot
                // mark this scale as sent.
                ini1.SetString(code.ToString(), "RESULT", "-1");
               
                IpNoList = IpNoList + code.ToString() + ",";

            }
            ini1.Save();
            // Drops the trailing comma, e.g. codes 3 and 5 build "3,5," and become "3,5".
            if (IpNoList.Length > 1) IpNoList = IpNoList.Substring(0, IpNoList.Length - 1);

            // The cast yields null when GetReTable does not return a List<xdic>, which the next
            // check treats as nothing to send.
            ReTable =  GetReTable(ls_lastdate) as List<xdic>;

            if (ReTable == null || ReTable.Count == 0) return;

            res=GetTrafficObject() as string;

            if (res == string.Empty) return;

            plu_filename = NoName.ApplicationPath + "\\hh_plu.txt";
            // WriteAllText uses Encoding.Default, the system default encoding, for the file the
            // native library reads.
            File.Delete(plu_filename);
            File.WriteAllText(plu_filename,res, Encoding.Default);

            TsDataType = 1207;
            // Data type 1207 and format 0 are passed straight through with the whole code list in
            // one call.
            ret = SendDataToScale(IpNoList, TsDataType, plu_filename, 0);

            if (ret == 0 || 1==1)
            {
                List<xdic> ScaleListHH = scalelist.FindAll(row => row.GetString("type") == "辉宏");
                // A fresh instance is built so the RESULT values are read from the file as it
                // stands after the send.
                ini1 = new OptionCarry(NoName.ApplicationPath + "\\scaleaddress.ini");

                foreach (xdic dict in ScaleListHH)
                {
                    if (ini1.GetString(dict.GetString("code"), "RESULT") == "0")
                    {
                        dict["ReturnCode"] = "OK";
                        dict["nowdate"] = ls_nowdatetime;
                        dict["message"] = "传输成功";
                        // Moving the matching scale's lastdate to the pre-send time narrows the
                        // next run's query for that scale.
                        scales.Find(scale => scale.code == dict.GetString("code")).lastdate = ls_nowdatetime;
                    }
                }
            }
        }

        public override object GetTrafficObject()
        {
            string res=string.Empty;
            string name = string.Empty;
            string hh = string.Empty;

            int plu = 0;
          
            double price=0, spec_price=0;

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < ReTable.Count; i++)
            {
                xdic dic = ReTable[i];
                plu = dic.GetInt32("plu");
                name=dic.GetString("name");
                // Strips line breaks, commas and several control characters and turns apostrophes
                // into '#', so a name cannot split a comma-separated line.
                name=name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "").Replace("\a","").Replace("\b","").Replace("\v","");
              
                hh = dic.GetString("code");
               
                // With hjtm_fs "商品编号" takes 6 characters from index 1 of code left-padded with
                // zeros to 7; otherwise last character of code plus plu padded to 5, e.g. code
                // "2001237", plu 42 gives "700042".
                hh = hjtm_fs == "商品编号" ? hh.PadLeft(7, '0').Substring(1, 6) : hh.Substring(hh.Length - 1) + plu.ToString().PadLeft(5, '0');

                price = dic.GetDouble(objtraffic.PriceColumn);
                spec_price = dic.GetDouble("spec_price");
                // A special price is used only when positive and lower, e.g. price 12.5 with
                // spec_price 9.9 gives 9.9, while spec_price 0 keeps 12.5.
                if (spec_price > 0 && spec_price < price) price = spec_price;

                dic["商品编号"] = plu;
                dic["货号"] = hh;
                dic["部门号"] = "2";
                dic["组号"] = "0";
                dic["第一品名"] = name;
                dic["第一单价"] = price;
                dic["第二单价"] = "";
                // The label number falls back to "1" when bqh is zero or negative.
                dic["第一标签号"] = (dic.GetInt32("bqh") > 0 ? dic.GetString("bqh") : "1");
                dic["第二标签号"] = "";
                dic["第三标签号"] = "";
                dic["第一图片号"] = "";
                dic["第2图片号"] = "";
                dic["第3图片号"] = "";
                dic["商品类型"] = dic["jjfs"];
                dic["固定重量"] = "0";
                dic["条码号"] = "0";
                dic["皮重号"] = "0";
                dic["计数商品单位"] = dic["unit"];
                dic["是否打印包装日期"] = "1";
                dic["包装日期类型"] = "0";
                dic["包装日期偏移量"] = "0";
                dic["包装绝对日期"] = "";
                dic["是否打印推荐日期"] = "";
                dic["保质日期类型"] = "0";
                dic["保质日期偏移量"] = dic["bzq"];
                dic["保质绝对日期"] = "";
                dic["是否打印推荐日期"] = "0";
                dic["推荐日期类型"] = "";
                dic["推荐日期偏移量"] = "";
                dic["推荐绝对日期"] = "";
                dic["附加信息号"] = "";
                dic["营养表号"] = "";
                dic["特价开始日期"] = "";
                dic["特价结束日期"] = "";
                dic["特价"] = "";
                dic["是否允许改价"] = "0";
                dic["是否打折"] = "";
                dic["是否特价"] = "";
                dic["是否打印追溯码"] = "";
                dic["计重单位"] = "0";
                dic["第二品名"] = "";
   
                // A business date within the last year switches the packing date to absolute type
                // "1" and fills it as yyyy-MM-dd; older or missing dates keep type "0".
                if (dic["busdate"] != null && dic.GetDateTime("busdate") >= DateTime.Today.AddYears(-1))
                {
                    dic["包装日期类型"] = "1";
                    dic["包装绝对日期"] = dic.GetDateTime("busdate").ToString("yyyy-MM-dd");
                }
            }

            // Only the named fields are emitted, in this order and joined by commas, so this list
            // fixes the column layout of the file sent to the scales.
            res = ForestJson.to_result(ReTable,"商品编号,货号,部门号,组号,第一品名,第一单价,第二单价,第一标签号,第二标签号,第三标签号,第一图片号,第2图片号,第3图片号,商品类型,固定重量,条码号,皮重号,计数商品单位,是否打印包装日期,包装日期类型,包装日期偏移量,包装绝对日期,是否打印推荐日期,保质日期类型,保质日期偏移量,保质绝对日期,是否打印推荐日期,推荐日期类型,推荐日期偏移量,推荐绝对日期,附加信息号,营养表号,特价开始日期,特价结束日期,特价,是否允许改价,是否打折,是否特价,是否打印追溯码,计重单位,第二品名",",");

            return res;
        }


      

    }
}
