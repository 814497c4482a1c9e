/*
 * Turns the queried goods rows into scale records and posts them in batches to each scale whose
 * type begins with "融讯". StartTraffic reads the earliest last-transfer date of the scales and
 * loads the changed rows into ReTable through GetReTable. GetTrafficObject then maps those rows to
 * records. A background thread sends rowcount records per request to each scale, while a modal
 * progress window shows the count. A scale's lastdate moves to the database time only when every
 * one of its batches is accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using g;

namespace Jalmevik.Forest.solriVia
{
    public class objtraffic_rx : objtraffic
    {

        /// <summary>
        /// 每次传多少行
        /// </summary>
        public int rowcount = 10;

        /// <summary>
        /// 将查询出来的数据，封装为对象集合
        /// </summary>
        /// <returns></returns>
        public override object GetTrafficObject()
        {
            // 代替输入单价
            decimal sgoodsprice = 0;
            string barcode = string.Empty;
            int plu = 0;
            List<xdic> goodslist = new List<xdic>();
            foreach (xdic row in this.ReTable)
            {
                xdic scaleinfo = new xdic();


                plu = row.GetInt32("plu");
                
                barcode = row.GetString("code");

                if (hjtm_fs == "商品编号")
                {
                    // Characters 1 to 6 of "code" left-padded with zeros to seven characters.
                    barcode = barcode.PadLeft(7, '0').Substring(1, 6);
                }

                else
                {
                    // For example, code "2001" with plu 42 gives "1" + "00042" = "100042".
                    barcode = barcode.Substring(barcode.Length - 1) + plu.ToString().PadLeft(5, '0');
                }

                scaleinfo["barcode"] = barcode;
                scaleinfo["sGoodsId"] = (row.GetString("plu")).PadLeft(5, '0');

                scaleinfo["name"] = row["name"];
                // A jjfs of zero gives goods type "3"; any other value gives "1".
                scaleinfo["goodsType"] = row.GetDecimal("jjfs") == 0 ? "3" : "1";
                scaleinfo["sGoodsUnit"] = row["unit"];


                sgoodsprice = row.GetDecimal("spec_price");
                // The special price is used only when it is above zero and below the normal price.
                // For example, spec_price 8.5 against price 10 gives "8.50". Otherwise the price
                // field is passed through as read.
                if (sgoodsprice > 0 && sgoodsprice < row.GetDecimal("price"))
                    scaleinfo["price"] = sgoodsprice.ToString("0.00");
                else
                    scaleinfo["price"] = row.GetString("price");
                scaleinfo["nX"] = 1000d;
                scaleinfo["sExpirationDate"] = "0";
                scaleinfo["sProductionDate"] = "2021-03-10";
                scaleinfo["sManufacturer"] = "示例制造商";
                goodslist.Add(scaleinfo);
            }

            return goodslist;
        }

        /// <summary>
        /// 传输方式
        /// </summary>
        public override void StartTraffic()
        {
            string ls_result = string.Empty;
            string ls_ip = string.Empty;
            string lastdate = "2099-12-31";
            string ls_url = string.Empty;
            int li_index = 0;
            xdic ld_info = new xdic();

            List<str_scale> rx_scales = scales.FindAll(row => row.type.StartsWith("融讯"));
            if (rx_scales == null || rx_scales.Count <= 0)
                return;

            // Newlines are stripped from the database time, which is read before the query and
            // later becomes the lastdate of each scale that succeeds.
            Nowdate = zg.GetSQLResult("select date_format(now(),'%Y-%m-%d %H:%i:%s')").Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            // The minimum is taken over all scales, not only the ones in rx_scales, so the scale
            // with the oldest date decides how far back rows are read.
            lastdate = scales.Min(row => row.lastdate);
            // 查询数据
            if (!base_function.IsDateTime(lastdate))
                lastdate = "2000-01-01";
            ReTable = GetReTable(lastdate) as List<xdic>;
            if (ReTable == null || ReTable.Count == 0) return;

            List<xdic> obj_list = GetTrafficObject() as List<xdic>;
            if (obj_list == null || obj_list.Count <= 0)
                return;

            // 商品过多时传输较慢，改成在新线程里传输，并显示传输行数
            Thread ll_thread = new Thread(delegate()
            {
                // 开始传输商品数据
                foreach (str_scale row in rx_scales)
                {
                    ls_ip = row.ipaddress;
                    li_index = 0;
                    bool lb_failed = false;

                    // Each scale is addressed on port 11071 at /plu/send.
                    ls_url = "http://" + ls_ip + ":11071/plu/send";

                    while (obj_list != null && obj_list.Count > 0)
                    {
                        // With rowcount 10 and 25 records, indexes 0, 10 and 20 give batches of
                        // 10, 10 and 5, with progress "10 / 25", "20 / 25" and "25 / 25". The
                        // empty batch at index 30 ends the loop.
                        IEnumerable<xdic> send_obj = obj_list.Skip(li_index).Take(rowcount);
                        if (send_obj == null || send_obj.Count() == 0) break;

                        // 调用接口
                        if (send_obj != null && send_obj.Count() > 0)
                        {
                            ld_info["Result"] = (li_index + send_obj.Count()).ToString() + " / " + obj_list.Count.ToString();
                            try
                            {
                                xdic dict = new xdic(new object[] { "plulist", send_obj });
                                string body = global::g.xjson.to_string(dict);
                                ls_result = n_httpobject.GetWebMethodResult(ls_url, "POST", null, body);
                                // Only an answer with code 0 means the scale took the batch.
                                if ((global::g.xjson.to_object(ls_result) as xdic)?.GetString("code") != "0") throw new Exception(ls_result);

                                li_index += rowcount;

                                Thread.Sleep(100);
                            }
                            catch (Exception ex)
                            {
                                // A failure records the message and stops this scale only; the
                                // remaining scales still get the full list from index 0.
                                row.Result["returncode"] = "err";
                                row.Result["Message"] = ex.Message;
                                lb_failed = true;
                                break;
                            }
                            ld_info["Result"] = row.Result["Message"];

                        }
                    }

                    if (!lb_failed)
                    {
                        row.Result["ReturnCode"] = "00";
                        row.Result["Message"] = "传输成功！";
                        row.lastdate = base.Nowdate;
                    }
                    li_index = 0;
                }
            });
            // The thread writes its progress into ld_info. That same ld_info, with the thread
            // stored under "Process", reaches the dialog through its Tag.
            ll_thread.IsBackground = true;
            ll_thread.Start();
            ld_info["Process"] = ll_thread;
            //显示传输日志窗口
            Form w_progress = new w_text_progress();
            w_progress.Tag = ld_info;
            
            // ShowDialog blocks StartTraffic until the window is closed.
            w_progress.ShowDialog();
        }
    }
}
