/*
 * Writes a tab-separated item file from the database rows and can start an external program on it.
 * StartTraffic loads the rows with a fixed early date and appends one line per row for each scale
 * of the two accepted types. It writes the result to PluFile, then starts either PluExecute or the
 * link32.exe found at the same path, and does not wait for it.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Windows.Forms; 
using System.IO; 
using System.Diagnostics; 
using System.Data; 
using System.Text; 
namespace Jalmevik.Forest.solriVia
{ 
	public class objtraffic_djexe : objtraffic
	{
		public override void StartTraffic()
		{
            string ip = string.Empty;
            string ls_lastdate = string.Empty;
            string type = string.Empty;
            ls_lastdate = "2000-01-01";
			int jjfs, gjbz, dzbz;
			jjfs = 0; gjbz = 0; dzbz = 0;
			int plu, bzq, tjq;
			plu = 0; bzq = 0; tjq = 0;
			double price, spec, gdzl;
			price = 0; spec = 0; gdzl = 0;
            string name = string.Empty;
            // Passes a fixed date rather than any scale's lastdate; no lastdate is read for
            // filtering or updated in this method.
            ReTable = GetReTable(ls_lastdate) as List<xdic>;
			if (ReTable.Count == 0) return;
            string hjtm = string.Empty;
			StringBuilder objw1 = new StringBuilder();
			for (int p = 0; p < scales.Count; p++)
			{
                type = scales[p].type;
                // Only these two types contribute. The lines hold no scale data, so each matching
                // scale appends the whole row set again, and two matching scales write every item
                // twice.
                if (type != "顶尖" && type != "顶尖(旧)") continue;
                ip = scales[p].ipaddress;
                name = scales[p].name.Replace("[", "").Replace("]", "");
                for (int i = 0; i < ReTable.Count; i++)
				{
                    name = ReTable[i].GetString("name");
					// Single quotes become #, and line breaks and commas are removed, so each name
					// stays on its own line.
					name = name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "");
                    hjtm = ReTable[i].GetString("code");
					jjfs = ReTable[i].GetInt32("sort");
					price = DictionaryExtensions.GetDouble(ReTable[i], "price");
					spec = DictionaryExtensions.GetDouble(ReTable[i], "spec_price");
					if (spec > 0 && spec < price) price = spec;
					

					tjq = ReTable[i].GetInt32("pz");
					plu = ReTable[i].GetInt32("plu");
                    // Derived as in the bPlus item builder: with 商品编号, code "12345" pads to
                    // "0012345" and keeps "012345"; otherwise the last character of the code is
                    // followed by the five-digit PLU.
                    hjtm = hjtm_fs == "商品编号" ? hjtm.PadLeft(7, '0').Substring(1, 6) : hjtm.Substring(hjtm.Length - 1) + plu.ToString().PadLeft(5, '0');
					bzq = ReTable[i].GetInt32("bzq");
					tjq = ReTable[i].GetInt32("tjq");
					gdzl = DictionaryExtensions.GetDouble(ReTable[i], "gdzl");
					jjfs = ReTable[i].GetInt32("jjfs");
					gjbz = ReTable[i].GetInt32("gjbz");
					dzbz = ReTable[i].GetInt32("dzbz");
					
                    objw1.Append("0").Append("\t");
                    objw1.Append(name).Append("\t");
                    objw1.Append(plu).Append("\t");
                    objw1.Append(hjtm).Append("\t");
                    objw1.Append(22).Append("\t");
                    // The price is written multiplied by 100, so 12.5 becomes 1250.
                    objw1.Append(price * 100).Append("\t");
                    // jjfs 0 writes 4, and any other value writes A.
                    objw1.Append(jjfs == 0 ? "4" : "A").Append("\t");
                    objw1.Append(2).Append("\t");
                    objw1.Append("0.000").Append("\t");
                    objw1.Append(bzq).Append("\t");
                    objw1.Append(0).Append("\t");
                    objw1.Append("0.000").Append("\t");
                    objw1.Append(5).Append("\t");
                    objw1.Append(0).Append("\t");
                    objw1.Append(0).Append("\t");
                    objw1.Append(0).Append("\t");
                    objw1.Append(0).Append("\t");
                    objw1.Append(0).Append("\t");
                    // Every field, the last one included, ends in a tab before the CRLF.
                    objw1.Append("\r\n");
				}
			}
            // Nothing is written or started when PluFile is empty; otherwise the file is replaced
            // using Encoding.Default.
            if (PluFile != string.Empty)
            {
                if (File.Exists(PluFile)) File.Delete(PluFile);
                File.WriteAllText(PluFile, objw1.ToString(), Encoding.Default);
                if (PluExecute != string.Empty)
                {
                    // With LinkFile set, plu.exe in the program path is swapped for link32.exe,
                    // which is given LinkFile instead of PluFile; the process is started and not
                    // awaited.
                    if (LinkFile != string.Empty)
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = PluExecute.Replace("plu.exe", "link32.exe");
                        proc.StartInfo.Arguments = LinkFile;
                        proc.Start();
                    }
                    else
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = PluExecute;
                        proc.StartInfo.Arguments = PluFile;
                        proc.Start();
                    }
                }
            }
		}
		
	}
}
