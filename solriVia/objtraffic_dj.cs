/*
 * Rewrites each row of ReTable in place with the fields the scale import needs, then joins the
 * ExportColumn columns into a header line followed by tab-separated rows. GetTrafficForm
 * separately collects up to four ingredient entries per product from cForm and returns them as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// 顶尖秤的公共部分: 商品按 ExportColumn 的列序导出为带表头的制表符分隔文本，配料导出为说明文件
    /// </summary>
    public class objtraffic_dj : objtraffic
    {
        /// <summary>
        /// 导出的列及其顺序
        /// </summary>
        public string ExportColumn = "ID,ItemCode,Name1,Price,UnitID,Label1ID,ValidDate,TareValue";

        public override object GetTrafficObject()
        {
            decimal ldb_price, ldb_spec;
            string ls_code;
            int li_plu;

            foreach (xdic row in ReTable)
            {
                ls_code = row.GetString("code");
                li_plu = row.GetInt32("plu");
                ldb_price = row.GetDecimal(objtraffic.PriceColumn);
                ldb_spec = row.GetDecimal("spec_price");
                // The special price is used only when it is positive and lower than the normal
                // price. For example, price 12.50 with spec 9.90 gives 9.90, while spec 0 or 15.00
                // keeps 12.50.
                if (ldb_spec > 0 && ldb_spec < ldb_price) ldb_price = ldb_spec;
                row["ID"] = li_plu;
                // For the product-number mode, code "12345" is padded to "0012345" and
                // Substring(1, 6) gives "012345". Otherwise the last character of the code is
                // followed by the PLU padded to five digits: code "A123" with plu 42 gives
                // "300042".
                row["ItemCode"] = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : ls_code.Substring(ls_code.Length - 1) + li_plu.ToString().PadLeft(5, '0');
                // Tabs and line breaks are stripped from the name so that it cannot split a
                // tab-separated row.
                row["Name1"] = row.GetString("name").Replace("\t", "").Replace("\r", "").Replace("\n", "");
                row["Price"] = ldb_price.ToString("0.00");
                // 计价方式 0 is by weight (unit 4, kg), anything else by count (unit 10).
                row["UnitID"] = row.GetInt32("jjfs") == 0 ? 4 : 10;
                row["Label1ID"] = row.GetInt32("bqh");
                row["ValidDate"] = row.GetInt32("bzq");
                row["TareValue"] = row.GetInt32("pz");
            }
            // An empty table gives an empty string with no header line either.
            if (ReTable.Count == 0) return string.Empty;
            return ExportColumn.Replace(",", "\t") + "\r\n" + ForestJson.to_result(ReTable, ExportColumn, "\t");
        }

        /// <summary>
        /// 配料: 每个商品的前 4 项配料，按 no 排序，index 为 1 到 4，返回 JSON 数组；没有配料时为空串
        /// </summary>
        public override object GetTrafficForm()
        {
            List<xdic> list = new List<xdic>();
            if (cForm == null) return string.Empty;
            foreach (xdic row in ReTable)
            {
                int li_index = 1;
                // Only entries with a non-empty message that match this row's code are taken,
                // ordered by no; li_index restarts at 1 for each product.
                foreach (xdic acc in cForm.FindAll(acc => acc.GetString("code") == row.GetString("code") && acc.GetString("message") != string.Empty).OrderBy(acc => acc.GetInt32("no")).Take(4))
                    list.Add(new xdic { { "index", li_index++ }, { "PLUID", row.GetInt32("plu") }, { "Value", acc.GetString("item") + ":" + acc.GetString("message").Replace("\t", " ") } });
            }
            // Tabs in messages were turned into spaces above; an empty list yields an empty string
            // rather than "[]".
            return list.Count == 0 ? string.Empty : xjson.to_string(list);
        }
    }
}
