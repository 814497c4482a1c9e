/*
 * Compares totals between a local and a remote database for one chosen data kind over a date
 * range, marks the rows that disagree, and can send the marked rows again. A check opens both
 * connections on first use and reads the code stored under MS in system_config. It loads the organ
 * list, runs the same grouped query once per side and merges both results into the grid by organ
 * and busdate. Resend reads the marks and builds a delete script for the remote side and a
 * moditime update for the local side, each run as its own transaction. Resend relies on the
 * connections and organ list that a check leaves in the fields, and the date range is shared
 * through Program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Jalmevik.Forest.Elritec
{
    public class w_data_check : Form
    {
        /// <summary>
        /// Suffix of the database name: both connections open and query "db" followed by this
        /// value.
        /// </summary>
        public string is_corpid = String.Empty;
        /// <summary>
        /// Local connection, opened from the "Main" section of Elritec.ini on the first check and
        /// kept for later checks and for resend; a caller may also set it beforehand.
        /// </summary>
        public IForestConnection sqlca = null;
        /// <summary>
        /// Remote connection, opened the same way from the "Remote" section; resend runs its delete
        /// script on it.
        /// </summary>
        public IForestConnection sqlra = null;
        /// <summary>
        /// Organ code that scopes the remote deletes of the bill, cashier and cash-line kinds in
        /// resend.
        /// </summary>
        public string Organ = String.Empty;
        /// <summary>
        /// Grid holding the merged rows of both sides; created in the constructor and bound to its
        /// DataWindow object in OnLoad.
        /// </summary>
        n_dwobject dw_1 = null;
        /// <summary>
        /// Organ rows loaded once and reused by later checks and by resend; the query runs again
        /// only while the list is null or empty.
        /// </summary>
        public List<g.xdic> sys_organ = null;

        /// <summary>
        /// Wires the button, combo and label events after the designer controls exist, then creates
        /// the grid and docks it into panel1.
        /// </summary>
        public w_data_check()
        {
            InitializeComponent();

            cmbEnter.Click += cmbEnter_Click;
            cmbExit.Click += cmbExit_Click;
            cmbSend.Click += cmbSend_Click;
            // Changing the kind clears the grid, so resend, which reads the combo text when
            // clicked, does not meet rows checked under another kind.
            comboBox1.TextChanged += comboBox1_TextChanged;
            label2.DoubleClick += Label2_DoubleClick;

            // The field is still null here, so the grid is always created; its library and
            // DataWindow object stay empty until OnLoad sets them.
            if (dw_1 == null)
            {
                dw_1 = new n_dwobject();
                dw_1.DataWindowObject = "";
                dw_1.Dock = DockStyle.Fill;
                dw_1.LibraryList = "";
                dw_1.Location = new System.Drawing.Point(0, 0);
                dw_1.Name = "dw_1";
                dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;
                dw_1.Size = new System.Drawing.Size(710, 315);
                dw_1.TabIndex = 0;
                dw_1.Text = "n_dwobject1";
                panel1.Controls.Add(dw_1);
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal,
        /// e.g. ab'c becomes ab''c and a\b becomes a\\b; null comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Moves the shared range one year forward: the start gains a year and the end is
        /// recomputed as the day before the start of the year after, so the range always spans one
        /// full year from the new start, whatever the old end was.
        /// </summary>
        private void Label2_DoubleClick(object sender, EventArgs e)
        {
            Program.ad_startdate = Program.ad_startdate.AddYears(1);
            Program.ad_enddate = Program.ad_startdate.AddYears(1).AddDays(-1);
            // Pushes the new range into both pickers so the next check uses it.
            startdate.Value = Program.ad_startdate;
            enddate.Value = Program.ad_enddate;
        }

        private void comboBox1_TextChanged(object sender, EventArgs e)
        {
            dw_1.Reset();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The grid gets its library and DataWindow object only here, after the base load,
            // together with its right-click menu.
            dw_1.LibraryList = "dw_function.dll";
            dw_1.DataWindowObject = "dw_data_check";
            dw_1.RightMenu = "复制,查找,-,Excel导出,-,数据重传";

            // Pickers start on the range kept on Program, which a check or the label double-click
            // updates.
            startdate.Value = Program.ad_startdate;
            enddate.Value = Program.ad_enddate;
        }

        private void cmbEnter_Click(object sender, EventArgs e)
        {
            string ls_file = String.Empty;
            string ls_from = String.Empty;
            string ls_type = comboBox1.Text;
            string ls_start;
            string ls_end;
            string ls_organ;
            String ls_organcode = String.Empty;
            int ll_row = 0, ll_index = 0;

            // With no kind typed nothing is queried and the grid keeps its rows.
            if (ls_type == String.Empty) return;
            ls_file = NoName.ApplicationPath + "\\Elritec.ini";
            // Connections open only once; later checks reuse them even if is_corpid has changed
            // since.
            if (sqlca == null)
            {
                sqlca = new HttpConnection();
                sqlca.Open(ls_file, "Main", "db" + is_corpid);
                sqlca.Database = "db" + is_corpid;
            }

            if (sqlra == null)
            {
                sqlra = new HttpConnection();
                sqlra.Open(ls_file, "Remote", "db" + is_corpid);
                sqlra.Database = "db" + is_corpid;
            }
            
            // The picked dates as yyyy-MM-dd, which both DateTime.Parse and the SQL date literals
            // accept, whatever the culture's picker text looks like.
            ls_start = startdate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            ls_end = enddate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // The range is stored back on Program.
            Program.ad_startdate = DateTime.Parse(ls_start); 
            Program.ad_enddate =  DateTime.Parse(ls_end);

            //上级公司
            ls_from = String.Format("select message from {0}.system_config where code='MS'", sqlca.Database);
            // The MS code is escaped because it sits inside quotes in the organ list query and in
            // the bill and cashier queries below.
            ls_organcode = EscapeSql(sqlca.GetString(ls_from));
            // Only the first check, or one after an empty result, loads the organ list.
            if (sys_organ == null || sys_organ.Count <= 0)
            {
                ls_from = String.Format("select * from sys_organ where code in (select organ from sys_depart where organ_code='{0}')", ls_organcode);
                sys_organ = sqlca.GetSQLJSon(ls_from) as List<g.xdic>;
            }
            // Turns the organ codes into a quoted, comma-separated list for the IN clauses; codes
            // A and B give 'A','B', and an empty list gives '', which matches only an empty code.
            ls_organ = "'" + String.Join("','", sys_organ.Select(row => EscapeSql(row.GetString("code")))) + "'";

            // Emptying the grid first lets the two passes merge into fresh rows only.
            dw_1.Reset();
            try
            {
                // The finally block turns redraw back on and clears the info text, also when an
                // unknown kind returns early or a query throws.
                u_infobox.setinfo("正在检索数据.....");
                dw_1.SetRedrawOff();
                // The same query runs twice, with "fd" against the local side and "zb" against the
                // remote side. The suffix sends each side's totals to its own columns of the row
                // sharing the same organ and busdate key. A key found on one side only leaves the
                // other side's columns unfilled.
                string[] fieldset = { "fd", "zb" };
                foreach (string fieldname in fieldset)
                {
                    ls_from = String.Empty;
                    switch (ls_type)
                    {
                        case "进销存数据":
                            // Account totals per day over all listed organs: organ is a constant
                            // empty string, so the merge key is the day alone.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							'' as organ,
							date_format(busdate,'%Y-%m-%d') as busdate,
							sum(amount) as amou_{0},
							sum(sum_cost) as cost_{0},
							sum(sum_price) as price_{0}
						from account
						where busdate>='{1}' and busdate<='{2}'
							and organ in ({3})
						group by 
							date_format(account.busdate,'%Y-%m-%d')",
                            fieldname, ls_start, ls_end, ls_organ);
                            break;
                        case "商品库存":
                            // Stock is grouped by provider, which takes the busdate slot as the
                            // key; the dates are passed to Format but the text has no {1} or {2},
                            // so the range does not filter it.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							'' as organ,
							cur_stock.provider as busdate,
							sum(amount) as amou_{0},
							sum(sum_cost) as cost_{0},
							sum(sum_price) as price_{0}
						from cur_stock
						where organ in ({3})
						group by 
							cur_stock.provider",
                            fieldname, ls_start, ls_end, ls_organ);
                            break;
                        case "商场销售报表":
                            // Shop sales per organ and day; the amount comes from the cover
                            // column.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							organ as organ,
							date_format(busdate,'%Y-%m-%d') as busdate,
							sum(cover) as amou_{0},
							sum(sum_cost) as cost_{0},
							sum(sum_price) as price_{0}
						from shop_repo
						where busdate>='{1}' and busdate<='{2}'
							and organ in ({3})
						group by 
							shop_repo.organ,
							date_format(busdate,'%Y-%m-%d')",
                            fieldname, ls_start, ls_end, ls_organ);
                            break;
                        case "进销存票据":
                            // One row per verified bill with a non-empty id, keyed by the bill id
                            // in the busdate slot, for the MS organ code only; cost and price are
                            // summed line by line as amount times unit price.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							billdata_fath.organ_code as organ,
							billdata_fath.id as busdate,
							sum(billdata_chi.amount) as amou_{0},
							sum(billdata_chi.amount * billdata_chi.costprice) as cost_{0},
							sum(billdata_chi.amount * billdata_chi.price) as price_{0}
						from billdata_fath,billdata_chi
						where billdata_fath.busdate>='{1}' and billdata_fath.busdate<='{2}'
							and billdata_fath.organ_code='{3}'
							and billdata_fath.id<>''
							and ifnull(billdata_fath.verifier,'')<>''
							and billdata_chi.id=billdata_fath.id
						group by 
							billdata_fath.organ_code,
							billdata_fath.id",
                            fieldname, ls_start, ls_end, ls_organcode);
                            break;
                        case "成本调整单":
                            // Same shape as the bill case, reading the cost adjustment tables
                            // under the bill table aliases.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							billdata_fath.organ_code as organ,
							billdata_fath.id as busdate,
							sum(billdata_chi.amount) as amou_{0},
							sum(billdata_chi.amount * billdata_chi.costprice) as cost_{0},
							sum(billdata_chi.amount * billdata_chi.price) as price_{0}
						from costadjust_fath billdata_fath,costadjust_chi billdata_chi
						where billdata_fath.busdate>='{1}' and billdata_fath.busdate<='{2}'
							and billdata_fath.organ_code='{3}'
							and billdata_fath.id<>''
							and ifnull(billdata_fath.verifier,'')<>''
							and billdata_chi.id=billdata_fath.id
						group by 
							billdata_fath.organ_code,
							billdata_fath.id",
                            fieldname, ls_start, ls_end, ls_organcode);
                            break;
                        case "厂商结算单":
                            // Amount is the constant 1 per settlement, so the amounts of a pair
                            // always agree and only cost, price or an id found on one side marks a
                            // row.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							balance_fath.organ_code as organ,
							balance_fath.id as busdate,
							1 as amou_{0},
							sum(balance_chi.occur_sum) as cost_{0},
							sum(balance_chi.sum_price) as price_{0}
						from balance_fath,balance_chi
						where balance_fath.busdate>='{1}' and balance_fath.busdate<='{2}'
							and balance_fath.organ_code='{3}'
							and balance_fath.id<>''
							and ifnull(balance_fath.verifier,'')<>''
							and balance_chi.id=balance_fath.id
						group by 
							balance_fath.organ_code,
							balance_fath.id",
                            fieldname, ls_start, ls_end, ls_organcode);
                            break;
                        case "联营成本对帐单":
                            // Joint-operation statements per bill, summing the stored sum_cost and
                            // sum_price of their lines.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							shopsell_fath.organ_code as organ,
							shopsell_fath.id as busdate,
							sum(shopsell_chi.amount) as amou_{0},
							sum(shopsell_chi.sum_cost) as cost_{0},
							sum(shopsell_chi.sum_price) as price_{0}
						from shopsell_fath,shopsell_chi
						where shopsell_fath.busdate>='{1}' and shopsell_fath.busdate<='{2}'
							and shopsell_fath.organ_code='{3}'
							and shopsell_fath.id<>''
							and ifnull(shopsell_fath.verifier,'')<>''
							and shopsell_chi.id=shopsell_fath.id
						group by 
							shopsell_fath.organ_code,
							shopsell_fath.id",
                            fieldname, ls_start, ls_end, ls_organcode);
                            break;
                        case "收银流水":
                            // Cash register lines per organ and day; the end bound is the day
                            // after the end date, so lines timed during the last day still count,
                            // and cost and price both carry sum_sell.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							sys_depart.organ_code as organ,
							date_format(sell_waste_all.selldate,'%Y-%m-%d') as busdate,
							sum(sell_waste_all.amount) as amou_{0},
							sum(sell_waste_all.sum_sell) as cost_{0},
							sum(sell_waste_all.sum_sell) as price_{0}
						from sell_waste_all,sys_depart
						where sell_waste_all.selldate>='{1}' and sell_waste_all.selldate<date_add('{2}',interval 1 day)
							and sys_depart.code=sell_waste_all.depart
							and sys_depart.organ_code='{3}'
						group by 
							sys_depart.organ_code,
							date_format(sell_waste_all.selldate,'%Y-%m-%d')",
                            fieldname, ls_start, ls_end, ls_organcode);
                            break;
                        case "收银员对帐表":
                            // Cashier report per organ and day for organs under the MS code; all
                            // three totals are sum_sell, so they differ together.
                            ls_from = String.Format(@"select
							0 as ifchoosed,
							receive_repo.organ as organ,
							date_format(receive_repo.busdate,'%Y-%m-%d') as busdate,
							sum(receive_repo.sum_sell) as amou_{0},
							sum(receive_repo.sum_sell) as cost_{0},
							sum(receive_repo.sum_sell) as price_{0}
						from receive_repo
						where receive_repo.busdate>='{1}' and receive_repo.busdate<date_add('{2}',interval 1 day)
							and receive_repo.organ in (select organ from sys_depart where organ_code='{3}')
						group by 
							receive_repo.organ,
							date_format(receive_repo.busdate,'%Y-%m-%d')",
                            fieldname, ls_start, ls_end, ls_organcode);
                            break;
                        // Any other typed text ends the check with the grid left empty.
                        default:
                            return;
                    }
                    if (ls_from == String.Empty) return;
                    List<g.xdic> ld_list = fieldname == "fd" ? sqlca.GetSQLJSon(ls_from) as List<g.xdic> : sqlra.GetSQLJSon(ls_from) as List<g.xdic>;
                    dw_1.UpdateOrImportFromJson(ld_list, "organ,busdate");
                }

                // A row is marked when any of the three totals differs between the two sides, or
                // when its key is found on one side only.
                string ls_find = "amou_fd<>amou_zb or cost_fd<>cost_zb or price_fd<>price_zb or amou_fd is null or amou_zb is null";
                // FindRow searches from ll_index to the last row and returns the first match; the
                // loop marks it and searches again from the next row. With six rows where rows 2
                // and 5 differ, the searches start at 0, 3 and 6, marking 2 and 5. The loop stops
                // when the result is not a row in range or the next start passes the last row.
                ll_row = dw_1.FindRow(ls_find, ll_index, dw_1.RowCount);
                while (ll_row > 0 && ll_row <= dw_1.RowCount && ll_index <= dw_1.RowCount)
                {
                    // This mark is what resend reads; rows that agree keep the 0 from the query.
                    dw_1.SetItemDouble(ll_row, "ifchoosed", 1);
                    ll_index = ll_row + 1;
                    ll_row = dw_1.FindRow(ls_find, ll_index, dw_1.RowCount);
                }
            }
            finally
            {
                dw_1.SetRedrawOn();
                u_infobox.setinfo("");
            }
        }

        /// <summary>
        /// Builds one script for the remote side (deletes) and one for the local side (moditime =
        /// now()) so that the touched local rows are uploaded again. The remote script runs first,
        /// and if it fails, the local script is not run.
        /// </summary>
        private void cmbSend_Click(object sender, EventArgs e)
        {
            string ls_sql = String.Empty;
            int i = 0;
            string ls_type = comboBox1.Text;
            string ls_organcode = String.Empty;
            string ls_busdate = String.Empty;
            StringBuilder ls_sqlca = new StringBuilder();
            double ld_choosed = 0;
            StringBuilder ls_sqlra = new StringBuilder();
            string ls_organ = String.Empty;

            // Without a check there are no connections and no rows to resend.
            if (ls_type == String.Empty || sqlca == null) return;
            // If the list was never loaded, it is fetched the same way as in the check, from the
            // MS code.
            if (sys_organ == null || sys_organ.Count <= 0)
            {
                ls_organcode = EscapeSql(sqlca.GetString(String.Format("select message from {0}.system_config where code='MS'", sqlca.Database)));
                ls_sql = String.Format("select * from sys_organ where code in (select organ from sys_depart where organ_code='{0}')", ls_organcode);
                sys_organ = sqlca.GetSQLJSon(ls_sql) as List<g.xdic>;
            }
            // Same quoted list as in the check; it scopes the remote deletes of the account, stock
            // and shop kinds.
            ls_organ = "'" + String.Join("','", sys_organ.Select(row => EscapeSql(row.GetString("code")))) + "'";

            // Grid rows are 1-based; only rows whose ifchoosed is exactly 1 are resent, and a null
            // mark counts as 0.
            for (i = 1; i <= dw_1.RowCount; i++)
            {
                ld_choosed = dw_1.IsItemNull(i, "ifchoosed") ? 0 : dw_1.GetItemDouble(i, "ifchoosed");
                if (ld_choosed != 1) continue;

                // busdate holds a day, a provider or a bill id depending on the kind; it is
                // escaped, and a row without one is skipped.
                ls_busdate = dw_1.IsItemNull(i, "busdate") ? String.Empty : EscapeSql(dw_1.GetItemString(i, "busdate"));
                if (ls_busdate == String.Empty) continue;
                switch (ls_type)
                {
                    case "进销存数据":
                        // Whole-day kinds delete the day's remote rows for the listed organs and
                        // set moditime on every local row of that day.
                        ls_sql = String.Format("delete from account where busdate='{0}' and organ in ({1});", ls_busdate, ls_organ);
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update account set moditime=now() where busdate='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "商品库存":
                        // Stock is matched on the provider that the check placed in the busdate
                        // slot.
                        ls_sql = String.Format("delete from cur_stock where provider='{0}' and organ in ({1});", ls_busdate, ls_organ);
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update cur_stock set moditime=now() where provider='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "商场销售报表":
                        ls_sql = String.Format("delete from shop_repo where busdate='{0}' and organ in ({1});", ls_busdate, ls_organ);
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update shop_repo set moditime=now() where busdate='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "进销存票据":
                        // Bill kinds delete only the remote header row with that id and the Organ
                        // field's code, and touch only the local header's moditime.
                        ls_sql = String.Format("delete from billdata_fath where id='{0}' and organ_code='{1}';", ls_busdate, EscapeSql(Organ));
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update billdata_fath set moditime=now() where id='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "联营成本对帐单":
                        ls_sql = String.Format("delete from shopsell_fath where id='{0}' and organ_code='{1}';", ls_busdate, EscapeSql(Organ));
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update shopsell_fath set moditime=now() where id='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "成本调整单":
                        ls_sql = String.Format("delete from costadjust_fath where id='{0}' and organ_code='{1}';", ls_busdate, EscapeSql(Organ));
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update costadjust_fath set moditime=now() where id='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "厂商结算单":
                        ls_sql = String.Format("delete from balance_fath where id='{0}' and organ_code='{1}';", ls_busdate, EscapeSql(Organ));
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update balance_fath set moditime=now() where id='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "收银员对帐表":
                        // Cashier report rows of that day for organs under the Organ field's code.
                        ls_sql = String.Format("delete from receive_repo where busdate='{0}' and organ in (select organ from sys_depart where organ_code='{1}');", ls_busdate, EscapeSql(Organ));
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update receive_repo set moditime=now() where busdate='{0}';", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    case "收银流水":
                        // Multi-table delete that joins sys_depart to remove the remote cash lines
                        // of the whole day whose department belongs to the Organ field's code.
                        ls_sql = String.Format(@"delete sell_waste_all from sell_waste_all,sys_depart 
							where sell_waste_all.selldate>='{0}' and sell_waste_all.selldate<date_add('{0}',interval 1 day) 
								and sys_depart.organ_code='{1}' and sys_depart.code=sell_waste_all.depart;", ls_busdate, EscapeSql(Organ));
                        ls_sqlra.AppendLine(ls_sql);
                        ls_sql = String.Format("update sell_waste_all set moditime=now() where selldate>='{0}' and selldate<date_add('{0}',interval 1 day);", ls_busdate);
                        ls_sqlca.AppendLine(ls_sql);
                        break;
                    // Unknown kinds add nothing, so both scripts stay empty and no statement runs.
                    default:
                        break;
                }
            }

            // Any single statement is longer than 10 characters, so this only skips an empty
            // script. A script that fails shows the server's error and ends the resend, so the
            // message appears only when both scripts ran.
            if (ls_sqlra.Length > 10 && !sqlra.ExecuteSQLTransaction(ls_sqlra.ToString()))
            {
                MsgBox.ShowError(sqlra.ErrorMessage);
                return;
            }
            if (ls_sqlca.Length > 10)
            {
                if (!sqlca.ExecuteSQLTransaction(ls_sqlca.ToString()))
                {
                    MsgBox.ShowError(sqlca.ErrorMessage);
                    return;
                }
                MsgBox.Show("数据重传成功!");
            }
        }

        /// <summary>
        /// Setting DialogResult closes the form when it was shown with ShowDialog and reports
        /// Cancel to the caller.
        /// </summary>
        private void cmbExit_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Releases the designer's component container, then the base form's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.enddate = new System.Windows.Forms.DateTimePicker();
            this.startdate = new System.Windows.Forms.DateTimePicker();
            this.cmbExit = new System.Windows.Forms.Button();
            this.cmbSend = new System.Windows.Forms.Button();
            this.cmbEnter = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(8, 55);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(711, 302);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel2.Controls.Add(this.enddate);
            this.panel2.Controls.Add(this.startdate);
            this.panel2.Controls.Add(this.cmbExit);
            this.panel2.Controls.Add(this.cmbSend);
            this.panel2.Controls.Add(this.cmbEnter);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.comboBox1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(8, 8);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(711, 47);
            this.panel2.TabIndex = 1;
            // 
            // enddate
            // 
            this.enddate.Location = new System.Drawing.Point(335, 11);
            this.enddate.Name = "enddate";
            this.enddate.Size = new System.Drawing.Size(80, 21);
            this.enddate.TabIndex = 3;
            // 
            // startdate
            // 
            this.startdate.Location = new System.Drawing.Point(231, 11);
            this.startdate.Name = "startdate";
            this.startdate.Size = new System.Drawing.Size(80, 21);
            this.startdate.TabIndex = 3;
            // 
            // cmbExit
            // 
            this.cmbExit.Location = new System.Drawing.Point(625, 9);
            this.cmbExit.Name = "cmbExit";
            this.cmbExit.Size = new System.Drawing.Size(75, 25);
            this.cmbExit.TabIndex = 2;
            this.cmbExit.Text = "退出";
            this.cmbExit.UseVisualStyleBackColor = true;
            // 
            // cmbSend
            // 
            this.cmbSend.Location = new System.Drawing.Point(543, 9);
            this.cmbSend.Name = "cmbSend";
            this.cmbSend.Size = new System.Drawing.Size(75, 25);
            this.cmbSend.TabIndex = 2;
            this.cmbSend.Text = "数据重传";
            this.cmbSend.UseVisualStyleBackColor = true;
            // 
            // cmbEnter
            // 
            this.cmbEnter.Location = new System.Drawing.Point(459, 9);
            this.cmbEnter.Name = "cmbEnter";
            this.cmbEnter.Size = new System.Drawing.Size(75, 25);
            this.cmbEnter.TabIndex = 2;
            this.cmbEnter.Text = "开始检查";
            this.cmbEnter.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(317, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(11, 12);
            this.label3.TabIndex = 1;
            this.label3.Text = "-";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(193, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 12);
            this.label2.TabIndex = 1;
            this.label2.Text = "日期:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "项目:";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "进销存数据",
            "商品库存",
            "商场销售报表",
            "进销存票据",
            "收银员对帐表",
            "厂商结算单",
            "收银流水",
            "联营成本对帐单",
            "成本调整单"});
            this.comboBox1.Location = new System.Drawing.Point(50, 11);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 20);
            this.comboBox1.TabIndex = 0;
            this.comboBox1.Text = "进销存数据";
            // 
            // w_data_check
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(727, 365);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.MaximizeBox = false;
            this.Name = "w_data_check";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "数据检查";
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Designer controls: panel1 hosts the grid, panel2 holds the kind combo, the date pickers
        /// and the buttons.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button cmbExit;
        private System.Windows.Forms.Button cmbEnter;
        private System.Windows.Forms.DateTimePicker enddate;
        private System.Windows.Forms.DateTimePicker startdate;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button cmbSend;
        /// <summary>
        /// The designer code never assigns this container, so it stays null and Dispose passes
        /// straight on to the base form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
