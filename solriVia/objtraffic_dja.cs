/*
 * Sends item data to scales whose type is 顶尖 by writing one tab-separated PLU file per scale and
 * passing the list of scales to the w_djform dialog. StartTraffic builds the shared scalelist
 * once. For each scale it then loads the items changed since that scale's own lastdate into
 * ReTable and calls GetTrafficObject, which reads ReTable, so the two must run in that order for
 * each scale. The dialog receives scalelist through its Tag. After it closes, each scale whose
 * RetCode reads "0" has its lastdate set in sh_scale and in its row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using Jalmevik.Data;
namespace Jalmevik.Forest.solriVia
{
    #region 西洋秤
    public class objtraffic_dja : objtraffic
    {
        /// <summary>
        /// Returns a header line of column names followed by one line per ReTable row, each row
        /// preceded by CRLF. With an empty ReTable only the header is returned.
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
            ls_data = @"ID,ItemCode,DepartmentID,GroupID,Name1,Name2,Name3,Price,UnitID,BarcodeType1,BarcodeType2,Label1ID,Label2ID,ProducedDate,FreshnessDate,ValidDate,PackageType,PackageWeight,PackagePrice,PackageRange,PackageDays,PackageHours,Text1ID,Text2ID,Text3ID,Text4ID,Text5ID,Text6ID,Text7ID,Text8ID,DiscountID,DiscountRate,HalfDiscount,QuarterDiscount,TareID,TareValue,IceID,ICEValue,OriginID,TraceabilityID,LimitPrice,Tax1,Tax2,Tax3,Tax4,Flag1,Flag2,Flag3,ProducedDateRule,FreshnessDateFrom,ValidDateFrom,PackageDateFrom,SpeedCode,Position1,SalesCategory,DiscountBeginTime,DiscountEndTime,DiscountPrice,DiscountFlag";
            // Commas in the header become tabs and one tab is appended, so "ID,ItemCode" would
            // become "ID\tItemCode\t".
            ls_data = ls_data.Replace(",", "\t") + "\t";
            for (int i = 0; i < ReTable.Count; i++)
            {
                // Besides line breaks and commas, spaces are also removed from the name here, and
                // single quotes become #.
                lstr_name = ReTable[i].GetString("name"); lstr_name = lstr_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "").Replace(" ", ""); ;
                ls_code = ReTable[i].GetString("code");
                li_sort = ReTable[i].GetInt32("sort");
                ldb_price = DictionaryExtensions.GetDouble(ReTable[i], "price");
                ldb_hysj = DictionaryExtensions.GetDouble(ReTable[i], "spec_price");
                // A positive spec_price below price replaces it.
                if (ldb_hysj > 0 && ldb_hysj < ldb_price) ldb_price = ldb_hysj;
                li_pz = ReTable[i].GetInt32("pz");
                li_plu = ReTable[i].GetInt32("plu");
                lstr_plu = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : (li_plu.ToString() ?? "").PadLeft(5, '0');
                // This assignment replaces the one above it. With 商品编号 it takes characters 1 to 6
                // of the code left-padded with zeros to 7; otherwise it takes the
                // last character of the code plus the PLU padded to 5 digits, e.g. code "A1234567"
                // with plu 12 gives "700012". There an empty code throws.
                lstr_plu = hjtm_fs == "商品编号" ? ls_code.PadLeft(7, '0').Substring(1, 6) : ls_code.Substring(ls_code.Length - 1) + li_plu.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                ldb_gdzl = DictionaryExtensions.GetDouble(ReTable[i], "gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                // Every header column first gets a default value, with keys assigned in the
                // header's order; the item's own values then overwrite some of them.
                var row = new xdic();
                row["ID"] = "950001";
                row["ItemCode"] = "950001";
                row["DepartmentID"] = "2";
                row["GroupID"] = "1";
                row["Name1"] = "apple";
                row["Name2"] = "";
                row["Name3"] = "";
                row["Price"] = "0";
                row["UnitID"] = "4";
                row["BarcodeType1"] = "22";
                row["BarcodeType2"] = "0";
                row["Label1ID"] = "1";
                row["Label2ID"] = "0";
                // ProducedDate is the time the file is built, not a value from the item.
                row["ProducedDate"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                row["FreshnessDate"] = "0";
                row["ValidDate"] = "0";
                row["PackageType"] = "0";
                row["PackageWeight"] = "0";
                row["PackagePrice"] = "0";
                row["PackageRange"] = "0";
                row["PackageDays"] = "0";
                row["PackageHours"] = "0";
                row["Text1ID"] = "0";
                row["Text2ID"] = "0";
                row["Text3ID"] = "0";
                row["Text4ID"] = "0";
                row["Text5ID"] = "0";
                row["Text6ID"] = "0";
                row["Text7ID"] = "0";
                row["Text8ID"] = "0";
                row["DiscountID"] = "0";
                row["DiscountRate"] = "0";
                row["HalfDiscount"] = "0";
                row["QuarterDiscount"] = "0";
                row["TareID"] = "0";
                row["TareValue"] = "0";
                row["IceID"] = "0";
                row["ICEValue"] = "0";
                row["OriginID"] = "0";
                row["TraceabilityID"] = "1";
                row["LimitPrice"] = "0";
                row["Tax1"] = "0";
                row["Tax2"] = "0";
                row["Tax3"] = "0";
                row["Tax4"] = "0";
                row["Flag1"] = "60";
                row["Flag2"] = "0";
                row["Flag3"] = "0";
                row["ProducedDateRule"] = "0";
                row["FreshnessDateFrom"] = "0";
                row["ValidDateFrom"] = "0";
                row["PackageDateFrom"] = "0";
                row["SpeedCode"] = "";
                row["Position1"] = "0";
                row["SalesCategory"] = "";
                row["DiscountBeginTime"] = "1899/12/30";
                row["DiscountEndTime"] = "1899/12/30";
                row["DiscountPrice"] = "0";
                row["DiscountFlag"] = "0";

                // From here the item's values replace the defaults, e.g. plu 12, price 9.9 and
                // jjfs 0 give ID 12, Price 9.9 and UnitID 4.
                row["ID"] = li_plu;
                row["ItemCode"] = lstr_plu;
                row["DepartmentID"] = 2;
                row["GroupID"] = 1;
                row["Name1"] = lstr_name;
                row["Price"] = ldb_price;
                // UnitID is 4 only when jjfs is 0; any other jjfs gives 10.
                row["UnitID"] = li_jjfs == 0 ? 4 : 10;
                row["BarcodeType1"] = 22;
                // ValidDate takes bzq, and the other columns keep their defaults.
                row["ValidDate"] = li_bzq;

                ls_data += "\r\n" + ForestJson.to_result(row, "ALL", "\t");
            }
            return ls_data;
        }
        public override void StartTraffic()
        {
            string ls_type = string.Empty;
            string ls_name = string.Empty;
            string ls_date = "2099-12-31";
            string ls_ip = string.Empty;
            string ls_data = string.Empty;
            // This default path is stored in PluFile for each new row and is replaced per scale
            // below.
            string ls_file = Jalmevik.NoName.ApplicationPath + "\\dj_plu.txt";
            List<xdic> scalelist2 = new List<xdic>();
            string lstr_sql = string.Empty;
            string thisdate = string.Empty;
            lstr_sql = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
            // The timestamp comes from the database as yyyy-MM-dd HH:mm:ss with line breaks
            // removed.
            thisdate = zg.GetSQLResult(lstr_sql).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            // scalelist is built only on the first call; later calls reuse its rows, including
            // lastdate values set by earlier successes.
            if (scalelist == null)
            {
                scalelist = new List<xdic>();
                for (int i = 0; i < scales.Count; i++)
                {
                    ls_type = scales[i].type;
                    if (ls_type != "顶尖") continue;
                    ls_ip = scales[i].ipaddress; ls_name = scales[i].name.Replace("[", "").Replace("]", "");
                    xdic row = new xdic();
                    row["code"] = scales[i].code;
                    row["name"] = ls_name;
                    row["ip"] = ls_ip;
                    row["PluFile"] = ls_file;
                    row["RetCode"] = -1;
                    row["lastdate"] = scales[i].lastdate;
                    // The in-memory lastdate is cleared, so the caller writes none; the row keeps
                    // the old date that decides which items are sent, and only a success below
                    // moves the scale's date forward.
                    scales[i].lastdate = string.Empty;
                    scalelist.Add(row);
                }
            }
            // With no 顶尖 scale nothing is sent and no dialog opens.
            if (scalelist == null || scalelist.Count <= 0) return;

            foreach (xdic row in scalelist)
            {
                // Each scale gets only the items changed since its own last successful update.
                // A result from an earlier call does not count for this one.
                row["RetCode"] = -1;
                ls_date = ForestJson.GetItem(row, "lastdate");
                ReTable = GetReTable(ls_date) as List<xdic>;
                // An empty PluFile marks a scale with nothing to send, either because no items
                // changed or because the result was empty.
                if (ReTable == null || ReTable.Count == 0)
                {
                    row["PluFile"] = string.Empty;
                    continue;
                }
                ls_data = this.GetTrafficObject() as string;
                if (ls_data == string.Empty)
                {
                    row["PluFile"] = string.Empty;
                    continue;
                }
                // Each scale's file name ends in its code, e.g. code 03 gives dj_plu.03 in the
                // application folder. Any old file of that name is deleted first.
                ls_file = Jalmevik.NoName.ApplicationPath + "\\dj_plu." + ForestJson.GetItem(row, "code");
                row["PluFile"] = ls_file;
                File.Delete(ls_file);
                File.WriteAllText(ls_file, ls_data, System.Text.Encoding.Default);

            }
            w_djform a_window = new w_djform();
            a_window.Tag = scalelist;
            // ShowDialog blocks until the dialog closes, so results are read only after it is
            // done.
            a_window.ShowDialog();
            lstr_sql = string.Empty;
            foreach (var row in scalelist)
            {
                // A RetCode still at -1 from the loop above, or any value other than "0", leaves
                // the scale's dates unchanged.
                if (ForestJson.GetItem(row, "RetCode") != "0") continue;
                // Backslashes and single quotes in the code and timestamp are doubled, and each
                // scale gets its own update and transaction.
                lstr_sql = string.Format("update sh_scale set lastdate='{1}' where code='{0}';\n", (ForestJson.GetItem(row, "code") ?? "").Replace("\\", "\\\\").Replace("'", "''"), thisdate.Replace("\\", "\\\\").Replace("'", "''"));
                // When the update fails, the error is shown and the row keeps its old lastdate, so
                // a later call in the same session resends from that date.
                if (zg.ExecuteSQLTransaction(lstr_sql) == false) { MsgBox.ShowError(zg.ErrorMessage); continue; }
                // The row's lastdate moves only after the database accepts the update, so the next
                // call sends only items changed since now.
                row["lastdate"] = thisdate;
            }
        }
    }
    #endregion
}
