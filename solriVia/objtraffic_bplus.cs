/*
 * Sends item data and item extra texts to bPlus scales through the MTScaleAPI library. It does
 * this by writing a chain of XML files and running each chain as a synchronous file task. Task.xml
 * names ScaleList.xml, which lists the scales and points each one at ScaleDataFile.xml; the
 * command in that file then names the data file built by GetTrafficObject or GetTrafficForm. Both
 * builders read the shared ReTable, so GetReTable must fill it before either is called. The
 * per-scale return codes from the two tasks decide which scales get their lastdate moved forward.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Windows.Forms; 
using System.IO; 
using System.Xml; 
using System.Data; 
using System.Text; 
using System.Runtime.InteropServices;
using System.Security;
using Jalmevik.Forest;
namespace Jalmevik.Forest.solriVia
{ 
	public class objtraffic_bplus : objtraffic
	{
		[DllImport("TransferEth_Bplus.dll", EntryPoint = "Transfer_Ethernet", CharSet = CharSet.Ansi)]//dll文件的名称
		public static extern int Transfer_Ethernet_Bplus(StringBuilder str);
		[DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool ExecuteTaskInFile(string szTaskID, string szInputFile, string szOutputFile, bool bSynch);
		[DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool ExecuteTaskInString(string szTaskID, string szInput, bool bSynch);
        [DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool QueryTask(string szInput);
        [DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool CancelTask(string szInput);
        [DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool QueryStatus(string szInput);
        [DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool Free(IntPtr p);
        [DllImport("MTScaleAPI.dll")] //dll文件的名称
        public static extern bool Release();
		/// <summary>
		/// Two tasks run in order: items first, then extra texts, but only when GetTrafficForm
		/// produces content. A scale is marked current only if the item task reports OK for it and
		/// the extra-text task, when it reports on that scale, also reports OK.
		/// </summary>
		public override void StartTraffic()
		{
			XmlDocument xmlDoc = new XmlDocument();
            List<xdic> listResults = new List<xdic>();
            List<xdic> listResults1 = new List<xdic>();
			string ls_lastdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); 
			string ls_lastdate_new = "2099-12-31";
			
            string AppPath =NoName.ApplicationPath;
			System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            string sourcePath = AppPath + "\\Task.xml";
            string destPath = AppPath + "\\ScaleList.xml";
            string destPath1 = AppPath + "\\ScaleDataFile.xml";
            string destPath2 = AppPath + "\\CommandDataFile.xml";
			string destPath3 = AppPath + "\\outScaleFile.xml";
            string destPath4 = AppPath + "\\outScaleFile1.xml";
            string destPath5 = AppPath + "\\CommodityFormDataFile.xml";

            // Task IDs are local timestamps with millisecond resolution (15 digits); the
            // extra-text task takes a fresh one later.
            string taskId = System.DateTime.Now.ToString("yyMMddHHmmssfff");
            // The stamp later stored for each successful scale comes from the database clock and
            // is read before anything is sent, so the recorded time is never later than the
            // transfer; line breaks in the returned text are removed.
            ls_lastdate =zg.GetString("select date_format(now(),'%Y-%m-%d %H:%i:%s')").Replace("\r\n", "").Replace("\n", "");
			StringBuilder sb = new StringBuilder();
			sb.Append("<MTTask>");
            sb.Append("<TaskType>0</TaskType>");
            sb.Append(string.Format("<TaskID>{0}</TaskID>", taskId));
			sb.Append("<DataFile>ScaleList.xml</DataFile>");
            sb.Append("</MTTask>");
			// Task.xml is written before the scale check below, so it is rewritten even when the
			// method then returns without sending anything.
			using (FileStream fs = new FileStream(sourcePath, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
			{
				using (StreamWriter sw = new StreamWriter(fs, encoding))
				{
					sw.Write(sb.ToString());
					sw.Flush();
				}
			}
            if (scales == null || scales.Count <= 0) return;
            SetScaleList(scales);
            // Takes the smallest lastdate as text, so the oldest scale decides how far back
            // GetReTable reaches; an unparsable result falls back to the fixed date 2000-01-01.
            ls_lastdate_new = scales.Min(row => row.lastdate); 
            if (!base_function.IsDateTime(ls_lastdate_new)) ls_lastdate_new = "2000-01-01";
			// ReTable is the row set that both GetTrafficObject and GetTrafficForm read; with no
			// rows the method stops before any scale is contacted.
			ReTable = this.GetReTable(ls_lastdate_new) as List<xdic>;
            if (ReTable == null || ReTable.Count == 0) return;
			sb = new StringBuilder();
			sb.Append("<Devices>");
			int i = 1;
			// One Scale element is written per entry in scales, with the scale code as both
			// DeviceID and ScaleNo; DeviceID is what the final loop matches results on. Every
			// scale gets port 3001 and the same ScaleDataFile.xml.
			foreach (var row in scales)
			{
				sb.Append("<Scale>");
				sb.Append(string.Format("<DeviceID>{0}</DeviceID>", row.code));
				sb.Append(string.Format("<ScaleNo>{0}</ScaleNo>", row.code));
				sb.Append(string.Format("<ScaleType>{0}</ScaleType>", "bPlus"));
				sb.Append("<ConnectType>Network</ConnectType>");
				sb.Append(string.Format("<ConnectParams><NetworkParams Type=\"Network\" Address=\"{0}\" Port=\"3001\" /></ConnectParams>", row.ipaddress));
				sb.Append("<DecimalDigits>1</DecimalDigits>");
				sb.Append("<DataFile>ScaleDataFile.xml</DataFile>");
				sb.Append("</Scale>");
				i++;
			}
			sb.Append("</Devices>");

			using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
			{
				using (StreamWriter sw = new StreamWriter(fs, encoding))
				{
					sw.Write(sb.ToString());
					sw.Flush();
				}
			}
            #region 发送商品
            // This command is saved as ScaleDataFile.xml, the name each scale entry points to, and
            // it names CommandDataFile.xml as the item data.
            sb = new StringBuilder();
			sb.Append("<Commands>");
			sb.Append("<Command>");
            // CommandID is "C" followed by a timestamp to tenths of a second.
            sb.Append(string.Format("<CommandID>C{0}</CommandID>", System.DateTime.Now.ToString("yyMMddHHmmssf")));
			sb.Append("<CommandText>Item</CommandText>");
			sb.Append("<Control>Update</Control>");
			sb.Append("<ClearData>false</ClearData>");
			sb.Append("<DataFile>CommandDataFile.xml</DataFile>");
			sb.Append("</Command>");
			sb.Append("</Commands>");
			using (FileStream fs = new FileStream(destPath1, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
			{
				using (StreamWriter sw = new StreamWriter(fs, encoding))
				{
					sw.Write(sb.ToString());
					sw.Flush();
				}
			}
			// The item XML is saved under the name the command refers to, so all four files exist
			// before ExecuteTaskInFile is called.
			StringBuilder msg = GetTrafficObject() as StringBuilder;
            using (FileStream fs = new FileStream(destPath2, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
			{
				using (StreamWriter sw = new StreamWriter(fs, encoding))
				{
					sw.Write(msg.ToString());
					sw.Flush();
				}
			}
			bool retValue = false;
			// The call is synchronous (bSynch true). Its bool return is not checked; the result
			// file, removed first so only this task's counts, is the only thing examined. If the
			// file is missing, or ReturnCode is not OK, the method stops.
			File.Delete(destPath3);
			retValue = ExecuteTaskInFile(taskId, sourcePath, destPath3, true);
            if (!File.Exists(destPath3)) return;
            xmlDoc.Load(destPath3);
            xdic dicValue = ForestJson.ConvertXmlToJson(xmlDoc.FirstChild);
            if (dicValue.GetString("ReturnCode") != "OK") return;
            // Each child of ScaleResults is one scale's result; the final loop looks up DeviceID
            // and ReturnCode in these converted entries.
            XmlNode node = xmlDoc.SelectSingleNode("//MTTaskResult//ScaleResults");
            foreach (XmlNode node1 in node.ChildNodes)
            {
                xdic dic1 = ForestJson.ConvertXmlToJson(node1);
                listResults.Add(dic1);
            }
            #endregion
            // A new ID keeps the extra-text task distinct from the item task; the same ID,
            // prefixed with C, also becomes the CommandID.
            taskId = System.DateTime.Now.ToString("yyMMddHHmmssfff");
            #region 发送商品基本资料
            // Task.xml is rewritten with the new ID but still names the ScaleList.xml written
            // earlier, so the same scales are addressed.
            sb = new StringBuilder();
            sb.Append("<MTTask>");
            sb.Append("<TaskType>0</TaskType>");
            sb.Append(string.Format("<TaskID>{0}</TaskID>", taskId));
            sb.Append("<DataFile>ScaleList.xml</DataFile>");
            sb.Append("</MTTask>");
            using (FileStream fs = new FileStream(sourcePath, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
            {
                using (StreamWriter sw = new StreamWriter(fs, encoding))
                {
                    sw.Write(sb.ToString());
                    sw.Flush();
                }
            }
            msg = GetTrafficForm() as StringBuilder;
            #region 有基本资料同步
            // GetTrafficForm returns an empty builder when no row has extra text, and the length
            // test then skips this whole step; real output starts with <Data> and closes with
            // </Data>, so it is always longer than ten characters.
            if (msg.Length >= 10)
            {
                using (FileStream fs = new FileStream(destPath5, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
                {
                    using (StreamWriter sw = new StreamWriter(fs, encoding))
                    {
                        sw.Write(msg.ToString());
                        sw.Flush();
                    }
                }
                sb = new StringBuilder();
                sb.Append("<Commands>");
                sb.Append("<Command>");
                sb.Append(string.Format("<CommandID>C{0}</CommandID>", taskId));
                sb.Append("<CommandText>ExtraText</CommandText>");
                sb.Append("<Control>Update</Control>");
                sb.Append("<ClearData>false</ClearData>");
                sb.Append("<DataFile>CommodityFormDataFile.xml</DataFile>");
                sb.Append("</Command>");
                sb.Append("</Commands>");
                // ScaleDataFile.xml is overwritten, so the scales now receive the ExtraText
                // command pointing at CommodityFormDataFile.xml instead of the item command.
                using (FileStream fs = new FileStream(destPath1, FileMode.Create, FileAccess.Write)) //using确保StreamWriter在处理完后能够被手动关闭
                {
                    using (StreamWriter sw = new StreamWriter(fs, encoding))
                    {
                        sw.Write(sb.ToString());
                        sw.Flush();
                    }
                }
                // Follows the same pattern as the item task, with results going to listResults1;
                // returning here means no scale is marked current, even those whose items were
                // accepted.
                File.Delete(destPath4);
                retValue = ExecuteTaskInFile(taskId, sourcePath, destPath4, true);
                if (!File.Exists(destPath4)) return;
                xmlDoc.Load(destPath4);
                dicValue = ForestJson.ConvertXmlToJson(xmlDoc.FirstChild);
                if (dicValue.GetString("ReturnCode") != "OK") return;
                XmlNode node1 = xmlDoc.SelectSingleNode("//MTTaskResult//ScaleResults");
                foreach (XmlNode node2 in node1.ChildNodes)
                {
                    xdic dic1 = ForestJson.ConvertXmlToJson(node2);
                    listResults1.Add(dic1);
                }
            }
            #endregion
            #endregion
            // A scale missing from listResults gets a null status and is left unchanged; when the
            // extra-text step was skipped, listResults1 is empty and the item result alone
            // decides.
            foreach (var row in scalelist)
            {
                string status = listResults.FirstOrDefault(row1 => row1.GetString("DeviceID") == row.GetString("code"))?.GetString("ReturnCode").ToUpper();
                if (status == "OK")
                {
                    xdic temp = listResults1 == null ? null : listResults1.FirstOrDefault(row1 => row1.GetString("DeviceID") == row.GetString("code"));
                    if (temp != null) status = temp.GetString("ReturnCode").ToUpper();
                }
                if (status == "OK")
                {
                    // On success, both the scalelist row and the matching entry in scales take the
                    // database stamp read at the start.
                    row["ReturnCode"] = "OK";
                    row["lastdate"] = ls_lastdate;
                    scales.Find(scale => scale.code == row.GetString("code")).lastdate = ls_lastdate;
                }
            }
		}
		/// <summary>
		/// Builds one Item element for every ReTable row, without filtering, and returns the
		/// StringBuilder itself, which StartTraffic casts back.
		/// </summary>
		public override object GetTrafficObject()
		{
			decimal price, spec;
            price = 0; spec = 0;
			string hjtm = string.Empty;
			int plu = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("<Data>");
			foreach (var row in ReTable)
			{
				hjtm = row.GetString("code");
                plu = row.GetInt32("plu");
                price = row.GetDecimal(PriceColumn);
                spec = row.GetDecimal("spec_price");
                // A special price replaces the regular one only when it is positive and lower:
                // price 10 with spec 8 gives 8, while spec 0 or spec 12 keeps 10.
                if (spec > 0 && spec < price) price = spec;
                // For "商品编号", characters 1 to 6 of the code left-padded with zeros to 7.
                // Otherwise the last character of the code is followed by the PLU padded to 5
                // digits: code "123456", PLU 42 gives "600042".
                hjtm = hjtm_fs == "商品编号" ? hjtm.PadLeft(7, '0').Substring(1, 6) : hjtm.Substring(hjtm.Length - 1) + plu.ToString().PadLeft(5, '0');
                sb.Append("<Item>");
                // PLU is written from the raw plu text, while the alternative ID uses the padded
                // value derived above.
                sb.Append(string.Format("<PLU>{0}</PLU>", row.GetString("plu")));
                sb.Append("<DepartmentID>0</DepartmentID>");
                sb.Append("<AlternativeItemIDs><AlternativeItemID>" + hjtm + "</AlternativeItemID></AlternativeItemIDs>");
                sb.Append("<Descriptions>");
                sb.Append(string.Format("<Description ID=\"0\" Language=\"zho\" Type=\"ItemName\" Index=\"0\">{0}</Description>", SecurityElement.Escape(row.GetString("name"))));
                sb.Append("</Descriptions>");
                // jjfs 0 maps to KGM and any other value to PCS. For unit 斤 the price is doubled
                // before rounding to two places with banker's rounding, so 12.345 gives 24.69.
                // Otherwise the price is only rounded: 3.125 gives 3.12 and 3.135 gives 3.14. The
                // outer round and the multiply by one leave the value unchanged.
                sb.Append(string.Format("<ItemPrices><ItemPrice Index=\"0\" UnitOfMeasureCode=\"{0}\" PriceOverrideFlag=\"true\" DiscountFlag=\"true\" Quantity=\"0\" Currency=\"CNY\">{1}</ItemPrice></ItemPrices>", (row.GetInt32("jjfs") == 0 ? "KGM" : "PCS"), Math.Round(row.GetString("unit") == "斤" ? Math.Round((price * 2), 2, MidpointRounding.ToEven) : Math.Round(price, 2, MidpointRounding.ToEven), 2, MidpointRounding.ToEven) * 1));
                // BestBefore and SellBy both use bzq as their day offset; PackedDate uses offset
                // 0.
                sb.Append(string.Format("<Dates><Dateoffset Type=\"BestBefore\" UnitOfOffset=\"day\" PrintEnabled=\"True\" PrintFormat=\"Days\">{0}</Dateoffset><Dateoffset Type=\"SellBy\" UnitOfOffset=\"day\" PrintEnabled=\"True\" PrintFormat=\"Days\">{0}</Dateoffset><Dateoffset Type=\"PackedDate\" PrintEnabled=\"True\" PrintFormat=\"YYMMDD\">0</Dateoffset></Dates>", row.GetString("bzq")));
				sb.Append("<LabelFormats><LabelFormatID Index=\"0\">1</LabelFormatID></LabelFormats>");
                sb.Append(string.Format("<Barcodes><BarcodeID>{0}</BarcodeID></Barcodes>", "1"));
                sb.Append("</Item>");
            }
            sb.Append("</Data>");
			return sb;
		}

		/// <summary>
		/// Uses only ReTable rows that have a positive PLU and at least one cForm entry with the
		/// same code whose item and message are both non-empty. The Data wrapper is added only once
		/// something is written, so when no row qualifies the builder stays empty.
		/// </summary>
		public override object GetTrafficForm()
		{
			int plu = 0;
			int i = 0;
			string str = string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (var row in ReTable)
            {
                plu = row.GetInt32("plu");
                if (plu <= 0) continue;
                // Entries are sorted by no and then numbered from 1 in that order; for example,
                // entries with no 3 and no 1 give Index 1 to the one with no 1.
                var temp1 = cForm.FindAll(row1 => row1.GetString("code") == row.GetString("code") && row1.GetString("item") != string.Empty && row1.GetString("message") != string.Empty).OrderBy(row1 => row1.GetInt32("no"));
                if (temp1 == null || temp1.Count() == 0) continue;
                if(sb.Length == 0) sb.Append("<Data>");
                // The ExtraText ID is the PLU, and the name and each "item:message" text are
                // XML-escaped.
                sb.Append("<ExtraText><ID>").Append(plu.ToString()).Append("</ID>")
                .Append("<Name>").Append(SecurityElement.Escape(row.GetString("name"))).Append("</Name>")
                .Append("<DepartmentID>0</DepartmentID>").Append("<Language>zho</Language>").Append("<ETTexts>");
                i = 1;
                foreach (var row1 in temp1)
                {
                    str = string.Format("{0}:{1}", row1["item"], row1["message"]);
                    sb.Append("<ETText Index=\"" + i.ToString() + "\" FontSize=\"1\">" + SecurityElement.Escape(str) + "</ETText>");
                    i++;
                }
                sb.Append("</ETTexts></ExtraText>");
            }
            if (sb.Length > 0) sb.Append("</Data>");
			return sb;
		}
	}
}
