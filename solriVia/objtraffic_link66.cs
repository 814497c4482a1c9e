/*
 * Prepares per-scale item and extra-text files for the two LINK scale types and hands them to the
 * w_link66 dialog. StartTraffic builds scalelist on first use and fetches the rows changed since
 * the oldest scale's lastdate. It writes each scale's subset with the inherited GetTrafficObject
 * and GetTrafficForm, then shows the dialog modally. After the dialog closes, scales whose RetCode
 * reads 0 get their lastdate stored both in sh_scale and in scalelist.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Windows.Forms; 
using System.IO; 
using System.Data; 
using System.Text; 
namespace Jalmevik.Forest.solriVia
{ 
	public class objtraffic_link66 :objtraffic_dj
	{
        public objtraffic_link66()
            : base()
        {
            // Set after the base constructor runs, so this comma-separated column list replaces
            // any value the base assigned.
            ExportColumn = "ID,ItemCode,DepartmentID,GroupID,Name1,Name2,Name3,Price,UnitID,BarcodeType1,BarcodeType2,Label1ID,Label2ID,ProducedDate,FreshnessDate,ValidDate,PackageType,PackageWeight,PackagePrice,PackageRange,PackageDays,PackageHours,DiscountID,DiscountRate,TareID,TareValue,LimitPrice,Flag1,Flag2,Flag3,ProducedDateRule,FreshnessDateFrom,ValidDateFrom,PackageDateFrom";
        }
		public override void StartTraffic()
		{
            string ip = string.Empty;
            string code = string.Empty;
            string ls_lastdate = "2099-12-31";
            string type = string.Empty;
            string name = string.Empty;
            string pluFile = Jalmevik.NoName.ApplicationPath + "\\dj_plu.txt";
            List<xdic> temp = new List<xdic>();

            string ls_value = string.Empty;
            string ls_nowdate = string.Empty;
            string formFile = string.Empty;
            ls_value = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
            // The database clock supplies the stamp later stored for successful scales; all
            // line-break characters are removed from the result.
            ls_nowdate = zg.GetSQLResult(ls_value).Replace("\r\n","").Replace("\n","").Replace("\r","");
            // scalelist is built only when null, so a later call reuses the existing list and its
            // lastdate values. Each row starts with RetCode -1 and PluFile set to the shared
            // dj_plu.txt path.
            if (scalelist == null)
            {
                scalelist = new List<xdic>();
                for (int p = 0; p < scales.Count; p++)
                {
                    type = scales[p].type;
                    if (type != "顶尖LINK66" && type != "顶尖LINK32") continue;
                    code = scales[p].code;
                    ip = scales[p].ipaddress;
                    name = scales[p].name.Replace("[", "").Replace("]", "");
                    xdic temp1 = new xdic() { { "code", code }, { "name", name }, { "ip", ip },{"PluFile",pluFile}, 
                        { "RetCode", -1 }, { "lastdate", scales[p].lastdate } };
                    // The entry in scales takes the current stamp as soon as it is listed, before
                    // any transfer, while the scalelist row keeps the old date for filtering.
                    scales[p].lastdate = ls_nowdate;
                    scalelist.Add(temp1);
                }
            } 
            if (scalelist == null || scalelist.Count <= 0) return;
            // The oldest lastdate drives the single fetch; if it is not a valid date, rows from
            // one month back are fetched instead.
            ls_lastdate = scalelist.Min(row => row.GetString("lastdate")); 
            if (!base_function.IsDateTime(ls_lastdate))
            {
                ls_lastdate = DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd HH:mm:ss");
            }
            
            var temp3 = GetReTable(ls_lastdate) as List<xdic>;
            if (temp3 == null||temp3.Count==0) return;
            foreach (var row in scalelist)
            {
                ls_lastdate = ForestJson.GetItem(row, "lastdate");
                // A scale without a valid date of its own gets every fetched row.
                if (!base_function.IsDateTime(ls_lastdate)) ls_lastdate = "2000-01-01";
                // Each scale keeps only the rows modified at or after its own lastdate, so a
                // recently updated scale gets fewer rows than the oldest one.
                ReTable = temp3.FindAll(row1 => row1.GetDateTime("moditime") >= DateTime.Parse(ls_lastdate)); 
                // A scale with nothing to send has PluFile cleared and gets no FormFile entry.
                if (ReTable == null || ReTable.Count == 0)
                {
                    row["PluFile"] = string.Empty;
                    continue;
                }
                object obj = GetTrafficObject();
                ls_value = obj as string;
                if (ls_value == string.Empty) 
                {
                    row["PluFile"] = string.Empty;
                    continue;
                }
                // Files are named per scale with the code as the extension, for example dj_plu.3
                // and dj_form.3 for scale code 3, so scales do not overwrite each other's output.
                pluFile = Jalmevik.NoName.ApplicationPath + "\\dj_plu." + ForestJson.GetItem(row, "code"); 
                formFile = Jalmevik.NoName.ApplicationPath + "\\dj_form." + ForestJson.GetItem(row, "code"); 
                row["PluFile"] = pluFile;
                row["FormFile"] = formFile;
                File.WriteAllText(pluFile, ls_value, Encoding.Default);
                obj = GetTrafficForm();
                // The form file is replaced only when GetTrafficForm returns a non-empty string.
                if (obj != null && obj is string && (obj as string) != string.Empty)
                {
                    File.Delete(formFile);
                    File.WriteAllText(formFile, obj as string, Encoding.Default);
                }
            }
            // ShowDialog blocks until the window closes. The window receives scalelist through
            // Tag, and the RetCode values checked next are read from those same row objects.
            w_link66 w = new w_link66();
            w.Tag = scalelist;
            w.ShowDialog();
            ls_value = string.Empty;
            foreach (var row in scalelist)
            {
                if (ForestJson.GetItem(row,"RetCode") == "0")
                {
                    // Each successful scale gets its own update in its own transaction; on failure
                    // the error is shown and the row keeps its old lastdate.
                    ls_value = string.Format("update sh_scale set lastdate='{1}' where code={0};\n", ForestJson.GetItem(row,"code"), ls_nowdate);
                    if (!zg.ExecuteSQLTransaction(ls_value))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                    }
                    else
                    {
                        row["lastdate"] = ls_nowdate;
                        row["status"] = "0";
                        row["message"] = "传输成功!";
                    }
                }
            }
		}
	}
}
