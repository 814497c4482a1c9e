/*
 * Builds and runs the MySQL statements that move store data between a shop database and a server
 * for this back end. It maps exchange item names to tables, builds incremental SELECTs filtered by
 * a last-modified time, writes uploaded sales, change documents and commodity requests into server
 * tables, and resolves commodity lookups from scanned or typed input. Most methods only format SQL
 * text and pass it to an IForestConnection, so the aliases and literal fragments inside the SQL
 * strings are shared rules between methods. CommoditySql, set in the constructor, is the default
 * commodity query that GetCommodityList and GetCommodityListApp rewrite with regular expressions.
 * The upload methods first switch hc.Database to the db<corpid> schema and qualify every table
 * with it, while organ, organ_code, corpid and sys_config are read by many queries but set here
 * only for organ_code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using g;
using Jalmevik;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.IO;

namespace Jalmevik.Forest.Tools.ShopExchange
{
    public class ShopExchange_prinelix : ShopExchange
    {
        /// <summary>
        /// Sets CommoditySql, the fallback query that GetCommodityList and GetCommodityListApp use
        /// when the request brings no sql of its own. Those methods edit this text, so three
        /// fragments must keep their exact spelling: "AS BARCODE," is swapped for a scanned-barcode
        /// column, "from cur_stock where 1&lt;&gt;1 and" is turned into 1=1 plus stock filters, and
        /// "order by commodity.code" is cut off and replaced by a relevance order.
        /// </summary>
        public ShopExchange_prinelix()
        {
            // Margins are computed per row: for PRICE 10 and COSTPRICE 8, mlv is (10-8)/10 = 0.2
            // and RASH_SJ is 10/8-1 = 0.25. Rows whose NATURE starts with '联营' instead get mlv =
            // RATE/100.0 (RATE 15 gives 0.15) and a COSTPRICE of 0. The CASE guards keep a zero
            // PRICE or COSTPRICE from being a divisor. Because of 1<>1 the stock_amou subquery is
            // always NULL until a caller rewrites that condition. Rows in state '删除' are left out.
            this.CommoditySql = @"  SELECT 
		COMMODITY.CODE,   
		COMMODITY.NAME,   
		COMMODITY.SPEC,   
		COMMODITY.SORT as SORT,   
		COMMODITY.PACKAGE,   
		COMMODITY.UNIT,   
		COMMODITY.CONVERSION,   
		(case when COMMODITY.NATURE LIKE '联营%' THEN 0 ELSE COMMODITY.COSTPRICE END)as COSTPRICE,   
		COMMODITY.PRICE,
		COMMODITY.MINPRICE,
		COMMODITY.BATCHPRICE,
		COMMODITY.MAIN_BARCODE AS BARCODE,
		(CASE WHEN COMMODITY.NATURE like '联营%' THEN COMMODITY.RATE/100.0 
				when COMMODITY.PRICE>0  then (COMMODITY.PRICE - COMMODITY.COSTPRICE) / COMMODITY.PRICE 
				else 0 end ) AS mlv,   
		CASE WHEN COMMODITY.COSTPRICE > 0 THEN ( COMMODITY.PRICE / COMMODITY.COSTPRICE - 1 ) ELSE 0 END AS RASH_SJ,
		COMMODITY.MEMPRICE,   
		COMMODITY.INVOICE,   
		COMMODITY.TRADEPRICE,   
		COMMODITY.INCOMETAX,   
		COMMODITY.RATE,  
		COMMODITY.PROVIDER,
		COMMODITY.PRODUCER,   
		COMMODITY.KEEPDAY,   
		COMMODITY.GRADE,   
		COMMODITY.NATURE,   
		COMMODITY.COSTCHECK,   
		COMMODITY.OPERATOR,   
		COMMODITY.RECDATE,
		iFnull(COMMODITY.STYLE,0) as STYLE,
		COMMODITY.PRICE - COMMODITY.COSTPRICE as jxc_sj, 
		COMMODITY.MEMPRICE - COMMODITY.COSTPRICE as jxc_vip, 
		COMMODITY.PRICE - COMMODITY.MEMPRICE as sj_vip,
		COMMODITY.OTHERRATE, 
		COMMODITY.STATE,
		COMMODITY.CXFS,
		commodity.comm_type,
		commodity.mark,
		NULL AS sale_start,
		NULL AS sale_end,
		commodity.saletax,
		(select sum(cur_stock.amount) from cur_stock where 1<>1 and cur_stock.code=commodity.code) as stock_amou,
		0 as spec_costprice,
		null as spec_price,
		0 as last_costprice,
		0 as sell_amou,
		0 as IsPLU,
		0 as stock_cost,
		'' as depart,
		commodity.jjfs,
		commodity.incometax as tax
    FROM COMMODITY 
    WHERE COMMODITY.state<>'删除'
order by commodity.code asc";
        }

        /// <summary>
        /// Returns an extra WHERE fragment for one exchange item. For the three listed bill names
        /// it is " and 1&lt;&gt;1 ", which makes any condition it is appended to false, so no rows
        /// of those bills are exchanged. Every other name, including null (a switch on a null
        /// string matches no case), gets an empty string. sqlconn and as_corpid are not read.
        /// </summary>
        public override string GetExchangeWhere(IForestConnection sqlconn, string as_corpid, string as_name)
        {
            string ls_result = string.Empty;
            switch (as_name)
            {
                case "商品订货单":
                case "商品拣货单":
                case "品验收单":
                    ls_result = @" and 1<>1 ";
                    break;
            }

            return ls_result;
        }

        /// <summary>
        /// Returns the SELECT script for one download item. Most names only choose a master table,
        /// and for bills a detail table, then fall through to the generic builder after the switch.
        /// A few names build a complete statement and return at once, and an unknown name returns
        /// an empty string. The generic path reads the column list from syscolumns, filters on
        /// moditime&gt;=as_lastdate when the table has that column, and adds the bill, module and
        /// caller conditions. as_lastdate, as_bill and as_sqlpre are passed by ref but only read.
        /// </summary>
        public override string GetShopExchangeSyntax(IForestConnection sqlconn, string as_corpid, string as_name, ref string as_lastdate, ref string as_bill, ref string as_sqlpre, string as_where = "")
        {
            string ls_result = string.Empty;
            string ls_table = string.Empty;
            string ls_tableex = string.Empty;
            string ls_cols = string.Empty;
            string ls_where = string.Empty;
            string ls_addwhere = string.Empty;

            // sb gathers the master SELECT and, for bills, the detail SELECT, and both are
            // returned together as one script.
            StringBuilder sb = new StringBuilder();
            // Names are upper-cased before matching, so English names match in any casing; ToUpper
            // leaves the Chinese names unchanged.
            switch (as_name.ToUpper())
            {
                case "SHOP_PROVIDER":
                case "PROVIDER":
                case "供应商资料":
                    ls_table = "provider";
                    break;
                case "SHOP_CONTRACT":
                case "供应商合同":
                    ls_table = "contract";
                    break;
                case "PROVIDER_PRICE":
                case "产品目录":
                    ls_table = "provider_price";
                    break;
                case "COMMODITY":
                case "商品资料":
                    ls_table = "commodity";
                    break;
                case "COMMODITY_CHI":
                case "整件组合商品":
                    ls_table = "commodity_chi";
                    break;
                case "COMM_BARCODE":
                case "商品条码":
                    ls_table = "comm_barcode";
                    break;
                case "COMM_SORT":
                case "商品类别":
                    ls_table = "comm_sort";
                    break;
                case "CODE_LIST":
                case "尺码颜色":
                    ls_table = "code_list";
                    // Only the SZ and CL classes of code_list are exchanged.
                    ls_addwhere = " and code_list.class in ('SZ','CL') ";
                    break;
                case "COMMODITY_SIZE":
                case "商品尺码颜色":
                    ls_table = "commodity_size";
                    break; 
                case "COMMODITY_ACC":
                case "商品配料表":
                    ls_table = "commodity_acc";
                    break;
                case "电子称资料":
                    ls_table = "sh_scale";
                    break;
                case "SH_TLD":
                case "PLU资料":
                    ls_table = "sh_tld";
                    break;
                case "SELL_DATA":
                case "商品部门":
                case "部门商品资料":
                    ls_table = "sell_data";
                    break;
                case "进销存扎帐":
                    ls_table = "accdate";
                    break;
                case "SYS_ORGAN":
                case "门店信息":
                    ls_table = "sys_organ";
                    break;
                case "SYS_DEPART":
                case "部门资料":
                case "部门信息":
                case "库房资料":
                    ls_table = "sys_depart";
                    break;
                case "BATCH_CLIENT":
                case "批发客户":
                    ls_table = "batch_client";
                    break;
                case "PERSONNEL":
                case "操作员列表":
                    ls_table = "PERSONNEL";
                    ls_addwhere = string.Empty;
                    break;
                case "OPERATOR_PUR":
                case "操作员权限":
                    ls_table = "OPERATOR_PUR";

                    // When the running module is neither shopexchange nor datamove, permissions
                    // are limited to the Pecker and fox types; those two modules receive every
                    // type. ModuleFileName is lowercased first, so its casing does not matter.
                    ls_addwhere = (NoName.ModuleFileName.ToLower() == "shopexchange" || NoName.ModuleFileName.ToLower() == "datamove") ? string.Empty : @" and OPERATOR_PUR.type in ('Pecker','fox') ";
                    break;
                case "CUR_STOCK":
                case "商品库存":
                    ls_table = "cur_stock";
                    break;
                case "商品特价":
                    ls_table = "pop_info";
                    // Special prices are sent while their end date lies no more than seven days in
                    // the past, and only for organ codes that start with the organ value.
                    ls_addwhere = string.Format(" and pop_info.enddate>=date_add(now(),interval -7 day) and pop_info.organ like '{0}%' ", organ);
                    break;
                case "商品特供价":
                    ls_table = "specicost_info";
                    // Same seven-day window as the special prices, but with no organ filter.
                    ls_addwhere = @" and specicost_info.enddate>=date_add(now(),interval -7 day) ";
                    break;
                case "POSLIST":
                case "收银机列表":
                    ls_table = "poslist";
                    break;
                case "收银员权限":
                    ls_table = "receiver_pur";
                    break;
                case "收银机配置":
                    ls_table = "posetup";
                    break;
                case "收银机键位图":
                    ls_table = "keymap";
                    break;
                case "合同费用":
                    ls_table = "contract_fee";
                    break;
                case "商品订货单":
                case "商品拣货单":
                case "库存修正单":
                case "内部领用单":
                case "赠品入库单":
                case "赠品出库单":
                case "批发出库单":
                case "商品报损单":
                case "商品调拨单":
                case "商品退货单":
                case "商品验收单":
                case "商品配送单":
                case "商品移库单":
                case "商品退库单":
                case "商品进货申请":
                case "商品报溢单":
                    // These bill names share billdata_fath and billdata_chi. The second switch
                    // below adds a bill_type and id-prefix filter for most of them; names it does
                    // not list, such as 商品拣货单, 商品移库单 and 商品进货申请, get only the moditime filter.
                    ls_table = "billdata_fath";
                    ls_tableex = "billdata_chi";
                    break;
                case "进销存票据":
                    ls_table = "billdata_fath";
                    ls_tableex = "billdata_chi";
                    break;
                case "BALANCE_FATH":
                case "厂商结算单":
                    ls_table = "balance_fath";
                    ls_tableex = "balance_chi";
                    break;
                case "ADJUST_FATH":
                case "商品变价明细":
                    ls_table = "adjust_fath";
                    ls_tableex = "adjust_chi";
                    break;
                case "成本调整单":
                case "销售成本调整单":
                case "COSTADJUST_FATH":
                    ls_table = "costadjust_fath";
                    ls_tableex = "costadjust_chi";
                    break;
                case "CHECK_FATH":
                case "商品实盘单":
                    ls_table = "check_fath";
                    ls_tableex = "check_chi";
                    break;
                case "SHOPSELL_FATH":
                case "联营成本对帐单":
                    ls_table = "shopsell_fath";
                    ls_tableex = "shopsell_chi";
                    break;
                case "厂商费用单":
                    ls_table = "fee_fath";
                    ls_tableex = "fee_chi";
                    break;
                case "会员发放登记单":
                    ls_table = "vip_apply_ifo";
                    ls_tableex = "vip_apply_dts";
                    break;
                case "会员续款单":
                    ls_table = "supply_fath";
                    ls_tableex = "supply_chi";
                    break;
                case "会员奖励登记单":
                    ls_table = "encouragemen_fath";
                    ls_tableex = "encouragemen_chi";
                    break;
                case "会员返现登记单":
                    ls_table = "cardinput_fath";
                    ls_tableex = "cardinput_chi";
                    break;
                case "积分兑换登记单":
                    ls_table = "vip_integral_pre_fath";
                    ls_tableex = "vip_integral_pre_chi";
                    break;
                case "收银员缴款单":
                case "CASHERROR_FATH":
                    ls_table = "casherror_fath";
                    ls_tableex = "casherror_chi";
                    break;
                case "会员帐户":
                    ls_table = "vip_books";
                    break;
                case "VIP_CARDS":
                case "会员卡信息":
                    ls_table = "vip_cards";
                    break;
                case "储值卡余额":
                    ls_table = "vip_bags";
                    break;
                case "顾客资料":
                    ls_table = "vip_customers";
                    break;
                case "会员积分":
                    ls_table = "account_integral";
                    break;
                case "会员消费记录":
                    ls_table = "vip_card_jns";
                    break;
                case "SELL_WASTE_ALL":
                case "收银流水":
                    ls_table = "sell_waste_all";
                    break;
                case "付款方式分摊":
                    ls_table = "sell_waste_payment";
                    break;
                case "收银流水备份":
                    ls_table = "sell_waste_bak";
                    break;
                case "RECEIVE_REPO":
                case "收银员对帐表":
                    ls_table = "receive_repo";
                    break;
                case "SHOP_REPO":
                case "商场销售日报":
                case "商场销售报表":
                    ls_table = "shop_repo";
                    break;
                case "ACCOUNT_PROV":
                case "厂商结算明细":
                    ls_table = "account_prov";
                    break;
                case "ACCOUNT":
                case "商品销售明细帐":
                    ls_table = "account";
                    break;
                case "付款记录单":
                    ls_table = "pay_record";
                    break;
                case "CHECK_STOCK_ALL":
                case "商品盘点明细":
                    ls_table = "check_stock_all";
                    break;
                case "WINDOW_CONFIG":
                    // Builds a complete statement and returns at once. ORGAN is read from the MS
                    // entry of system_config, not from window_config, and only rows with moditime
                    // at or after as_lastdate are sent.
                    ls_result = string.Format(@"select
	CORPID,
	(select message from system_config where code='MS') as ORGAN,
	OPERATOR,
	`WINDOW`,
	CODE,
	STATUS,
	MESSAGE,
	TITLE,
	TYPE,
	STATE
	from window_config
	where moditime>='{1}'", as_corpid, as_lastdate);
                    sb.AppendLine(ls_result);
                    return sb.ToString();
                case "电子称条码":
                    // Turns every scale PLU record into a barcode row: the numeric plu is cast to
                    // text as BARCODE, SIZE and COLOR are NULL, and rows with a null or empty code
                    // are skipped. The time test is strictly greater than as_lastdate, unlike the
                    // >= used by the other items.
                    ls_result = string.Format(@"SELECT
	'{0}' AS CORPID,
	cast(plu as char) as BARCODE,
	CODE,
	null as SIZE,
	null as COLOR,
	REMARK
FROM SH_TLD COMM_BARCODE where moditime>'{1}' and code is not null and code<>''", as_corpid, as_lastdate);
                    sb.AppendLine(ls_result);
                    return sb.ToString();
                case "库存汇总":
                    // Sums cur_stock for each shop_comm row of the organ prefix, joining on both
                    // code and depart. The left join keeps items without stock, whose sums are
                    // then NULL. A row is sent when either the shop_comm row or a joined stock row
                    // changed since as_lastdate, and provider falls back to shop_comm.provider
                    // when no stock row names one.
                    ls_result = string.Format(@"select
	shop_comm.KD as ID,
    shop_comm.organ as organ,
    shop_comm.depart,
    shop_comm.code,
    sum(cur_stock.amount) as amount,
    sum(cur_stock.sum_cost) as sum_cost,
    ifnull(max(cur_stock.provider),shop_comm.provider) as provider,
    ifnull(max(cur_stock.jyfs),'') as jyfs,
	shop_comm.kd as KD
from shop_comm left join cur_stock on shop_comm.code=cur_stock.code and shop_comm.depart=cur_stock.depart
where 
	(shop_comm.moditime>='{1}' or cur_stock.moditime>='{1}')
	and shop_comm.organ like '{0}%'
group by
     shop_comm.organ,shop_comm.depart,shop_comm.code,shop_comm.provider", organ, as_lastdate);
                    sb.AppendLine(ls_result);
                    return sb.ToString();
                case "SELLINFO":
                    // Totals sold quantity per code from sell_waste_day lines of the four listed
                    // types. The ifnull term adds sales of combination items: a line whose code is
                    // a commodity_chi id counts as its quantity times commodity_chi.amount for
                    // each component, so 2 packs holding 6 of an item add 12. The join with s2 on
                    // posid and receipt limits the lines to receipts that have a line changed
                    // since as_lastdate in a depart of the organ.
                    ls_result = string.Format(@"select
	sell_waste_day.code,
	sum(sell_waste_day.amount)
	+ ifnull((select sum(s1.amount * commodity_chi.amount) from sell_waste_day s1,commodity_chi where s1.code=commodity_chi.id and commodity_chi.code=sell_waste_day.code),0) as amount
from sell_waste_day inner join sell_waste_day s2 inner join sys_depart 
	on sys_depart.organ='{0}' and s2.moditime>='{1}' and s2.posid=sell_waste_day.posid and s2.receipt=sell_waste_day.receipt and s2.depart=sys_depart.code
where sell_waste_day.type in ('单品销售','退货','赠送','更正')
group by sell_waste_day.code", organ, as_lastdate);
                    sb.AppendLine(ls_result);
                    return sb.ToString();
                case "PROVIDER_PASS":
                    // Sends full rows changed since as_lastdate, with no column mapping.
                    ls_result = string.Format("select * from provider_pass where moditime>='{1}'", organ, as_lastdate);
                    sb.AppendLine(ls_result);
                    return sb.ToString();
                case "扎帐信息":
                case "扎账信息":
                case "ACCDATE":
                    // All three accounting-date names read accdate the same way, with full rows
                    // changed since as_lastdate.
                    ls_result = string.Format("select * from accdate where moditime>='{1}'", organ, as_lastdate);
                    sb.AppendLine(ls_result);
                    return sb.ToString();
                // An unknown name produces no statement.
                default:
                    return string.Empty;
            }

            // 普通表

            if (ls_table == string.Empty) return string.Empty;
            
            // Past this point ls_table is set. syscolumns yields one "name," per column in colid
            // order, leaving out the names in dropcolumn. Line breaks between the rows are
            // stripped next, which gives for example "corpid,code,moditime,".
            ls_result = string.Format(@"select concat(name,',') from syscolumns where tbname='{0}' and name not in ({1}) order by colid", ls_table, dropcolumn);
            ls_cols = sqlconn.GetSQLResult(ls_result).Replace("\r\n", "").Replace("\n", "");
            // The leading comma puts every name between two commas, so the later ",moditime," and
            // ",corpid," replacements match whole column names only, never part of a longer name.
            // A result shorter than 10 characters means the table yielded no usable column list,
            // and the call throws.
            ls_cols = "," + ls_cols;
            if (ls_cols.Length < 10) throw new Exception("获取数据库(" + ls_table + ")字段出错!");

            
            // The WHERE clause is chosen by the original as_name, not the upper-cased one. The
            // listed bill types filter on bill_type and on an id prefix taken from as_bill. Every
            // table that has a moditime column, bill or not, is also limited to rows changed at or
            // after as_lastdate.
            switch (as_name)
            {
                case "库存修正单":
                case "内部领用单":
                case "赠品入库单":
                case "赠品出库单":
                case "批发出库单":
                case "商品报损单":
                case "商品调拨单":
                case "商品退货单":
                case "商品订货单":
                case "商品验收单":
                case "成本调整单":
                case "销售成本调整单":
                case "商品配送单":
                case "商品报溢单":

                    ls_where = string.Format(" where bill_type='{0}' and id like '{1}%' ", as_name, as_bill);
                    if (ls_cols.ToLower().IndexOf(",moditime,") >= 0) ls_where += string.Format(" and moditime>='{0}' ", as_lastdate);
                    break;
                case "商品退库单":
                    // 商品退库单 downloads take three bill types whose import is a sys_depart code
                    // belonging to organ_code, plus the id prefix.
                    ls_where = string.Format(" where bill_type in ('商品退库单','商品调拨单','商品配送单') and import in (select code from sys_depart where organ_code='{1}') and id like '{2}%' ", as_name, organ_code, as_bill);
                    if (ls_cols.ToLower().IndexOf(",moditime,") >= 0) ls_where += string.Format(" and moditime>='{0}' ", as_lastdate);
                    break;
                default:
                    if (ls_cols.ToLower().IndexOf(",moditime,") >= 0) ls_where = string.Format(" where moditime>='{0}' ", as_lastdate);
                    break;
            }

            // as_sqlpre is appended as it stands, so when ls_where is not empty it has to start
            // with an AND.
            if (as_sqlpre != string.Empty) ls_where += as_sqlpre;

            
            // Outside the datamove module, operator permissions replace the moditime column with a
            // kd key built as type,operator,subapp_id. In every other case the next line just
            // removes moditime from the column list, so it is never sent. Both replacements
            // lowercase the list.
            if ((as_name == "OPERATOR_PUR" || as_name == "操作员权限") && NoName.ModuleFileName.ToLower() != "datamove") ls_cols = ls_cols.ToLower().Replace(",moditime,", ",concat(type,',',operator,',',subapp_id) as kd,");
            ls_cols = ls_cols.ToLower().Replace(",moditime,", ",");
            // corpid is sent as the caller's as_corpid literal, not the stored value. Example:
            // ",corpid,code,moditime," becomes ",corpid,code," after the moditime removal and
            // ",'C1' as corpid,code," here. The Substring then drops the first and last
            // characters, giving "'C1' as corpid,code".
            ls_cols = ls_cols.Replace(",corpid,", string.Format(",'{0}' as corpid,", as_corpid));
            ls_cols = ls_cols.Substring(1, ls_cols.Length - 2);


            // The module condition (ls_addwhere) and the is_where member come after the moditime
            // and bill filters. as_where is placed after the whole WHERE clause by the final
            // format.
            ls_where += ls_addwhere;
            if (is_where != string.Empty) ls_where += is_where;

            // The master statement ends with ";\r\n" so that the detail statement can follow it in
            // the same script.
            ls_result = string.Format("select {0} from {1} {2} {3};\r\n", ls_cols, ls_table, ls_where, as_where);
            sb.Append(ls_result);

            // The detail table gets its own column list but no filter of its own: it takes rows
            // whose id appears in the master query built with the same ls_where and as_where, so
            // master and detail always cover the same bills. Unlike the master list, moditime
            // stays in the detail columns.
            if (ls_tableex != string.Empty)
            {
                // 从表
                ls_result = string.Format(@"select concat(name,',') from syscolumns where tbname='{0}' and name not in ({1}) order by colid", ls_tableex, dropcolumn);
                ls_cols = sqlconn.GetSQLResult(ls_result).Replace("\r\n", "").Replace("\n", "");
                ls_cols = "," + ls_cols.ToLower();
                if (ls_cols.Length < 10) throw new Exception("获取数据库字段出错!");

                ls_cols = ls_cols.Replace(",corpid,", string.Format(",'{0}' as corpid,", as_corpid));
                ls_cols = ls_cols.Substring(1, ls_cols.Length - 2);

                ls_result = string.Format("select {0} from {2} where id in (select id from {1} {3} {4});", ls_cols, ls_table, ls_tableex, ls_where, as_where);
                sb.AppendLine(ls_result);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 获取服务器列表
        /// </summary>
        /// <param name="hc"></param>
        /// <returns></returns>
        public override List<xdic> GetServerList(IForestConnection hc)
        {
            // Lists organs in state '正常' whose nature is not 4, ordered by code. The text has no
            // placeholder, so corpid does not filter it. The as cast yields null when the
            // connection returns something other than a List<xdic>.
            string ls_sql = string.Empty;
            ls_sql = string.Format(@"select 
					CORPID,
					BRANCH_ID,
					CODE,
					NAME,
					nature,
					STATE
				from sys_organ
				where nature<>4 and state='正常'
				order by code", corpid);

            List<g.xdic> list = hc.GetSQLJSon(ls_sql) as List<xdic>;
            return list;
        }

        /// <summary>
        /// 后台数据重新计算处理
        /// </summary>
        /// <param name="hc"></param>
        /// <param name="as_billid"></param>
        /// <returns></returns>
        public override bool DataExchangeProcess(IForestConnection hc, string as_billid)
        {
            // Runs up_exchange_process with corpid, the bill id and an empty third argument, and
            // returns the boolean from ExecuteProc unchanged.
            string ls_sql = string.Format("execute up_exchange_process '{0}','{1}',''", corpid, as_billid);

            return hc.ExecuteProc(ls_sql);
        }

        /// <summary>
        /// 上传数据至服务端语句
        /// </summary>
        /// <param name="as_item"></param>
        /// <param name="as_lastdate"></param>
        /// <returns></returns>
        public override string GetUpDataToServerSyntax(string as_item, string as_lastdate)
        {
            // Builds the SELECT that uploads one kind of changed data, rows with moditime at or
            // after as_lastdate. Item names are matched case-sensitively; only the stock item has
            // both upper- and lower-case forms. Any other name goes to the base implementation.
            string ls_result = string.Empty;
            switch (as_item)
            {
                // fPrice, skuPrice and vipPrice are in cents, rounded to whole numbers. skuPrice
                // takes the sell_data price when it is positive, else the commodity price (12.5
                // gives 1250), and 99999 when neither is positive. vipPrice is the selling price
                // unless sys_config["MempriceON"] is 'YES'. In that case a positive sell_data
                // member price below the effective price wins, then a positive commodity MEMPRICE,
                // and last the commodity PRICE.
                case "commodity_price":
                case "commodity_info":
                    // Joins every sell_data row to its commodity, giving one row per organ and
                    // depart listing. For cost, price, member price, provider and nature, a
                    // positive or non-empty sell_data value overrides the commodity value; for
                    // example sell_data.PRICE 0 with commodity PRICE 12.5 gives 12.5. UPC falls
                    // back to main_barcode and then to code. isplu and skuType mark whether a
                    // sh_tld row exists for the code.
                    ls_result = string.Format(@"SELECT
COMMODITY_INFO.CORPID,
SELL_DATA.ORGAN,
SELL_DATA.DEPART,
COMMODITY_INFO.CODE,
IFNULL(COMMODITY_INFO.MAIN_BARCODE,'') AS MAIN_BARCODE,
IFNULL(COMMODITY_INFO.NAME,'') AS NAME,
COMMODITY_INFO.PrepnType,
COMMODITY_INFO.SPEC,
COMMODITY_INFO.SORT,
COMMODITY_INFO.PACKAGE,
COMMODITY_INFO.UNIT,
COMMODITY_INFO.PkgNum,
COMMODITY_INFO.CONVERSION,
(CASE WHEN IFNULL(SELL_DATA.COSTPRICE,0)<=0 THEN COMMODITY_INFO.COSTPRICE ELSE SELL_DATA.COSTPRICE END) AS COSTPRICE,
(CASE WHEN IFNULL(SELL_DATA.PRICE,0)<=0 THEN COMMODITY_INFO.PRICE ELSE SELL_DATA.PRICE END) AS PRICE,
(CASE WHEN IFNULL(SELL_DATA.MEMPRICE,0)<=0 THEN COMMODITY_INFO.MEMPRICE ELSE SELL_DATA.MEMPRICE END) AS MEMPRICE,
COMMODITY_INFO.MINPRICE,
COMMODITY_INFO.BATCHPRICE,
COMMODITY_INFO.INVOICE,
COMMODITY_INFO.TRADEPRICE,
COMMODITY_INFO.INCOMETAX,
COMMODITY_INFO.SALETAX,
COMMODITY_INFO.SPECTAX,
(CASE WHEN IFNULL(SELL_DATA.PROVIDER,'')='' THEN COMMODITY_INFO.PROVIDER ELSE SELL_DATA.PROVIDER END) AS PROVIDER,
COMMODITY_INFO.PRODUCER,
COMMODITY_INFO.KEEPDAY,
COMMODITY_INFO.GRADE,
(CASE WHEN IFNULL(SELL_DATA.NATURE,'')='' THEN COMMODITY_INFO.NATURE ELSE SELL_DATA.NATURE END) AS NATURE,
COMMODITY_INFO.COSTCHECK,
COMMODITY_INFO.OPERATOR,
COMMODITY_INFO.RECDATE,
COMMODITY_INFO.PRICEDATE,
COMMODITY_INFO.STATE,
COMMODITY_INFO.BALANCE,
COMMODITY_INFO.STYLE,
COMMODITY_INFO.OTHERRATE,
COMMODITY_INFO.SPELL,
COMMODITY_INFO.INVALIDDATE,
COMMODITY_INFO.MINSEND,
COMMODITY_INFO.IFPACK,
COMMODITY_INFO.IFSALE,
COMMODITY_INFO.IFSTOCK,
COMMODITY_INFO.IFSPLIT,
COMMODITY_INFO.CXFS,
COMMODITY_INFO.MODITIME,
COMMODITY_INFO.LOSEPRICE,
COMMODITY_INFO.MODITIME_FD,
COMMODITY_INFO.RATE,
COMMODITY_INFO.MARK,
COMMODITY_INFO.FACTORY,
COMMODITY_INFO.SENDAGE,
COMMODITY_INFO.SEASON,
COMMODITY_INFO.IN_DATE,
COMMODITY_INFO.LENGTH,
COMMODITY_INFO.WIDTH,
COMMODITY_INFO.HEIGHT,
COMMODITY_INFO.WEIGHT,
COMMODITY_INFO.TEST_MARKET,
COMMODITY_INFO.COMM_TYPE,
COMMODITY_INFO.JJFS,
COMMODITY_INFO.SDATE_TYPE,
COMMODITY_INFO.SALE_START,
COMMODITY_INFO.SALE_END,
(case when sh_tld.plu is null then 0 else 1 end) as isplu ,
SH_TLD.PLU,
(case when ifnull(commodity_info.upc,'')='' then (case when ifnull(commodity_info.main_barcode,'')='' then commodity_info.code else commodity_info.main_barcode end) else commodity_info.upc end) as UPC,
COMMODITY_INFO.REMARK,
COMMODITY_INFO.AuthorizedNo,
COMMODITY_INFO.ProductCode,
(case when sh_tld.plu is null then '1' else '2' end) as skuType,
round(COMMODITY_INFO.PRICE * 100,0) AS fPrice,
round((CASE WHEN IFNULL(SELL_DATA.PRICE,0)<=0 AND IFNULL(COMMODITY_INFO.PRICE,0)<=0 THEN 99999 
	  WHEN IFNULL(SELL_DATA.PRICE,0)>0 THEN SELL_DATA.PRICE 
	  ELSE COMMODITY_INFO.PRICE 
END)*100,0) AS skuPrice,
ROUND((CASE WHEN '{2}'<>'YES' THEN (CASE WHEN IFNULL(SELL_DATA.PRICE,0)>0 THEN SELL_DATA.PRICE ELSE COMMODITY_INFO.PRICE END)
	  WHEN IFNULL(SELL_DATA.MEMPRICE,0)>0 AND SELL_DATA.MEMPRICE<(CASE WHEN IFNULL(SELL_DATA.PRICE,0)<=0 THEN COMMODITY_INFO.PRICE ELSE SELL_DATA.PRICE END) THEN SELL_DATA.MEMPRICE
	  ELSE (CASE WHEN IFNULL(COMMODITY_INFO.MEMPRICE,0)>0 THEN COMMODITY_INFO.MEMPRICE ELSE COMMODITY_INFO.PRICE END)
END) * 100,0) as vipPrice
FROM SELL_DATA,COMMODITY COMMODITY_INFO left join sh_tld on commodity_info.code=sh_tld.code
WHERE SELL_DATA.CODE=COMMODITY_INFO.CODE
	AND COMMODITY_INFO.CORPID='{0}'
	AND SELL_DATA.CORPID='{0}'
	AND SELL_DATA.CORPID=COMMODITY_INFO.CORPID
	AND (COMMODITY_INFO.MODITIME>='{1}' OR SELL_DATA.MODITIME>='{1}')", corpid, as_lastdate, sys_config["MempriceON"]);
                    break;
                case "zglogin":
                    // Personnel changed since as_lastdate, with ORGAN_CODE taken from the MS entry
                    // of system_config.
                    ls_result = string.Format(@"SELECT
PERSONNEL.CORPID,
(SELECT MESSAGE FROM SYSTEM_CONFIG WHERE CODE='MS') AS ORGAN_CODE,
PERSONNEL.CODE,
PERSONNEL.NAME,
PERSONNEL.PASSWORD,
PERSONNEL.SEX,
PERSONNEL.ID_TYPE,
PERSONNEL.ID_CARD,
PERSONNEL.BIRTHDAY,
PERSONNEL.FOLK,
PERSONNEL.APPOINTMENT,
PERSONNEL.DEPARTMENT,
PERSONNEL.WOKEPHONE,
PERSONNEL.HOMEPHONE,
PERSONNEL.MOBILE,
PERSONNEL.EMAIL,
PERSONNEL.QQ,
PERSONNEL.ADDRESS,
PERSONNEL.INDATE,
PERSONNEL.OUTDATE,
PERSONNEL.STATE,
PERSONNEL.ORGAN,
PERSONNEL.REMARK,
PERSONNEL.OPERATOR,
PERSONNEL.NATURE,
PERSONNEL.TYPE,
PERSONNEL.PUR_GROUP,
PERSONNEL.RECDATE,
PERSONNEL.MODITIME
FROM PERSONNEL where moditime>='{0}'", as_lastdate);
                    break;
                case "commodity":
                    // MAIN_BARCODE falls back to CODE when it is empty. Only the {1} placeholder
                    // appears, so rows are not filtered by company.
                    ls_result = string.Format(@"select
COMMODITY.CORPID,
COMMODITY.CODE,
(case when ifnull(COMMODITY.MAIN_BARCODE,'')='' then COMMODITY.CODE ELSE COMMODITY.MAIN_BARCODE END) AS MAIN_BARCODE,
COMMODITY.NAME,
COMMODITY.PrepnType,
COMMODITY.SPEC,
COMMODITY.SORT,
COMMODITY.PACKAGE,
COMMODITY.UNIT,
COMMODITY.PkgNum,
COMMODITY.CONVERSION,
COMMODITY.COSTPRICE,
COMMODITY.PRICE,
COMMODITY.MEMPRICE,
COMMODITY.MINPRICE,
COMMODITY.BATCHPRICE,
COMMODITY.INVOICE,
COMMODITY.TRADEPRICE,
COMMODITY.INCOMETAX,
COMMODITY.SALETAX,
COMMODITY.SPECTAX,
COMMODITY.PROVIDER,
COMMODITY.PRODUCER,
COMMODITY.KEEPDAY,
COMMODITY.GRADE,
COMMODITY.NATURE,
COMMODITY.COSTCHECK,
COMMODITY.OPERATOR,
COMMODITY.RECDATE,
COMMODITY.PRICEDATE,
COMMODITY.STATE,
COMMODITY.BALANCE,
COMMODITY.STYLE,
COMMODITY.OTHERRATE,
COMMODITY.SPELL,
COMMODITY.INVALIDDATE,
COMMODITY.MINSEND,
COMMODITY.IFPACK,
COMMODITY.IFSALE,
COMMODITY.IFSTOCK,
COMMODITY.IFSPLIT,
COMMODITY.CXFS,
COMMODITY.MODITIME,
COMMODITY.LOSEPRICE,
COMMODITY.MODITIME_FD,
COMMODITY.RATE,
COMMODITY.MARK,
COMMODITY.FACTORY,
COMMODITY.SENDAGE,
COMMODITY.SEASON,
COMMODITY.IN_DATE,
COMMODITY.LENGTH,
COMMODITY.WIDTH,
COMMODITY.HEIGHT,
COMMODITY.WEIGHT,
COMMODITY.TEST_MARKET,
COMMODITY.COMM_TYPE,
COMMODITY.JJFS,
COMMODITY.SDATE_TYPE,
COMMODITY.SALE_START,
COMMODITY.SALE_END,
COMMODITY.UPC,
COMMODITY.REMARK,
COMMODITY.AuthorizedNo,
COMMODITY.ProductCode
from commodity where moditime>='{1}'", corpid, as_lastdate);
                    break;
                case "comm_barcode":
                    ls_result = string.Format(@"select
comm_barcode.CORPID,
comm_barcode.BARCODE,
comm_barcode.CODE,
comm_barcode.BAR_NO,
comm_barcode.BAR_SPEC,
comm_barcode.SIZE,
comm_barcode.COLOR,
comm_barcode.COSTPRICE,
comm_barcode.PRICE,
comm_barcode.MEMPRICE,
comm_barcode.BATCH_PRICE,
comm_barcode.REMARK,
comm_barcode.STATE,
comm_barcode.MODITIME
from comm_barcode where moditime>='{1}'", corpid, as_lastdate);
                    break;
                case "commodity_chi":
                    ls_result = string.Format(@"select
COMMODITY_CHI.CORPID,
COMMODITY_CHI.ID,
COMMODITY_CHI.CODE,
COMMODITY_CHI.AMOUNT,
COMMODITY_CHI.PRESENT_AMOU,
COMMODITY_CHI.COSTPRICE,
COMMODITY_CHI.PRICE,
COMMODITY_CHI.SUM_PRICE,
COMMODITY_CHI.REMARK,
COMMODITY_CHI.MODITIME
from COMMODITY_CHI where moditime>='{1}'", corpid, as_lastdate);
                    break;
                case "sell_data":
                    ls_result = string.Format(@"select
SELL_DATA.CORPID,
SELL_DATA.ORGAN,
SELL_DATA.DEPART,
SELL_DATA.CODE,
SELL_DATA.ACCDATE,
SELL_DATA.COSTPRICE,
SELL_DATA.PRICE,
SELL_DATA.MEMPRICE,
SELL_DATA.BATCHPRICE,
SELL_DATA.EMPHASES,
SELL_DATA.MODIPRICE,
SELL_DATA.ORDERSITE,
SELL_DATA.ORDERTYPE,
SELL_DATA.STYLE,
SELL_DATA.SALE_START,
SELL_DATA.SALE_END,
SELL_DATA.SALE_AMOUNT,
SELL_DATA.SUM_PRICE,
SELL_DATA.AVE_SALE,
SELL_DATA.SAFEDAY,
SELL_DATA.PERIOD,
SELL_DATA.LEADTIME,
SELL_DATA.COEFFICIENT,
SELL_DATA.MIN_STOCK,
SELL_DATA.MAX_STOCK,
SELL_DATA.MODITIME,
SELL_DATA.MODITIME_FD,
SELL_DATA.SALE_PROFIT,
SELL_DATA.ENTERDATE,
SELL_DATA.PROVIDER,
SELL_DATA.STOCK_START,
SELL_DATA.STOCK_END,
SELL_DATA.NATURE,
SELL_DATA.MAST_STOCK,
SELL_DATA.SALEADD,
SELL_DATA.STATE,
SELL_DATA.OPERATOR,
SELL_DATA.KD
from SELL_DATA WHERE MODITIME>='{1}'", corpid, as_lastdate);
                    break;
                case "sh_tld":
                    // ORGAN is a literal: organ, or organ_code when organ is empty. SPLU repeats
                    // the numeric PLU as text.
                    ls_result = string.Format(@"select
SH_TLD.CORPID,
'{0}' as ORGAN,
SH_TLD.PLU,
SH_TLD.CODE,
SH_TLD.ZH,
SH_TLD.PZ,
SH_TLD.CFWB,
SH_TLD.TAXNO,
SH_TLD.BZQ,
SH_TLD.TJQ,
SH_TLD.GDZL,
SH_TLD.JJFS,
SH_TLD.GJBZ,
SH_TLD.DZBZ,
SH_TLD.BQH,
SH_TLD.REMARK,
SH_TLD.MODITIME,
CAST(SH_TLD.PLU AS CHAR) AS SPLU
FROM SH_TLD WHERE MODITIME>='{1}'", organ == string.Empty ? organ_code : organ, as_lastdate);
                    break;
                case "comm_sort":
                    ls_result = string.Format(@"select
COMM_SORT.CORPID,
COMM_SORT.CODE,
COMM_SORT.NAME,
COMM_SORT.SALE_TAX,
COMM_SORT.REMARK,
COMM_SORT.JDL_DK,
COMM_SORT.JDL_SJ,
COMM_SORT.JKV_HYJ,
COMM_SORT.DISCOUNT,
COMM_SORT.PIVOTS,
COMM_SORT.DAYOUT,
COMM_SORT.MODITIME
from comm_sort where moditime>='{0}'", as_lastdate);
                    break;
                case "provider":
                    ls_result = string.Format(@"select
PROVIDER.CORPID,
PROVIDER.CODE,
PROVIDER.NAME,
PROVIDER.CORPORATION,
PROVIDER.POSTCODE,
PROVIDER.LINKMAN,
PROVIDER.FAX,
PROVIDER.ADDRESS,
PROVIDER.PHONE,
PROVIDER.HANDSET,
PROVIDER.BP,
PROVIDER.EMAIL,
PROVIDER.BANK,
PROVIDER.ACCOUNT,
PROVIDER.TAXNUM,
PROVIDER.ENT_TYPE,
PROVIDER.ENT_NATURE,
PROVIDER.CREDIT,
PROVIDER.OPERATOR,
PROVIDER.RECDATE,
PROVIDER.STATE,
PROVIDER.DISC_TYPE,
PROVIDER.NO,
PROVIDER.ORDER_TYPE,
PROVIDER.JYFS,
PROVIDER.MODITIME,
PROVIDER.MANAGER,
PROVIDER.ORGAN_CODE,
PROVIDER.SERVICE_DATE,
PROVIDER.SPELL,
PROVIDER.REMARK,
PROVIDER.UNIONCODE
from provider where moditime>='{0}'", as_lastdate);
                    break;
                case "provider_price":
                    ls_result = string.Format(@"select
PROVIDER_PRICE.CORPID,
PROVIDER_PRICE.ID,
PROVIDER_PRICE.ORGAN,
PROVIDER_PRICE.PROVIDER,
PROVIDER_PRICE.CODE,
PROVIDER_PRICE.COSTPRICE,
PROVIDER_PRICE.PRICE,
PROVIDER_PRICE.MEMPRICE,
PROVIDER_PRICE.RATE,
PROVIDER_PRICE.RATE_BD,
PROVIDER_PRICE.OTHERRATE,
PROVIDER_PRICE.BUSDATE,
PROVIDER_PRICE.AMOUNT,
PROVIDER_PRICE.NOTES,
PROVIDER_PRICE.RECDATE,
PROVIDER_PRICE.TYPE,
PROVIDER_PRICE.ZGCODE,
PROVIDER_PRICE.STATE,
PROVIDER_PRICE.KD
FROM PROVIDER_PRICE
WHERE MODITIME>='{0}'", as_lastdate);
                    break;
                case "sys_organ":
                    ls_result = string.Format(@"select
SYS_ORGAN.CORPID,
SYS_ORGAN.BRANCH_ID,
SYS_ORGAN.CODE,
SYS_ORGAN.NAME,
SYS_ORGAN.CENTERID,
SYS_ORGAN.DEPART_PRICE,
SYS_ORGAN.DEPART_AREA,
SYS_ORGAN.NATURE,
SYS_ORGAN.STATE,
SYS_ORGAN.ACREAGE,
SYS_ORGAN.SELLERS,
SYS_ORGAN.ADDRESS,
SYS_ORGAN.DISTANCE,
SYS_ORGAN.STYLE,
SYS_ORGAN.TEL,
SYS_ORGAN.SHOPKEEPER,
SYS_ORGAN.TEL1,
SYS_ORGAN.SERVER,
SYS_ORGAN.DBNAME,
SYS_ORGAN.SERVERIP,
SYS_ORGAN.MANAGER,
SYS_ORGAN.TEL2,
SYS_ORGAN.FAX,
SYS_ORGAN.SETUPTIME,
SYS_ORGAN.RUNTIME,
SYS_ORGAN.OPENTIME,
SYS_ORGAN.PC_AMOU,
SYS_ORGAN.POS_AMOU,
SYS_ORGAN.FTPPATH,
SYS_ORGAN.BANK,
SYS_ORGAN.ACCOUNT,
SYS_ORGAN.TAXNUM,
SYS_ORGAN.MAIN_STORE,
SYS_ORGAN.PROCE_PLACE,
SYS_ORGAN.SEND_MODE,
SYS_ORGAN.FINANCE,
SYS_ORGAN.CLIENT,
SYS_ORGAN.PROVIDER,
SYS_ORGAN.STORE_ORGAN
from SYS_ORGAN WHERE MODITIME>='{0}'", as_lastdate);
                    break;
                case "sys_depart":
                    ls_result = string.Format(@"select
SYS_DEPART.CORPID,
SYS_DEPART.ORGAN,
SYS_DEPART.CODE,
SYS_DEPART.NAME,
SYS_DEPART.GRADE,
SYS_DEPART.NATURE,
SYS_DEPART.ACREAGE,
SYS_DEPART.SELLERS,
SYS_DEPART.STATE,
SYS_DEPART.BRANCH_ID,
SYS_DEPART.PERIOD,
SYS_DEPART.IFPROCESS,
SYS_DEPART.ORGAN_CODE
from SYS_DEPART WHERE MODITIME>='{0}'", as_lastdate);
                    break;
                case "pop_info":
                    // Promotions are sent when the promotion or its commodity changed since
                    // as_lastdate and the end date is no more than two months back. Times are
                    // padded by prefixing '0' and keeping the right five characters, so '9:30'
                    // becomes '09:30'; empty start and end times become '00:00' and '23:59'.
                    // status is 1 while the end date is not before the start date or today, else
                    // -1. In that second case jd_ENDDATE is a fixed far date, and the jd_ times
                    // add ':00' or ':59' seconds.
                    ls_result = string.Format(@"select 
POP_INFO.CORPID,
POP_INFO.BILLID,
POP_INFO.VIP_TYPE,
POP_INFO.ORGAN,
POP_INFO.DEPART,
POP_INFO.CODE,
POP_INFO.SPEC_PRICE,
POP_INFO.AGIO,
date_format(POP_INFO.STARTDATE,'%Y-%m-%d') as STARTDATE,
(case when ifnull(POP_INFO.STARTTIME,'')='' then '00:00' else right(concat('0',POP_INFO.STARTTIME),5) end) AS STARTTIME,
date_format(POP_INFO.ENDDATE,'%Y-%m-%d') as ENDDATE,
(case when ifnull(POP_INFO.ENDTIME,'')='' then '23:59' else right(concat('0',POP_INFO.ENDTIME),5) END) AS ENDTIME,
POP_INFO.MINAMOU_BUY,
POP_INFO.MAXAMOU_BUY,
POP_INFO.AMOUNT,
POP_INFO.LOW_AGIO,
POP_INFO.SUM_SELL,
POP_INFO.TYPE,
POP_INFO.BILL_TYPE,
POP_INFO.KD,
POP_INFO.REMARK,
POP_INFO.MODITIME,
(CASE when POP_INFO.ENDDATE>=POP_INFO.STARTDATE AND POP_INFO.ENDDATE>=DATE_FORMAT(NOW(),'%Y-%m-%d') THEN 1 ELSE -1 END) as status,
date_format((CASE when POP_INFO.ENDDATE>=POP_INFO.STARTDATE AND POP_INFO.ENDDATE>=DATE_FORMAT(NOW(),'%Y-%m-%d') THEN POP_INFO.ENDDATE ELSE '2099-12-31' END),'%Y-%m-%d') as jd_ENDDATE,
concat((case when ifnull(POP_INFO.STARTTIME,'')='' then '00:00' else right(concat('0',POP_INFO.STARTTIME),5) end),':00') AS jd_STARTTIME,
concat((case when ifnull(POP_INFO.ENDTIME,'')='' then '23:59' else right(concat('0',POP_INFO.ENDTIME),5) END),':59') AS jd_ENDTIME
from pop_info,commodity
where (pop_info.moditime>='{0}' or commodity.moditime>='{0}')
	and commodity.code=pop_info.code
	and pop_info.enddate>=date_add(now(),interval -2 month);", as_lastdate);
                    break;
                case "scale_set":
                    // Returns at most one value: the sys_hjtm setting of the POS whose POSLIST
                    // type is MAXPOS, and only when it changed since as_lastdate.
                    ls_result = string.Format(@"select
POSETUP.VALUE
from POSETUP,POSLIST
WHERE POSLIST.TYPE='MAXPOS' and POSETUP.POSID=POSLIST.POSID
	AND POSETUP.ITEM='sys_hjtm' and POSETUP.MODITIME>='{0}' limit 1", as_lastdate);
                    break;
                case "vip_cards":
                    // Each card row carries the holder's name, mobile and address from
                    // vip_customers, and a change in either table resends the card. Null start and
                    // stop dates get fixed defaults, and validType is '1' only when the card state
                    // is '正常'.
                    ls_result = string.Format(@"select
VIP_CARDS.BOOK_ID,
VIP_CARDS.CARD_ID,
VIP_CARDS.CARD_FACE,
VIP_CARDS.customer_id,
VIP_CARDS.card_type,
VIP_CARDS.AGENT_TYPE,
VIP_CARDS.vip_type,
VIP_CARDS.PASSWORD,
IFNULL(VIP_CARDS.STARTDATE,'2000-01-01') AS STARTDATE,
VIP_CARDS.ENDDATE,
IFNULL(VIP_CARDS.STOPDATE,'2099-12-31') AS STOPDATE,
VIP_CARDS.OPERATOR,
VIP_CARDS.STATE,
VIP_CARDS.RECDATE,
VIP_CARDS.INTEGRAL_STATE,
VIP_CARDS.INTEGRAL,
VIP_CARDS.INTEGRAL_ALL,
VIP_CARDS.CARD_MONEY,
VIP_CARDS.ORGAN,
VIP_CARDS.REMARK,
VIP_CARDS.VALITIME,
VIP_CARDS.LRC,
(case when vip_cards.state!='正常' then '-1' else '1' end) as validType,
VIP_CUSTOMERS.NAME,
VIP_CUSTOMERS.MOBILE,
VIP_CUSTOMERS.ADDRESS,
VIP_CARDS.MODITIME AS MODITIME
FROM VIP_CARDS LEFT JOIN VIP_CUSTOMERS ON VIP_CARDS.CUSTOMER_ID=VIP_CUSTOMERS.ID
WHERE (VIP_CARDS.MODITIME>='{0}' OR VIP_CUSTOMERS.MODITIME>='{0}')", as_lastdate);
                    break;
                case "salefq_rule":
                    // Only rule rows are sent: an empty BILLID and the listed BILL_TYPE.
                    // STARTTIME1 and ENDTIME1 add ':00' and ':59' seconds.
                    ls_result = string.Format(@"SELECT
	SALEFQ_INFO.CORPID,
	SALEFQ_INFO.ID,
	SALEFQ_INFO.BILLID,
	SALEFQ_INFO.DEPART,
	SALEFQ_INFO.CODE,
	SALEFQ_INFO.VIP_TYPE,
	SALEFQ_INFO.TTYPE,
	SALEFQ_INFO.UNIT,
	SALEFQ_INFO.SUM_SELL,
	SALEFQ_INFO.MONEY_PRE,
	SALEFQ_INFO.MAX_AMOU,
	SALEFQ_INFO.STARTDATE,
	SALEFQ_INFO.STARTTIME,
	SALEFQ_INFO.ENDDATE,
	SALEFQ_INFO.ENDTIME,
	SALEFQ_INFO.PARM,
	SALEFQ_INFO.STATE,
	SALEFQ_INFO.TYPE,
	SALEFQ_INFO.SPFW,
	SALEFQ_INFO.BILL_TYPE,
	SALEFQ_INFO.KD,
	SALEFQ_INFO.REMARK,
	SALEFQ_INFO.MODITIME,
	concat(SALEFQ_INFO.STARTTIME,':00') as STARTTIME1,
	concat(SALEFQ_INFO.ENDTIME,':59') as ENDTIME1
FROM SALEFQ_INFO
WHERE SALEFQ_INFO.MODITIME>='{0}' AND SALEFQ_INFO.BILLID='' and SALEFQ_INFO.BILL_TYPE='促销送券规则设置'", as_lastdate);

                    break;
                case "salefq_info":
                    ls_result = string.Format(@"SELECT
	SALEFQ_INFO.CORPID,
	SALEFQ_INFO.ID,
	SALEFQ_INFO.BILLID,
	SALEFQ_INFO.DEPART,
	SALEFQ_INFO.CODE,
	SALEFQ_INFO.VIP_TYPE,
	SALEFQ_INFO.TTYPE,
	SALEFQ_INFO.UNIT,
	SALEFQ_INFO.SUM_SELL,
	SALEFQ_INFO.MONEY_PRE,
	SALEFQ_INFO.MAX_AMOU,
	SALEFQ_INFO.STARTDATE,
	SALEFQ_INFO.STARTTIME,
	SALEFQ_INFO.ENDDATE,
	SALEFQ_INFO.ENDTIME,
	SALEFQ_INFO.PARM,
	SALEFQ_INFO.STATE,
	SALEFQ_INFO.TYPE,
	SALEFQ_INFO.SPFW,
	SALEFQ_INFO.BILL_TYPE,
	SALEFQ_INFO.KD,
	SALEFQ_INFO.REMARK,
	SALEFQ_INFO.MODITIME
FROM SALEFQ_INFO
WHERE SALEFQ_INFO.MODITIME>='{0}'", as_lastdate);
                    break;
                case "STOCK_AMOU":
                case "stock_amou":
                case "stock_info":
                    // One row per shop_comm organ, depart and code changed since as_lastdate, with
                    // stock summed from cur_stock for the same code and organ. COSTPRICE is
                    // SUM_COST/AMOUNT rounded to 4 places, so 100/8 gives 12.5; MySQL yields NULL
                    // when the amount total is zero or there is no stock. The organ line inside
                    // the SQL is a comment, so the organ argument does not narrow the rows.
                    ls_result = string.Format(@"SELECT
SHOP_COMM.CORPID,
SHOP_COMM.ORGAN,
SHOP_COMM.DEPART,
COMMODITY.CODE,
'' AS ACCEPTID,
SUM(CUR_STOCK.AMOUNT) AS AMOUNT,
SUM(CUR_STOCK.AMOUNT) AS STOCK_AMOU,
ROUND(SUM(CUR_STOCK.SUM_COST) / SUM(CUR_STOCK.AMOUNT),4) AS COSTPRICE,
SUM(CUR_STOCK.SUM_COST) AS SUM_COST,
SUM(CUR_STOCK.SUM_PRICE) AS SUM_PRICE,
NULL AS MAKEDATE,
NULL AS VALIDATE,
NULL AS BUSDATE,
COMMODITY.PROVIDER,
NULL AS PRIORITY,
COMMODITY.MAIN_BARCODE AS BARCODE,
'A' AS ACCTYPE,
'经销' AS JYFS,
COMMODITY.INCOMETAX AS TAX,
0 AS COST_STATU
FROM COMMODITY,SHOP_COMM LEFT JOIN CUR_STOCK ON CUR_STOCK.CODE=SHOP_COMM.CODE and CUR_STOCK.ORGAN=SHOP_COMM.ORGAN
WHERE SHOP_COMM.MODITIME>='{1}'
	-- AND SHOP_COMM.ORGAN='{0}'
	AND COMMODITY.CODE=SHOP_COMM.CODE
group by 
	SHOP_COMM.CORPID,
	SHOP_COMM.ORGAN,
	SHOP_COMM.DEPART,
	COMMODITY.CODE,
	COMMODITY.PROVIDER,
	COMMODITY.MAIN_BARCODE,
	COMMODITY.INCOMETAX", organ, as_lastdate);
                    break;
                case "shop_comm":
                    // STOCK_AMOU subtracts day sales from stored stock. It takes the cur_stock
                    // total for the code and depart, minus sell_waste_day quantities of the four
                    // listed types, minus combination sales (a pack line times its
                    // commodity_chi.amount). Stock 50, 5 sold singly and 2 packs of 6 give 50-5-12
                    // = 33. A row is sent when sell_data, the commodity, its shop_comm row or a
                    // matching sales line changed since as_lastdate, and only for organs whose
                    // branch_id is organ. The price CASEs repeat in GROUP BY because they are
                    // grouped expressions.
                    ls_result = string.Format(@"SELECT
SELL_DATA.CORPID,
SELL_DATA.ORGAN,
SELL_DATA.DEPART,
SELL_DATA.CODE,
COMMODITY.MAIN_BARCODE,
COMMODITY.NAME,
COMMODITY.SORT,
COMMODITY.SPEC,
COMMODITY.UNIT,
SELL_DATA.ACCDATE,
(CASE WHEN IFNULL(SELL_DATA.COSTPRICE,0)<=0 THEN COMMODITY.COSTPRICE ELSE SELL_DATA.COSTPRICE END) AS COSTPRICE,
(CASE WHEN IFNULL(SELL_DATA.PRICE,0)<=0 THEN COMMODITY.PRICE ELSE SELL_DATA.PRICE END) AS PRICE,
(CASE WHEN IFNULL(SELL_DATA.MEMPRICE,0)<=0 THEN COMMODITY.MEMPRICE ELSE SELL_DATA.MEMPRICE END) AS MEMPRICE,
SELL_DATA.BATCHPRICE,
0 as SPEC_COSTPRICE,
0 as SPEC_PRICE,
0 as AGIO,
ifnull(sum(CUR_STOCK.AMOUNT),0)
	- ifnull((SELECT SUM(sell_waste_day.amount) FROM sell_waste_day WHERE sell_waste_day.CODE=SELL_DATA.code and sell_waste_day.depart=SELL_DATA.depart and sell_waste_day.TYPE IN ('单品销售','更正','退货','赠送') ),0) 
	- ifnull((select sum(sell_waste_day.amount * commodity_chi.amount) from sell_waste_day,commodity_chi where commodity_chi.code=SELL_DATA.code and sell_waste_day.code=commodity_chi.id and sell_waste_day.depart=SELL_DATA.depart) ,0) as STOCK_AMOU,
ifnull(sum(CUR_STOCK.SUM_COST),0) as STOCK_COST,
ifnull(commodity_abc.amount,0) AS AMOUNT,
ifnull(commodity_abc.sum_cost,0) AS SUM_COST,
ifnull(commodity_abc.sum_price,0) AS SUM_PRICE,
0 AS TJ_AMOU,
0 AS TJ_COST,
0 AS TJ_PRICE,
0 AS DAY_SALE,
0 as LAST_JAMOU,
SELL_DATA.EMPHASES,
SELL_DATA.MODIPRICE,
SELL_DATA.ORDERSITE,
SELL_DATA.ORDERTYPE,
SELL_DATA.STYLE,
SELL_DATA.SALE_START,
SELL_DATA.SALE_END,
SELL_DATA.SALE_AMOUNT,
SELL_DATA.AVE_SALE,
SELL_DATA.SAFEDAY,
SELL_DATA.PERIOD,
SELL_DATA.LEADTIME,
SELL_DATA.COEFFICIENT,
SELL_DATA.MIN_STOCK,
SELL_DATA.MAX_STOCK,
SELL_DATA.MODITIME,
SELL_DATA.MODITIME_FD,
SELL_DATA.SALE_PROFIT,
SELL_DATA.ENTERDATE,
SELL_DATA.PROVIDER,
SELL_DATA.STOCK_START,
SELL_DATA.STOCK_END,
SELL_DATA.NATURE,
SELL_DATA.MAST_STOCK,
SELL_DATA.SALEADD,
SELL_DATA.STATE,
SELL_DATA.OPERATOR,
SELL_DATA.KD
FROM COMMODITY,SELL_DATA LEFT JOIN CUR_STOCK ON CUR_STOCK.CODE=SELL_DATA.CODE AND CUR_STOCK.DEPART=SELL_DATA.DEPART
	left join COMMODITY_ABC ON COMMODITY_ABC.CODE=SELL_DATA.CODE AND COMMODITY_ABC.ORGAN=SELL_DATA.ORGAN
WHERE COMMODITY.CODE=SELL_DATA.CODE
	and (SELL_DATA.MODITIME>='{1}' or COMMODITY.MODITIME>='{1}'
			or exists(select 1 from shop_comm where shop_comm.moditime>='{1}' and shop_comm.kd=sell_data.kd)
			or exists(select 1 from sell_waste_day left join commodity_chi on sell_waste_day.code=commodity_chi.id 
				where sell_waste_day.moditime>='{1}' and (sell_waste_day.code=SELL_DATA.code or commodity_chi.code=SELL_DATA.code) 
					and sell_waste_day.TYPE IN ('单品销售','更正','退货','赠送') and sell_waste_day.depart=SELL_DATA.depart)) 
	and exists(select 1 from sys_organ where sys_organ.branch_id='{0}' and sys_organ.code=SELL_DATA.organ)
GROUP BY 
	SELL_DATA.CORPID,
	SELL_DATA.ORGAN,
	SELL_DATA.DEPART,
	SELL_DATA.CODE,
	COMMODITY.MAIN_BARCODE,
	COMMODITY.NAME,
	COMMODITY.SORT,
	COMMODITY.SPEC,
	COMMODITY.UNIT,
	SELL_DATA.ACCDATE,
	(CASE WHEN IFNULL(SELL_DATA.COSTPRICE,0)<=0 THEN COMMODITY.COSTPRICE ELSE SELL_DATA.COSTPRICE END),
	(CASE WHEN IFNULL(SELL_DATA.PRICE,0)<=0 THEN COMMODITY.PRICE ELSE SELL_DATA.PRICE END),
	(CASE WHEN IFNULL(SELL_DATA.MEMPRICE,0)<=0 THEN COMMODITY.MEMPRICE ELSE SELL_DATA.MEMPRICE END),
	SELL_DATA.BATCHPRICE,
	ifnull(commodity_abc.amount,0),
	ifnull(commodity_abc.sum_cost,0),
	ifnull(commodity_abc.sum_price,0),
	SELL_DATA.EMPHASES,
	SELL_DATA.MODIPRICE,
	SELL_DATA.ORDERSITE,
	SELL_DATA.ORDERTYPE,
	SELL_DATA.STYLE,
	SELL_DATA.SALE_START,
	SELL_DATA.SALE_END,
	SELL_DATA.SALE_AMOUNT,
	SELL_DATA.AVE_SALE,
	SELL_DATA.SAFEDAY,
	SELL_DATA.PERIOD,
	SELL_DATA.LEADTIME,
	SELL_DATA.COEFFICIENT,
	SELL_DATA.MIN_STOCK,
	SELL_DATA.MAX_STOCK,
	SELL_DATA.MODITIME,
	SELL_DATA.MODITIME_FD,
	SELL_DATA.SALE_PROFIT,
	SELL_DATA.ENTERDATE,
	SELL_DATA.PROVIDER,
	SELL_DATA.STOCK_START,
	SELL_DATA.STOCK_END,
	SELL_DATA.NATURE,
	SELL_DATA.MAST_STOCK,
	SELL_DATA.SALEADD,
	SELL_DATA.STATE,
	SELL_DATA.OPERATOR,
	SELL_DATA.KD
", organ, as_lastdate);
                    break;
                case "sale_info":
                    ls_result = string.Format(@"select organ,depart,code,amount,sum_sell from sell_info where moditime>='{1}';", organ, as_lastdate);
                    break;
                default:
                    // Any other item, including a differently cased name, is handled by the base
                    // class.
                    ls_result = base.GetUpDataToServerSyntax(as_item, as_lastdate);
                    break;
            }

            return ls_result;
        }

        /// <summary>
        /// 单据上传(服务器)
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="item"></param>
        /// <param name="lastdate"></param>
        public override List<xdic> GetSendSEObject(IForestConnection sc, string item, string lastdate)
        {
            // Returns rows for three upload items, matched after ToUpper. Any other item leaves
            // ls_sql empty, and the method then returns null without using the connection.
            string ls_sql = string.Empty;
            List<xdic> result = null;

            switch (item.ToUpper())
            {
                case "PERSONNEL":
                    // The first half turns deletion records in D_DATADEL (tbname personnel, state
                    // 1) into personnel-shaped rows with blanked details and STATE '删除'. The
                    // second half sends live rows of type '用户'. Both halves must keep the same
                    // column count and order for UNION ALL.
                    ls_sql = string.Format(@"select
	PERSONNEL.CORPID,
	PERSONNEL.CODE,
	'' AS NAME,
	'' AS PASSWORD,
	NULL AS SEX,
	NULL AS ID_TYPE,
	NULL AS ID_CARD,
	NULL AS BIRTHDAY,
	NULL AS FOLK,
	NULL AS APPOINTMENT,
	NULL AS DEPARTMENT,
	NULL AS WORKPHONE,
	NULL AS HOMEPHONE,
	NULL AS MOBILE,
	NULL AS EMAIL,
	NULL AS QQ,
	NULL AS ADDRESS,
	NULL AS INDATE,
	NULL AS OUTDATE,
	'删除' AS STATE,
	(select message from system_config where code='MS') as ORGAN,
	'' REMARK,
	'' as OPERATOR,
	'' as NATURE,
	'' as APPNAME,
	'' as TYPE,
	'' as PUR_GROUP,
	'' as receive_group,
	null as RECDATE,
	PERSONNEL.MODITIME
from D_DATADEL PERSONNEL
WHERE PERSONNEL.TBNAME='personnel' AND PERSONNEL.STATE=1 AND PERSONNEL.MODITIME>='{0}'
UNION ALL
select
	PERSONNEL.CORPID,
	PERSONNEL.CODE,
	PERSONNEL.NAME,
	PERSONNEL.PASSWORD,
	PERSONNEL.SEX,
	PERSONNEL.ID_TYPE,
	PERSONNEL.ID_CARD,
	PERSONNEL.BIRTHDAY,
	PERSONNEL.FOLK,
	PERSONNEL.APPOINTMENT,
	PERSONNEL.DEPARTMENT,
	PERSONNEL.WORKPHONE,
	PERSONNEL.HOMEPHONE,
	PERSONNEL.MOBILE,
	PERSONNEL.EMAIL,
	PERSONNEL.QQ,
	PERSONNEL.ADDRESS,
	PERSONNEL.INDATE,
	PERSONNEL.OUTDATE,
	PERSONNEL.STATE,
	(select message from system_config where code='MS') as ORGAN,
	PERSONNEL.REMARK,
	PERSONNEL.OPERATOR,
	PERSONNEL.NATURE,
	PERSONNEL.APPNAME,
	PERSONNEL.TYPE,
	PERSONNEL.PUR_GROUP,
	ifnull(PERSONNEL.receive_group,'') as receive_group,
	PERSONNEL.RECDATE,
	PERSONNEL.MODITIME
from PERSONNEL
where PERSONNEL.moditime>='{0}' and PERSONNEL.type='用户'", lastdate);
                    break;

                case "PROVIDER_PASS":
                    ls_sql = string.Format("select * from provider_pass where moditime>='{0}'", lastdate);
                    break;
                case "SYS_DEVICE":
                    ls_sql = string.Format("select CORPID,APPNAME,DEVID,DEVFACE,MARK,MODEL,IMEI,PHONE,MAC,IPADDRESS,UserId,UserName,state,remark,moditime,firstregist_time,lastlogin_time,losedate from sys_device where moditime>='{0}'", lastdate);
                    break;
            }

            // Without a statement the result stays null.
            if (ls_sql != string.Empty) result = sc.GetSQLJSon(ls_sql) as List<xdic>;
            return result;
        }

        /// <summary>
        /// 获取平台推送数据时间
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="rs"></param>
        /// <returns></returns>
        public override xdic GetPushApplicationDataTime(IForestConnection sc, xdic rs)
        {
            string ls_sql = string.Empty;
            xdic result = null;

            // Reads the ms_updown row keyed by type PushApplicationData, depart equal to rs organ
            // and tbname equal to rs type. It returns that row's moditime as lastdate and the
            // database server's current time as nowdate, or null when no row exists.
            // SetPushApplicationDataTime writes the same key.
            ls_sql = string.Format("select moditime as lastdate,date_format(now(),'%Y-%m-%d %H:%i:%s') as nowdate from ms_updown where type='PushApplicationData' and depart='{0}' and tbname='{1}' limit 1", SqlText(rs.GetString("organ")), SqlText(rs.GetString("type")));
            List<xdic> list = sc.GetSQLJSon(ls_sql) as List<xdic>;
            if (list != null && list.Count > 0) result = list[0];
            return result;
        }

        /// <summary>
        /// 上传到服务器
        /// </summary>
        /// <param name="hc"></param>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public override bool UpdataToServer(IForestConnection hc, object[] obj1)
        {
            // Writes each uploaded change document into datachange_fath and datachange_chi of
            // hc.Database. Every document is added to one script that runs as a single
            // transaction, so either all documents are stored or none.
            string ls_sql = string.Empty;
            StringBuilder sb_sql = new StringBuilder();
            string as_id = string.Empty;
            bool lb_ok = false;

            // The foreach casts every element to xdic, so an element of another type throws; null
            // elements pass the cast and are skipped.
            foreach (xdic rs in obj1)
            {
                if (rs == null) continue;
                as_id = rs.GetString("id");
                // A document without an id is skipped entirely.
                if (as_id == string.Empty) continue;

                // 删除同号
                ls_sql = string.Format("delete from {0}.datachange_fath where id='{1}';delete from {0}.datachange_chi where id='{1}';", hc.Database, SqlText(as_id));

                // Master and detail rows with the same id are deleted before the insert, so
                // resending a document replaces it rather than duplicating it.
                sb_sql.AppendLine(ls_sql);
                // Only the listed master columns are written.
                ls_sql = ForestJson.to_sql(rs, hc.Database + ".datachange_fath", "", "corpid,id,command,billid,organ,depart,export,import,client,parm,remark,operator,recdate", "", ";", 0);
                sb_sql.AppendLine(ls_sql);

                // Detail lines with an empty code, or an amount outside ±9999999, are dropped. The
                // filter is lazy but yields the same xdic objects, so the date cleanup below
                // changes the rows that to_sql writes afterwards.
                var detail = ((rs["detail"] as object[])).Where(row => (row as xdic).GetDecimal("amount") < 9999999 && (row as xdic).GetDecimal("amount") > -9999999 && (row as xdic).GetString("code") != string.Empty);
                var detail1 = detail.Where(row => !base_function.IsDateTime((row as xdic).GetString("makedate")) || !base_function.IsDateTime((row as xdic).GetString("expiredate")));
                foreach (xdic row1 in detail1 ?? new object[0])
                {
                    if (row1 == null) continue;
                    // makedate and expiredate are kept only when they parse as a date and are
                    // exactly 10 characters long. Any other value, including one that has a time
                    // part, is removed from the row.
                    if (!base_function.IsDateTime(row1.GetString("makedate")) || row1.GetString("makedate").Length != 10) row1.Remove("makedate");
                    if (!base_function.IsDateTime(row1.GetString("expiredate")) || row1.GetString("expiredate").Length != 10) row1.Remove("expiredate");
                }
                    
                ls_sql = ForestJson.to_sql(detail, hc.Database + ".datachange_chi", "", "id,line_no,code,barcode,amount,costprice,sale_price,makedate,expiredate", "", ";", 0);

                sb_sql.AppendLine(ls_sql);
            }

            // On failure the whole script is saved under Temp, named after the id of the last
            // document processed. Then the connection's exception is thrown, or one built from
            // ErrorMessage.
            lb_ok = hc.ExecuteSQLTransaction(sb_sql.ToString());
            if (!lb_ok)
            {
                File.WriteAllText(NoName.ApplicationPath + "\\Temp\\" + as_id + ".sql", sb_sql.ToString(), Encoding.Default);
                throw hc.ex ?? new Exception(hc.ErrorMessage);
            }

            return lb_ok;
        }

        /// <summary>
        /// 上传客户销售单到服务器
        /// </summary>
        /// <param name="hc"></param>
        /// <param name="func"></param>
        /// <param name="obj1"></param>
        public override bool UpdataToServer(IForestConnection hc, string func, object[] obj1)
        {
            // Stores customer sales (func client_sell) as wholesale sell bills. Each sale gets a
            // new server bill id, its lines go to sell_chi and its header to sell_fath, and its
            // tenders are added to payment columns. Each bill is then verified by up_sell_verify.
            // Any other func writes nothing and returns true.
            StringBuilder sb_sql = new StringBuilder();
            string ls_sql = string.Empty;
            string bill_type = "bill_072";
            string ls_corpid = string.Empty;
            string as_id = string.Empty;
            string ls_exists = string.Empty;
            string as_organ_code = string.Empty;
            string ls_header = string.Empty;
            string ls_pay = string.Empty;

            // The company id read from unpointx.system_config selects the db<corpid> schema, and
            // an empty one throws. This changes hc.Database on the connection, and every later
            // statement is qualified with it.
            ls_sql = @"select message from unpointx.system_config where code='CORPID'";
            ls_corpid = hc.GetString(ls_sql);
            if (ls_corpid == string.Empty) throw new ServerWarningException("获取系统配置失败!");
            hc.Database = "db" + ls_corpid;

            ls_sql = string.Format("select message from {0}.system_config where code='MS' ", hc.Database);
            as_organ_code = hc.GetString(ls_sql);
            // ls_header is xapi.right applied to the organ code with 2; it is passed to
            // GetServerBillid as the bill-number header.
            ls_header = xapi.right(as_organ_code, 2);

            if (func == "client_sell")
            {
                foreach (xdic rs in obj1)
                {
                    if (rs == null) continue;
                    // sb_sql holds one sale at a time: it is cleared for each sale and run as its
                    // own transaction. A failure therefore stops the loop after the earlier sales
                    // have already been committed.
                    sb_sql.Clear();

                    // The bill id is requested before the duplicate check below, so a resent sale
                    // still uses up a bill number.
                    as_id = hc.GetServerBillid(ls_corpid, bill_type, ls_header);
                    if (as_id == string.Empty) throw new ServerWarningException("获取票据号失败!");

                    // Every sale has to carry a salesitems array. Each line is stamped with the
                    // company, the new bill id, zero costs, a new lowercase GUID kd and tick 100.
                    foreach (xdic r1 in (rs["salesitems"] as object[]))
                    {
                        if (r1 == null) continue;

                        r1["corpid"] = ls_corpid;
                        r1["id"] = as_id;
                        r1["costprice"] = 0;
                        r1["spec_costprice"] = 0;
                        // Quantity and total are multiplied by returngoods: amount 2, sum_sell 10
                        // and returngoods -1 give -2 and -10, and client_price and batch_price
                        // both become -10 / -2 = 5.00. Decimal division means a line with amount 0
                        // throws and ends the call. Lines whose amount and total end up with
                        // opposite signs are logged to a timestamped errsave file under logs but
                        // are still saved.
                        r1["amount"] = r1.GetDecimal("amount") * rs.GetInt32("returngoods");
                        r1["sum_sell"] = r1.GetDecimal("sum_sell") * rs.GetInt32("returngoods");
                        r1["client_price"] = Math.Round(r1.GetDecimal("sum_sell") / r1.GetDecimal("amount"),2);
                        r1["batch_price"] = Math.Round(r1.GetDecimal("sum_sell") / r1.GetDecimal("amount"), 2);

                        r1["kd"] = base_function.GenerateGUID().ToLower();
                        r1["tick"] = 100;

                        if ((r1.GetDecimal("amount") > 0 && r1.GetDecimal("sum_sell") < 0) || (r1.GetDecimal("amount") < 0 && r1.GetDecimal("sum_sell") > 0)) File.WriteAllText(NoName.ApplicationPath + @"\logs\errsave_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt", xjson.to_string(rs));
                    }

                    ls_sql = ForestJson.to_sql(rs["salesitems"], hc.Database + ".sell_chi", "", "corpid,id,code,barcode,amount,costprice,spec_costprice,price,client_price,batch_price,remark,kd,tick", "", ";", 0);


                    sb_sql.AppendLine(ls_sql);

                    // After the insert, each line's cost and nature come from its commodity,
                    // overwriting the 0 set above. Natures starting with '联营' take the commodity
                    // rate, all others the commodity cost price.
                    ls_sql = string.Format(@"update {0}.sell_chi inner join {0}.commodity commodity on commodity.code={0}.sell_chi.code
						set {0}.sell_chi.costprice=(case when commodity.nature like '联营%' then commodity.rate else commodity.costprice end),{0}.sell_chi.nature=commodity.nature
						where {0}.sell_chi.id='{1}';", hc.Database, as_id);
                    sb_sql.AppendLine(ls_sql);


                    // The header takes the new id, a busdate from selldate, and fixed values:
                    // export 卖场, operator SYSTEM, bill_type 客户批发销售单 and an empty verifier. vipno
                    // gets the 会员卡: prefix only when a card face is present.
                    rs["corpid"] = ls_corpid;
                    rs["id"] = as_id;
                    rs["busdate"] = rs.GetDateTime("selldate").ToString("yyyy-MM-dd");
                    // billid joins posid, selldate as yyMMdd and receipt with commas, and it is
                    // the key used to detect a resent sale. import is the first four characters of
                    // client, so a client shorter than four characters throws.
                    rs["billid"] = rs.GetString("posid") + "," + rs.GetDateTime("selldate").ToString("yyMMdd") + "," + rs.GetString("receipt");
                    rs["export"] = "卖场";
                    rs["import"] = (rs.GetString("client")).Substring(0, 4);
                    rs["vipno"] = (rs.GetString("card_face") == string.Empty ? "" : "会员卡:" + rs.GetString("card_face"));
                    rs["operator"] = "SYSTEM";
                    rs["recdate"] = DateTime.Now;
                    rs["verifier"] = "";
                    rs["bill_type"] = "客户批发销售单";
                    rs["organ_code"] = as_organ_code;
                    // 如果有票据号与传入相同, 为重传情况.

                    ls_sql = string.Format(@"select 1 from {0}.sell_fath where billid='{1}'", hc.Database, SqlText(rs.GetString("billid")));
                    ls_exists = hc.GetString(ls_sql);
                    // A sale whose billid already exists is skipped. Its sell_chi insert, already
                    // in sb_sql, is never run and is thrown away by the Clear on the next pass.
                    if (ls_exists != string.Empty)
                    {
                        continue;
                    }

                    ls_sql = ForestJson.to_sql(rs, hc.Database + ".sell_fath", "", "corpid,id,busdate,billid,organ,export,import,client,posid,receid,operator,vipno,verifier,recdate,ver_date,bill_type,organ_code", "", ";", 0);
                    sb_sql.AppendLine(ls_sql);

                    foreach (xdic r2 in (rs["salestender"] as object[]))
                    {
                        if (r2 == null) continue;
                        // Each tender adds its sum_sell to the payment column named by ls_pay, and
                        // ifnull lets the first tender start from 0. Credit tenders (赊销) also
                        // record the payment name in opayment. An unknown payment name reaches
                        // continue, which moves on to the next tender, so its amount is not
                        // recorded.
                        switch (r2.GetString("payment"))
                        {
                            case "现金":
                                ls_pay = "cash";
                                break;
                            case "支付宝":
                                ls_pay = "alipay";
                                break;
                            case "微支付":
                                ls_pay = "wxzf";
                                break;
                            case "代金券":
                                ls_pay = "ticket";
                                break;
                            case "支票":
                                ls_pay = "cheque";
                                break;
                            case "信用卡":
                                ls_pay = "credit";
                                break;
                            case "折扣券":
                                ls_pay = "rebate";
                                break;
                            case "提货卡":
                                ls_pay = "debit";
                                break;
                            case "赊销":
                                ls_pay = "sum_other";
                                ls_sql = string.Format(@"update {0}.sell_fath set opayment='{2}' where id='{1}';", hc.Database, as_id, r2["payment"]);
                                sb_sql.AppendLine(ls_sql);
                                break;
                            default:
                                continue;
                        }
                        ls_sql = string.Format(@"update {0}.sell_fath set {2}=ifnull({2},0) +{3} where id='{1}';", hc.Database, as_id, ls_pay, r2.GetDecimal("sum_sell"));
                        sb_sql.AppendLine(ls_sql);
                    }

                    // The bill is committed before verification. up_sell_verify runs outside that
                    // transaction, so if verification fails the call throws with the bill already
                    // stored.
                    if (!hc.ExecuteSQLTransaction(sb_sql.ToString())) throw hc.ex ?? new Exception(hc.ErrorMessage);

                    ls_sql = string.Format(@"call {0}.up_sell_verify('{1}','{2}','{3}')", hc.Database, ls_corpid, as_id, "SYSTEM");
                    if (!hc.ExecuteSQL(ls_sql)) throw hc.ex ?? new Exception(hc.ErrorMessage);
                }
            }

            return true;
        }

        public override bool UpCommodityToServer(IForestConnection hc, object obj)
        {
            // Turns one uploaded commodity request into a 建档申请单 bill: a header row in
            // commodity_req_fath and one commodity_req_chi row per detail, inserted in one
            // transaction. It returns false only when obj is not an xdic; every other failure
            // throws.
            string ls_sql = string.Empty;
            xdic rs = obj as xdic;
            string ls_corpid = string.Empty;
            string as_id = string.Empty;
            string limit_code = string.Empty;
            string ls_organ = string.Empty;
            string ls_jyfs = string.Empty;
            int ln_stock = 1;
            StringBuilder sb_sql = new StringBuilder();
            if (rs == null) return false;

            // details may be missing, and then the header is inserted alone.
            object[] details = rs["detail"] as object[];

            // 获取门店数据
            ls_sql = @"select message from unpointx.system_config where code='CORPID'";
            ls_corpid = hc.GetString(ls_sql);
            // The schema is switched to db<corpid> before any insert.
            hc.Database = "db" + ls_corpid;

            ls_sql = string.Format("select message from {0}.system_config where code='MS'", hc.Database);
            ls_organ = hc.GetString(ls_sql);
            // The bill-number header is the organ code without its first two characters, plus DJ,
            // so an organ code shorter than two characters makes Substring throw. The caller's own
            // id is kept only in remark.
            limit_code = ls_organ.Substring(2) + "DJ";
            as_id = hc.GetServerBillid(ls_corpid, "bill_001", limit_code);
            rs["remark"] = rs.GetString("id") + "自动生成!";
            rs["id"] = as_id;
            rs["bill_type"] = "建档申请单";
            rs["organ_code"] = ls_organ;
            string ls_provider = rs.GetString("provider");
            // Providers shorter than three characters are rejected before anything is written.
            if (ls_provider == string.Empty || ls_provider == null || ls_provider.Length < 3) throw new Exception("保存失败:主表供应商不能为空！");
            

            ls_sql = string.Format("select jyfs from provider where code='{0}'", SqlText(ls_provider));
            ls_jyfs = hc.GetString(ls_sql);
            // ln_stock is 1 only when the provider's jyfs is exactly '经销'. It sets ifstock on
            // every detail line and picks the nature '单品' for 1 or '联营号' for 0.
            if (ls_jyfs == "经销") ln_stock = 1; else ln_stock = 0;
            // Only the listed header columns are inserted.
            ls_sql = ForestJson.to_sql(rs, hc.Database + ".commodity_req_fath", "", "corpid,id,busdate,provider,organ,contractid,sort,billid,manager,operator,recdate,remark,acctype,jyfs,hea_date,type,bill_type,organ_code", "", ";", 0);
            sb_sql.AppendLine(ls_sql);
            if (details != null)
            {
                foreach (xdic dic in details)
                {
                    // Each detail line is forced to the new bill id and company, saleable, stock
                    // flag from ln_stock, state 正常, costing 先进先出, tick 100 and a new GUID kd.
                    // These overwrite any values the caller sent.
                    dic["id"] = as_id;
                    dic["corpid"] = ls_corpid;
                    dic["ifsale"] = 1;
                    dic["ifstock"] = ln_stock;
                    dic["nature"] = ln_stock == 1 ? "单品" : "联营号";
                    dic["state"] = "正常";
                    dic["costcheck"] = "先进先出";
                    dic["tick"] = 100;
                    dic["kd"] = base_function.GenerateGUID();
                }

                ls_sql = ForestJson.to_sql(details, hc.Database + ".commodity_req_chi", "", "corpid,id,code,code_title,drugcode,main_barcode,name,prepntype,spec,sort,package,unit,pkgnum,conversion,costprice,price,memprice,minprice,batchprice,invoice,tradeprice,incometax,saletax,spectax,provider,producer,keepday,grade,nature,costcheck,operator,recdate,pricedate,state,balance,style,otherrate,spell,invaliddate,minsend,ifsale,ifstock,cxfs,moditime,loseprice,moditime_fd,rate,mark,factory,sendage,season,in_date,length,width,height,weight,test_market,comm_type,jjfs,sdate_type,sale_start,sale_end,remark,authorizedno,productcode,pack_code,pack_barcode,pack_price,doseage,storage,eating,plu,kd,tick", "", ";", 0);
                sb_sql.AppendLine(ls_sql);
            }

            if (sb_sql.Length > 10)
            {
                if (!hc.ExecuteSQLTransaction(sb_sql.ToString())) throw hc.ex ?? new Exception(hc.ErrorMessage ?? "保存失败");
            }

            return true;
        }

        public override List<xdic> GetBillFromServer(IForestConnection hc, xdic rs)
        {
            // Returns bill summaries for one bill_type, with totals per bill computed from its
            // detail rows. Each case sets the base SELECT and sq_fath, the table prefix used by
            // the key filters below. Filters gather in sb_where as " and ..." fragments and are
            // merged into the base query by base_function.gf_add_where. A bill_type not listed
            // leaves ls_sql empty.
            string ls_sql = string.Empty;
            List<xdic> list = null;
            string sb_where = string.Empty;
            string ls_bill_type = string.Empty;
            string sq_fath = string.Empty;

            ls_bill_type = rs.GetString("bill_type");

            switch (ls_bill_type)
            {
                case "未复核调拨单":
                    ls_sql = string.Format(@"select 
						billdata_fath.id,
						billdata_fath.busdate,
						billdata_fath.export,
						billdata_fath.import,
						billdata_fath.operator,
						count(billdata_chi.kd) as nums,
						sum(billdata_chi.amount) as amount,
						sum(billdata_chi.amount * billdata_chi.costprice) as sum_cost,
						billdata_fath.remark
					from {0}.billdata_fath billdata_fath,{0}.billdata_chi billdata_chi
					where billdata_chi.id=billdata_fath.id
					group by
						billdata_fath.id,
						billdata_fath.busdate,
						billdata_fath.export,
						billdata_fath.import,
						billdata_fath.operator,
						billdata_fath.remark
					", hc.Database);

                    // For 未复核调拨单, takes transfer-type bills that have a verifier and whose import
                    // is a depart of organ. They must also have no treasurer and no active
                    // bill_treasurer record. This case ignores every other request key.
                    sb_where = string.Format(@" and billdata_fath.bill_type in ('商品调拨单','商品配送单','商品退库单','商品移库单','批发配送单')   and ifnull(billdata_fath.verifier,'')<>'' 
						and exists(select 1 from {0}.sys_depart sys_depart where sys_depart.organ='{1}' and sys_depart.code=billdata_fath.import)
						and ifnull(billdata_fath.treasurer,'')=''
						and not exists(select 1 from {0}.bill_treasurer bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.bill_type=billdata_fath.bill_type and bill_treasurer.state=1)", hc.Database, organ);
                    break;
                case "成本调整单":
                case "销售成本调整单":
                    sq_fath = "costadjust_fath";
                    // sum_cost is the cost difference amount × (costprice - cost_new); 10 units
                    // moved from 5.00 to 4.50 give 5.00.
                    ls_sql = @"select
	costadjust_fath.corpid,
	costadjust_fath.id,
	costadjust_fath.startdate,
	costadjust_fath.enddate,
	costadjust_fath.provider,
	costadjust_fath.contractid,
	costadjust_fath.billid,
	costadjust_fath.sourceid,
	costadjust_fath.targetid,
	costadjust_fath.organ,
	costadjust_fath.export,
	costadjust_fath.import,
	costadjust_fath.busdate,
	costadjust_fath.manager,
	costadjust_fath.verifier,
	costadjust_fath.treasurer,
	costadjust_fath.head_tre,
	costadjust_fath.operator,
	costadjust_fath.recdate,
	costadjust_fath.remark,
	costadjust_fath.acctype,
	costadjust_fath.jyfs,
	costadjust_fath.acc,
	costadjust_fath.ver_date,
	costadjust_fath.tre_date,
	costadjust_fath.hea_date,
	costadjust_fath.sender,
	costadjust_fath.receiver,
	costadjust_fath.moreorgan,
	costadjust_fath.appid,
	costadjust_fath.organ_code,
	costadjust_fath.bill_type,
	costadjust_fath.moditime,
	sum(costadjust_chi.amount) as amount,
	sum(costadjust_chi.amount* (costadjust_chi.costprice -costadjust_chi.cost_new)) as sum_cost
from costadjust_fath,costadjust_chi
where costadjust_chi.id=costadjust_fath.id
group by
	costadjust_fath.corpid,
	costadjust_fath.id,
	costadjust_fath.startdate,
	costadjust_fath.enddate,
	costadjust_fath.provider,
	costadjust_fath.contractid,
	costadjust_fath.billid,
	costadjust_fath.sourceid,
	costadjust_fath.targetid,
	costadjust_fath.organ,
	costadjust_fath.export,
	costadjust_fath.import,
	costadjust_fath.busdate,
	costadjust_fath.manager,
	costadjust_fath.verifier,
	costadjust_fath.treasurer,
	costadjust_fath.head_tre,
	costadjust_fath.operator,
	costadjust_fath.recdate,
	costadjust_fath.remark,
	costadjust_fath.acctype,
	costadjust_fath.jyfs,
	costadjust_fath.acc,
	costadjust_fath.ver_date,
	costadjust_fath.tre_date,
	costadjust_fath.hea_date,
	costadjust_fath.sender,
	costadjust_fath.receiver,
	costadjust_fath.moreorgan,
	costadjust_fath.appid,
	costadjust_fath.organ_code,
	costadjust_fath.bill_type,
	costadjust_fath.moditime";
                    break;
                case "商品订货单":
                case "商品验收单":
                case "商品退货单":
                case "商品调拨配送单":
                    sq_fath = "billdata_fath";
                    ls_sql = @"select
	billdata_fath.corpid,
	billdata_fath.id,
	billdata_fath.provider,
	billdata_fath.contractid,
	billdata_fath.billid,
	billdata_fath.sourceid,
	billdata_fath.targetid,
	billdata_fath.organ,
	billdata_fath.export,
	billdata_fath.import,
	billdata_fath.client,
	billdata_fath.sort,
	billdata_fath.busdate,
	billdata_fath.manager,
	billdata_fath.verifier,
	billdata_fath.treasurer,
	billdata_fath.head_tre,
	billdata_fath.operator,
	billdata_fath.recdate,
	billdata_fath.remark,
	billdata_fath.acctype,
	billdata_fath.jyfs,
	billdata_fath.acc,
	billdata_fath.sell_day,
	billdata_fath.ver_date,
	billdata_fath.tre_date,
	billdata_fath.hea_date,
	billdata_fath.sender,
	billdata_fath.receiver,
	billdata_fath.moreorgan,
	billdata_fath.appid,
	billdata_fath.lrc,
	billdata_fath.bill_type,
	billdata_fath.organ_code,
	billdata_fath.moditime,
	sum(billdata_chi.amount) as amount,
	sum(billdata_chi.amount*billdata_chi.costprice) as sum_cost,
	sum(billdata_chi.amount*billdata_chi.price) as sum_price
from billdata_fath,billdata_chi
where billdata_chi.id=billdata_fath.id
group by 
	billdata_fath.corpid,
	billdata_fath.id,
	billdata_fath.provider,
	billdata_fath.contractid,
	billdata_fath.billid,
	billdata_fath.sourceid,
	billdata_fath.targetid,
	billdata_fath.organ,
	billdata_fath.export,
	billdata_fath.import,
	billdata_fath.client,
	billdata_fath.sort,
	billdata_fath.busdate,
	billdata_fath.manager,
	billdata_fath.verifier,
	billdata_fath.treasurer,
	billdata_fath.head_tre,
	billdata_fath.operator,
	billdata_fath.recdate,
	billdata_fath.remark,
	billdata_fath.acctype,
	billdata_fath.jyfs,
	billdata_fath.acc,
	billdata_fath.sell_day,
	billdata_fath.ver_date,
	billdata_fath.tre_date,
	billdata_fath.hea_date,
	billdata_fath.sender,
	billdata_fath.receiver,
	billdata_fath.moreorgan,
	billdata_fath.appid,
	billdata_fath.lrc,
	billdata_fath.bill_type,
	billdata_fath.organ_code,
	billdata_fath.moditime";
                    break;
                case "厂商结算单":
                    sq_fath = "balance_fath";
                    // Only settlements with a verifier are listed, and sum_pay is sum_bala minus
                    // sum_fee.
                    ls_sql = @"select id,provider,organ_code,busdate,startdate,enddate,verifier,sell_cost,(sum_bala -sum_fee) as sum_pay from balance_fath where ifnull(verifier,'')<>''";
                    break;
            }

            // Every non-empty request value whose key is known adds one filter; other keys, such
            // as window or appname, are ignored.
            foreach (var row in rs)
            {
                if (ls_bill_type == "未复核调拨单")
                    break;
                if (row.Value == null)
                    continue;
                if (row.Value.ToString() == string.Empty)
                    continue;
                switch (row.Key.ToLower())
                {
                    case "bill_type":
                        // For bill_type, the transfer group and 成本调整单 use fixed filters that also
                        // require a verifier. Any other type, 销售成本调整单 included, is matched
                        // exactly.
                        if (ls_bill_type == "商品调拨配送单") sb_where += " and billdata_fath.bill_type in ('商品调拨单', '商品配送单', '商品退库单', '商品移库单', '批发配送单')  and ifnull(billdata_fath.verifier,'')<> ''";
                        else if (ls_bill_type == "成本调整单") sb_where += " and costadjust_fath.bill_type like '%成本调整单'  and ifnull(costadjust_fath.verifier,'')<> ''";
                        else sb_where += string.Format(" and {0}.bill_type='{2}' ", sq_fath, row.Key, SqlText(row.Value.ToString()));
                        break;
                    case "provider":
                    case "import":
                    case "export":
                        // provider, import and export match by prefix.
                        sb_where += string.Format(" and {0}.{1} like '{2}%' ", sq_fath, row.Key, SqlText(row.Value.ToString()));
                        break;
                    case "busdate1":
                    case "recdate1":
                        // A key ending in 1 gives an inclusive lower bound on the column named
                        // without that digit. A key ending in 2 gives an exclusive bound at the
                        // next day, so busdate2 covers the whole named day, times after midnight
                        // included.
                        sb_where += string.Format(" and {0}.{1}>='{2}' ", sq_fath, row.Key.Substring(0, row.Key.Length - 1), SqlText(row.Value.ToString()));
                        break;
                    case "busdate2":
                    case "recdate2":
                        sb_where += string.Format(" and {0}.{1}<date_add('{2}', interval 1 day) ", sq_fath, row.Key.Substring(0, row.Key.Length - 1), SqlText(row.Value.ToString()));
                        break;
                }
            }

            // Filters are merged only when at least one was built; otherwise the base query runs
            // unfiltered.
            if (sb_where != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, sb_where);

            list = hc.GetSQLJSon(ls_sql) as List<xdic>;
            return list;
        }

        public override List<xdic> GetBillDetailFromServer(IForestConnection hc, xdic rs)
        {
            string ls_sql = string.Empty;
            List<xdic> list = null;
            string ls_id = string.Empty;
            string ls_bill_type = string.Empty;

            // Returns the detail lines of one bill id. The bill_type only picks the query shape,
            // and any type not listed, 订货单明细 included, uses the billdata_chi query.
            ls_id = SqlText(rs.GetString("id"));
            ls_bill_type = rs.GetString("bill_type");


            switch (ls_bill_type)
            {
                case "销售成本调整单明细":
                case "库存成本调整单明细":
                    ls_sql = string.Format(@"select
							costadjust_chi.id,
							costadjust_chi.code,
							costadjust_chi.barcode,
							commodity.name,
							commodity.unit,
							commodity.spec,
							costadjust_chi.amount,
							costadjust_chi.costprice,
							costadjust_chi.cost_new,
							sum(costadjust_chi.amount*(costadjust_chi.costprice -costadjust_chi.cost_new)) as sum_cost
						from costadjust_chi,commodity
						where costadjust_chi.id='{0}' and commodity.code=costadjust_chi.code
						group by
							costadjust_chi.id,
							costadjust_chi.code,
							costadjust_chi.barcode,
							commodity.name,
							commodity.unit,
							commodity.spec,
							costadjust_chi.amount,
							costadjust_chi.costprice,
							costadjust_chi.cost_new", ls_id);
                    break;
                case "厂商结算单明细":
                    // Each settlement detail amount is multiplied by the row's state value.
                    ls_sql = string.Format(@"select id,accountdate,voucher,resume,(sum_cost*state) as sum_cost,(reced_sum*state) as reced_sum from balance_chi where id='{0}'", ls_id);
                    break;
                case "订货单明细":
                default:
                    // Lines with the same code are merged: quantities and totals are summed, while
                    // barcode and costprice take the largest value.
                    ls_sql = string.Format(@"select
							billdata_chi.id,
							billdata_chi.code,
							max(billdata_chi.barcode) as barcode,
							commodity.name,
							commodity.unit,
							commodity.spec,
							sum(billdata_chi.amount) as amount,
							max(billdata_chi.costprice) as costprice,
							sum(billdata_chi.amount*billdata_chi.costprice) as sum_cost,
							sum(billdata_chi.amount*billdata_chi.price) as sum_price
						from billdata_chi,commodity
						where billdata_chi.id='{0}' and commodity.code=billdata_chi.code
						group by
							billdata_chi.id,
							billdata_chi.code,
							commodity.name,
							commodity.unit,
							commodity.spec", ls_id);
                    break;
            }


            list = hc.GetSQLJSon(ls_sql) as List<xdic>;
            return list;
        }

        

        public override List<xdic> bill_treasurer(IForestConnection hc, xdic rs)
        {
            string ls_sql = string.Empty;
            List<xdic> list = null;

            // Only 商品调拨单 is supported: it calls up_movein_treasurer with the treasurer action, and
            // any other type throws before the database is touched. The list returned is always
            // null, so success is shown by not throwing.
            switch(rs.GetString("bill_type"))
            {
                case "商品调拨单":
                    ls_sql = string.Format("call {0}.up_movein_treasurer('{1}','{2}','{3}','{4}','treasurer');", hc.Database, corpid, SqlText(rs.GetString("id")), SqlText(rs.GetString("operator")), organ);
                    break;
                default:
                    throw new Exception("无法被支持的操作! ");
            }

            // Failure surfaces as the connection's exception, or one built from ErrorMessage.
            if (!hc.ExecuteSQL(ls_sql)) throw hc.ex ?? new Exception(hc.ErrorMessage);
            return list;
        }


        public override void SetPushApplicationDataTime(IForestConnection sc, string as_organ, string as_type, string as_lastdate)
        {
            string ls_sql = string.Empty;

            // Creates the ms_updown key with an initial moditime only when it is missing, then
            // updates it to as_lastdate, and both statements run in one transaction. The insert
            // selects from system_config where code is MS, so without that entry no row is created
            // and the update changes nothing.
            ls_sql = string.Format(@"insert into ms_updown(type,depart,tbname,moditime)
				select 'PushApplicationData','{0}','{1}','2000-01-01' from system_config where code='MS'
					and not exists(select 1 from ms_updown where depart='{0}' and type='PushApplicationData' and tbname='{1}');", SqlText(as_organ), SqlText(as_type));
            ls_sql += string.Format("update ms_updown set moditime='{2}' where type='PushApplicationData' and depart='{0}' and tbname='{1}';", SqlText(as_organ), SqlText(as_type), SqlText(as_lastdate));
            if (!sc.ExecuteSQLTransaction(ls_sql)) throw sqlca.ex;
        }

        /// <summary>
        /// 获取当前服务器数据
        /// </summary>
        /// <param name="hc"></param>
        /// <returns></returns>
        public override xdic GetCurrentServerInfo(IForestConnection hc)
        {
            string ll_sql = string.Empty;
            xdic result = null;

            // Reads this company's sys_organ row whose code is the MS setting, and returns null
            // when there is none. As a side effect organ_code is set to that code.
            ll_sql = string.Format(@"select * from sys_organ where corpid='{0}' and code=(select message from system_config where code='MS')", corpid);

            List<xdic> list = hc.GetSQLJSon(ll_sql) as List<xdic>;
            if (list == null || list.Count() <= 0) return null;
            result = list[0];
            
            organ_code = result.GetString("code");

            // AND binds tighter than OR, so this returns the organ itself whatever its state, plus
            // its branches that are in state '正常'. The list is stored under ServerList in the
            // returned row.
            ll_sql = string.Format(@"select * from sys_organ where code='{0}' or branch_id='{0}' and state='正常'", result.GetString("code"));
            list = hc.GetSQLJSon(ll_sql) as List<xdic>;

            result["ServerList"] = list;

            return result;
        }

        /// <summary>
        /// 获取DataWindow下拉列表数据
        /// </summary>
        /// <param name="hc"></param>
        /// <param name="obj1">d_dddw_sys_organ,d_dddw_sys_depart,d_dddw_provider,d_dddw_comm_sort,d_dddw_depart,d_dddw_contract_balance</param>
        /// <returns></returns>
        public override xdic GetDataWindowChildData(IForestConnection hc, object obj1)
        {
            // Returns drop-down data keyed by DataWindow name. obj1 may be a comma-separated
            // string, a string array, or null for the six default names.
            xdic result = new xdic();
            string ls_sql = string.Empty;
            string[] as_dws = null;
            if (obj1 is string)
            {
                as_dws = (obj1 as string).Split(',');
            }
            else if (obj1 is string[])
            {
                as_dws = obj1 as string[];
            }
            else if (obj1 == null)
            {
                as_dws = new string[] {"d_dddw_sys_organ","d_dddw_sys_depart","d_dddw_provider",
					"d_dddw_comm_sort","d_dddw_depart","d_dddw_contract_balance"};
            }


            foreach (string as_dw in as_dws)
            {
                // Names shorter than 5 characters are skipped.
                if (as_dw.Length < 5)
                {
                    continue;
                }
                ls_sql = "";
                switch (as_dw)
                {
                    case "d_dddw_sys_organ":
                        // Here the table name is the DataWindow name without its d_dddw_ prefix,
                        // so d_dddw_provider reads provider. Labels have the form [code]name.
                        ls_sql = string.Format(@"select code,concat('[',code,']',name) as name from {0} where state='正常' order by code", as_dw.Replace("d_dddw_",""));
                        break;
                    case "d_dddw_provider":
                        ls_sql = string.Format(@"select code,concat('[',code,']',name) as name,jyfs,disc_type,disc_type as acctype from {0} where state='正常' order by code", as_dw.Replace("d_dddw_", ""));
                        break;
                    case "d_dddw_comm_sort":
                        ls_sql = string.Format(@"select code,concat('[',code,']',name) as name from {0} order by code", as_dw.Replace("d_dddw_", ""));
                        break;
                    case "d_dddw_depart":
                    case "d_dddw_sys_depart":
                        ls_sql = string.Format(@"select code,concat('[',code,']',name) as name,organ,organ_code,nature from sys_depart where state='正常' order by organ,code", as_dw.Replace("d_dddw_", ""));
                        break;
                    case "d_dddw_contract_balance":
                        // Contract labels depend on the provider's jyfs and the contract's
                        // balance. '联营' shows the rate_ly percentage and '租赁' only the type;
                        // otherwise 帐期 adds paytime in days, 铺底 adds keep_money, and any other
                        // balance is shown as it is. STATE becomes '禁用' when a contract_organ row
                        // for this store's MS organ is disabled. Contracts in state 作废, 终止 or 失效
                        // are left out.
                        ls_sql = @"SELECT 
		CONTRACT.id,
		CONTRACT.provider,   
		(case when provider.jyfs='联营' then concat('[',CONTRACT.id ,']' , provider.jyfs , '扣率：',rtrim(convert(ifnull(rate_ly,0),char)),'%')
			    when provider.jyfs='租赁' then concat('[',CONTRACT.id ,']' , provider.jyfs)
			else (case when contract.balance = '帐期' then  concat('[',CONTRACT.id ,']' , CONTRACT.balance , rtrim(convert(ifnull(paytime,0),char)),'天') 
						  when contract.balance='铺底' then concat('[',CONTRACT.id ,']' , CONTRACT.balance , rtrim(convert(ifnull(keep_money,0),char)))
						 else concat('[',CONTRACT.id ,']' , CONTRACT.balance)
				  end)
		end) as balance,
		CONTRACT.MARK,
		CONTRACT.zgcode,
		CONTRACT.opstyle,
		ifnull(contract.startdate,'2000-01-01')  as startdate,
		ifnull(contract.enddate,'2099-12-31') as enddate,
		CONTRACT.FKFS,
		CONTRACT.SHOP,
		provider.disc_type as acctype,
		(CASE WHEN EXISTS(select 1 from contract_organ,system_config where contract_organ.id=contract.id and system_config.code='MS' and contract_organ.organ=system_config.message and contract_organ.state='禁用') THEN '禁用' ELSE CONTRACT.STATE END) as STATE,
		CONTRACT.JSDD,
		CONTRACT.REMARK,
		ifnull(CONTRACT.BIGSORT,'') AS BIGSORT,
		CONTRACT.TAX,
		concat('税:',rtrim(convert(CONTRACT.TAX,char)),'%') AS TAX_NAME,
		'' as organ,
		provider.jyfs as jyfs,
		provider.disc_type as disc_type,
		contract.depart,
		(SELECT concat('[',RTRIM(CODE),']', NAME) FROM COMM_SORT WHERE CODE = CONTRACT.BIGSORT) AS SORTNAME,
		contract.baladay,   
         contract.checkstart,   
         contract.checkend,   
         contract.paystart,   
         contract.payend,
		 CONTRACT.id as code,
		 (case when provider.jyfs='联营' then concat('[',CONTRACT.id ,']' , provider.jyfs , '扣率：',rtrim(convert(ifnull(rate_ly,0),char)),'%')
			    when provider.jyfs='租赁' then concat('[',CONTRACT.id ,']' , provider.jyfs)
			else (case when contract.balance = '帐期' then  concat('[',CONTRACT.id ,']' , CONTRACT.balance , rtrim(convert(ifnull(paytime,0),char)),'天') 
						  when contract.balance='铺底' then concat('[',CONTRACT.id ,']' , CONTRACT.balance , rtrim(convert(ifnull(keep_money,0),char)))
						 else concat('[',CONTRACT.id ,']' , CONTRACT.balance)
				  end)
		end) as name
    FROM CONTRACT,provider
	WHERE 
		contract.provider=provider.code
		and CONTRACT.STATE not in ('作废','终止','失效')
	order by
		contract.provider asc,
		(CASE WHEN EXISTS(select 1 from contract_organ,system_config where contract_organ.id=contract.id and system_config.code='MS' and contract_organ.organ=system_config.message and contract_organ.state='禁用') THEN '禁用' ELSE CONTRACT.STATE END) desc";
                        break;
                }
                try
                {
                    // Names with no query leave ls_sql empty and are skipped here. A failing query
                    // is swallowed, so that name is simply absent from the result.
                    if (ls_sql.Length < 10)
                    {
                        continue;
                    }
                    List<xdic> list = hc.GetSQLJSon(ls_sql) as List<xdic>;
                    result[as_dw] = list;
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// 获取平台API(Fox)接口数据
        /// </summary>
        /// <param name="hc"></param>
        /// <param name="rs">参数</param>
        /// <returns></returns>
        public override List<xdic> GetPlatformAPIJson(IForestConnection hc, xdic rs)
        {
            // Answers platform requests by lowercased window name. Commodity windows are answered
            // directly, and so are bill windows for the fox, pangolin and cuckoo apps. Everything
            // else runs a stored procedure named by rs["proc"] or by the sys_module options for
            // that window, and a request without a window throws.
            string ls_window = string.Empty;
            string ls_sql = string.Empty;
            string as_proc = string.Empty;
            List<xdic> list = null;
            string ls_code = string.Empty;
            string ls_appname = string.Empty;

            ls_window = rs.GetString("window").ToLower();
            ls_appname = rs.GetString("appname").ToLower();
            if (ls_window == string.Empty) throw new ServerWarningException("请求参数不完整");

            as_proc = rs.GetString("proc");
            #region 特殊处理
            switch (ls_window)
            {
                case "commodityinfo":
                case "w_commodity_grid":
                    // The commodity windows replace reqData with a single reqBarCode from
                    // txtInput. GetCommodityListApp stores the matches in reqData.CommodityInfo,
                    // which is what this case returns.
                    rs["reqData"] = new xdic("reqBarCode", rs.GetString("txtInput"));
                    // spec_costprice and spec_price show the earliest-starting entry for
                    // sys_config["organ"] that has not ended yet. They read
                    // "price,[provider],start--end" and "price,start--end", with dates cut to 10
                    // characters, and are NULL when there is no such entry.
                    rs["sql"] = String.Format(@"  SELECT 
		COMMODITY.CODE,   
		COMMODITY.NAME,   
		COMMODITY.SPEC,   
		COMMODITY.SORT as SORT,   
		COMMODITY.PACKAGE,   
		COMMODITY.UNIT,   
		COMMODITY.CONVERSION,   
		(case when COMMODITY.NATURE LIKE '联营%' THEN 0 ELSE COMMODITY.COSTPRICE END)as COSTPRICE,   
		COMMODITY.PRICE,
		COMMODITY.MINPRICE,
		COMMODITY.BATCHPRICE,
		COMMODITY.MAIN_BARCODE AS BARCODE,
		(CASE WHEN COMMODITY.NATURE like '联营%' THEN COMMODITY.RATE/100.0 
				when COMMODITY.PRICE>0  then (COMMODITY.PRICE - COMMODITY.COSTPRICE) / COMMODITY.PRICE 
				else 0 end ) AS mlv,   
		CASE WHEN COMMODITY.COSTPRICE > 0 THEN ( COMMODITY.PRICE / COMMODITY.COSTPRICE - 1 ) ELSE 0 END AS RASH_SJ,
		COMMODITY.MEMPRICE,   
		COMMODITY.INVOICE,   
		COMMODITY.TRADEPRICE,   
		COMMODITY.INCOMETAX,   
		COMMODITY.RATE,  
		COMMODITY.PROVIDER,
		COMMODITY.PRODUCER,   
		COMMODITY.KEEPDAY,   
		COMMODITY.GRADE,   
		COMMODITY.NATURE,   
		COMMODITY.COSTCHECK,   
		COMMODITY.OPERATOR,   
		COMMODITY.RECDATE,
		iFnull(COMMODITY.STYLE,0) as STYLE,
		COMMODITY.PRICE - COMMODITY.COSTPRICE as jxc_sj, 
		COMMODITY.MEMPRICE - COMMODITY.COSTPRICE as jxc_vip, 
		COMMODITY.PRICE - COMMODITY.MEMPRICE as sj_vip,
		COMMODITY.OTHERRATE, 
		COMMODITY.STATE,
		COMMODITY.CXFS,
		commodity.comm_type,
		commodity.mark,
		NULL AS sale_start,
		NULL AS sale_end,
		commodity.saletax,
		(select sum(cur_stock.amount) from cur_stock where 1<>1 and cur_stock.code=commodity.code) as stock_amou,
		(select concat(round(spec_costprice,3),',[',provider,'],',left(startdate,10),'--',left(enddate,10)) from specicost_info where enddate>=curdate() and code=commodity.code and organ='{0}' order by startdate limit 1) as spec_costprice,
		(select concat(spec_price,',',left(startdate,10),'--',left(enddate,10)) from pop_info where enddate>=curdate() and code=commodity.code and organ='{0}' order by startdate limit 1) as spec_price,
		0 as last_costprice,
		0 as sell_amou,
		0 as IsPLU,
		0 as stock_cost,
		'' as depart,
		commodity.jjfs,
		commodity.incometax as tax
    FROM COMMODITY 
    WHERE COMMODITY.state<>'删除'
order by commodity.code asc", sys_config["organ"]);
                    rs = GetCommodityListApp(hc, rs);
                    list = xdic_ext.query(rs, "reqData.CommodityInfo") as List<xdic>;

                    return list;
                case "w_bill_order":
                case "w_bill_accept":
                case "w_bill_reced":
                case "w_bill_move":
                case "w_bill_costadjust":
                case "w_bill_balance":
                    // Other apps break out of the switch and go on to the stored-procedure path.
                    if (ls_appname == "fox" || ls_appname == "pangolin" || ls_appname == "cuckoo")
                    {
                        list = GetBillFromServer(hc, rs);
                    }
                    else
                    {
                        break;
                    }
                    return list;
                case "w_bill_detail":
                    if (ls_appname == "fox" || ls_appname == "pangolin" || ls_appname == "cuckoo")
                    {
                        list = GetBillDetailFromServer(hc, rs);
                    }
                    else
                    {
                        break;
                    }
                    return list;
            }

            #endregion 特殊处理
            // When no proc is given, the procedure name comes from the sys_module options for
            // appname Fox and this window, and an undefined window throws.
            if (as_proc == string.Empty)
            {
                ls_sql = string.Format("select options from sys_module where appname='Fox' and application='{0}'", SqlText(ls_window));
                as_proc = hc.GetString(ls_sql);
                if (as_proc == string.Empty) throw new ServerWarningException("功能暂未定义!");
            }



            // A txtInput is first resolved to commodity codes: GetCommodityList matches it,
            // txtInput is removed and the codes go into rs["code"]. If nothing matches, the null
            // or empty list is returned without running the procedure.
            if (rs.ContainsKey("txtInput") && rs.GetString("txtInput").Length > 0)
            {
                rs["reqData"] = new xdic("reqBarCode", rs.GetString("txtInput"));
                rs = GetCommodityList(hc, rs);
                list = xdic_ext.query(rs, "reqData.CommodityInfo") as List<xdic>;

                // Codes are joined with commas, so matches 1001 and 1002 give "1001,1002".
                ls_code = list == null ? string.Empty : string.Join(",",list.Select(row => (row.GetString("code"))));

                rs.Remove("code");
                rs.Remove("txtInput");
                rs["code"] = ls_code;
                // 支持返回多条数据，不做过滤
                if (list == null || list.Count <= 0) return list;
            }

            // The procedure gets all of rs as its parameters, and any IsCompleted value other than
            // 1 throws hc.ex.
            list = hc.GetProcJson(as_proc, rs);
            if (hc.IsCompleted != 1) throw hc.ex;
            return list;
        }

        public override object GetProviderApiJson(IForestConnection hc, xdic rs)
        {
            string ls_sql = string.Empty;
            string ls_window = string.Empty;

            object result = null;
            ls_window = rs.GetString("window");

            // Every window goes to GetQueryResult; the switch has no other case.
            switch (ls_window)
            {
                default:
                    result = hc.GetQueryResult(rs);
                    break;
            }

            return result;
        }

        public override List<xdic> GetProviderBillInfo(IForestConnection hc, xdic rs)
        {
            string ls_window = string.Empty;
            string ls_sql = string.Empty;
            string as_proc = string.Empty;
            List<xdic> list = null;

            ls_window = rs.GetString("window");

            // Only the order window is answered, with the lines of bill rs id, and it also writes
            // 商品订货单 into rs bill_type. Other windows return null.
            switch (ls_window)
            {
                case "order":
                    rs["bill_type"] = "商品订货单";
                    ls_sql = string.Format(@"select billdata_chi.id,
						billdata_chi.code,
						billdata_chi.barcode,
						commodity.name,
						commodity.spec,
						commodity.unit,
						billdata_chi.amount,
						billdata_chi.costprice,
						billdata_chi.price
					from billdata_chi,commodity
					where billdata_chi.id='{0}' and commodity.code=billdata_chi.code", SqlText(rs.GetString("id")));
                    break;
            }

            if (ls_sql != string.Empty) list = hc.GetSQLJSon(ls_sql) as List<xdic>;
            return list;
        }

        /// <summary>
        /// 自定义扩展sql产品模糊查询
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public override xdic GetCommodityList(IForestConnection sc, xdic dic)
        {
            // Resolves each reqBarCode in reqData to commodities and writes the matches back into
            // that request row as CommodityInfo, along with barcode, ab_choose and code. Input is
            // tried in this order: exact code, exact barcode, marked or name= prefixes, PLU,
            // barcode ending, scale barcode, provider code, then a fuzzy text search. Each hit
            // becomes a condition ln_be applied to this row's copy of sql. The connection must be
            // an SQLDbConnection.
            string ls_sql = string.Empty;
            object[] reqArray = null;
            string ls_code = string.Empty;
            string ls_be = string.Empty;
            string ln_tq = string.Empty;
            string sql = string.Empty;
            string ln_be = string.Empty;
            int count = 0;
            int ln_num = 1000;
            string ls_barcode = string.Empty;
            string ls_condition = string.Empty;

            SQLDbConnection sqlca = sc as SQLDbConnection;
            if (sqlca == null) throw new Exception("a");

            object obj = dic["reqData"];
            // reqData may be an array, a List<object> or a single xdic; anything else leaves
            // reqArray null.
            if (obj is object[])
            {
                reqArray = obj as object[];
            }
            else if (obj is List<object>)
            {
                reqArray = (obj as List<object>).ToArray();
            }
            else if (obj is xdic)
            {
                reqArray = new object[] { obj };
            }

            // The request may carry its own sql; otherwise CommoditySql is used.
            sql = dic["sql"] as string ?? CommoditySql;

            // ln_tq is the depart whose listed items rank first in the ordering; '卖场' becomes '%'.
            ln_tq = dic.GetString("depart") == "卖场" ? "%" : SqlText(dic.GetString("depart"));
            ls_condition = dic.GetString("condition").ToLower();

            if (string.IsNullOrEmpty(sql)) throw new ServerWarningException("无效的请求参数sql!");

            foreach (xdic row in reqArray)
            {
                ls_barcode = string.Empty;

                // Each reqBarCode is trimmed and escaped, and an empty one is skipped without
                // results.
                ls_code = SqlText(row.GetString("reqBarCode").Trim());

                if (ls_code.Length < 1)
                    continue;

                // sql is reloaded for every row because barcode matches rewrite its "AS BARCODE,"
                // column; without this, one row's barcode would show up in later rows.
                sql = dic["sql"] as String ?? CommoditySql;

                // An exact code of a commodity not marked deleted wins over every other reading of
                // the input.
                ls_sql = string.Format("select 1 from commodity where  code='{0}' and state<>'删除'", ls_code);
                if (sqlca.Exists(ls_sql))
                {
                    ln_be = string.Format(" and commodity.code='{0}' ", ls_code);
                }
                else
                {
                    ls_sql = string.Format("select 1 from comm_barcode where barcode='{0}'", ls_code);
                    // 根据条码查询
                    if (sqlca.Exists(ls_sql))
                    {
                        ls_barcode = ls_code;
                        // "MAIN_BARCODE AS BARCODE," becomes "MAIN_BARCODE as barcode1,'<scanned>'
                        // as barcode,", so the results show the scanned barcode instead of the
                        // main one. IgnoreCase lets the pattern match any casing in a caller's own
                        // sql.
                        sql = System.Text.RegularExpressions.Regex.Replace(sql, "AS BARCODE,", "as barcode1,'" + ls_barcode + "' as barcode,", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        ln_be = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code) ", ls_code);
                    }
                    // 首尾带!
                    else if (ls_code.Length > 1 && 
                        (((ls_code.StartsWith("!") || ls_code.EndsWith("!")) && base_function.gf_posdegree(ls_code, "!") == 1) 
                            || ls_code.StartsWith("code=") || ls_code.StartsWith("商品编号=") || ls_code.StartsWith("spbh=")))
                    {
                        // A code marked with one '!' at either end, or written as code=, 商品编号= or
                        // spbh=, is a code prefix search. Every prefix stripped here is five
                        // characters long, so Substring(5) removes it: "code=1203" becomes "1203"
                        // and matches codes starting with 1203.
                        ls_code = ls_code.StartsWith("!") ? ls_code.Substring(1) : ls_code;
                        ls_code = ls_code.EndsWith("!") ? ls_code.Substring(0, ls_code.Length - 1) : ls_code;
                        ls_code = (ls_code.ToLower().StartsWith("code=") || ls_code.StartsWith("商品编号=") || ls_code.StartsWith("spbh=")|| ls_code.StartsWith("spbm=")) ? ls_code.Substring(5) : ls_code;
                        ln_be = string.Format(" and commodity.code like '{0}%' ", ls_code);
                        ln_num = 10000;
                    }
                    else if (ls_code.Length > 1 &&
                        (((ls_code.StartsWith("@") || ls_code.EndsWith("@")) && base_function.gf_posdegree(ls_code, "@") == 1) 
                            || ls_code.StartsWith("barcode=") || ls_code.StartsWith("商品条码=") || ls_code.StartsWith("sptm=")))
                    {
                        // '@', or barcode= (8 characters), 商品条码= or sptm= (5 each), searches for
                        // barcodes that contain the text anywhere.
                        ls_code = ls_code.StartsWith("@") ? ls_code.Substring(1) : ls_code;
                        ls_code = ls_code.EndsWith("@") ? ls_code.Substring(0, ls_code.Length - 1) : ls_code;
                        ls_code = ls_code.ToLower().StartsWith("barcode=") ? ls_code.Substring(8) : ls_code;
                        ls_code = (ls_code.StartsWith("商品条码=") || ls_code.StartsWith("sptm=")) ? ls_code.Substring(5) : ls_code;
                        ln_be = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}%' and comm_barcode.code=commodity.code) ", ls_code);
                        ln_num = 10000;
                    }
                    else if (ls_code.Length > 1 &&
                        (((ls_code.StartsWith("#") || ls_code.EndsWith("#")) && base_function.gf_posdegree(ls_code,"#") == 1) 
                            || ls_code.StartsWith("provider=") || ls_code.StartsWith("供应商=")))
                    {
                        // '#', or provider= (9 characters) or 供应商= (4), lists items whose provider
                        // is the text or that have a provider_price row for it.
                        ls_code = ls_code.StartsWith("#") ? ls_code.Substring(1) : ls_code;
                        ls_code = ls_code.EndsWith("#") ? ls_code.Substring(0, ls_code.Length - 1) : ls_code;
                        ls_code = ls_code.ToLower().StartsWith("provider=") ? ls_code.Substring(9) : ls_code;
                        ls_code = ls_code.StartsWith("供应商=") ? ls_code.Substring(4) : ls_code;
                        ln_be = string.Format(" and (commodity.provider='{0}' or exists(select 1 from provider_price where provider_price.provider='{0}' and provider_price.code=commodity.code)) ", ls_code);
                        ln_num = 10000;
                    }
                    else if (ls_code.Length > 1 &&
                        (((ls_code.StartsWith("$") || ls_code.EndsWith("$")) && base_function.gf_posdegree(ls_code,"$") == 1) 
                            || ls_code.StartsWith("sort=") || ls_code.StartsWith("类别=") || ls_code.StartsWith("商品类别=")))
                    {
                        // '$', or sort=/商品类别= (5 characters) or 类别= (3), matches sort codes
                        // starting with the text, after any '$' left inside is removed.
                        ls_code = ls_code.StartsWith("$") ? ls_code.Substring(1) : ls_code;
                        ls_code = ls_code.EndsWith("$") ? ls_code.Substring(0, ls_code.Length - 1) : ls_code;
                        ls_code = (ls_code.ToLower().StartsWith("sort=") || ls_code.StartsWith("商品类别=")) ? ls_code.Substring(5) : ls_code;
                        ls_code = ls_code.StartsWith("类别=") ? ls_code.Substring(3) : ls_code;
                        ln_be = string.Format(" and commodity.sort like '{0}%' ", ls_code.Replace("$", ""));
                        ln_num = 10000;
                    }
                    else
                    {
                        // 修订:123333 能查询单品 
                        if ((ls_code.Length < 6 && base_function.IsNumber(ls_code)) || 
                            ((((ls_code.StartsWith("^") || ls_code.EndsWith("^")) && base_function.gf_posdegree(ls_code,"^") == 1) && base_function.IsNumber(ls_code.Replace("^",""))))
                            || ls_code.ToLower().StartsWith("plu="))
                        {
                            // Numbers under six digits, a number marked with one '^', or plu= are
                            // looked up as scale PLU codes, and the lowest code with that plu
                            // wins. The plu is placed unquoted in the SQL, so the lookup only runs
                            // when what remains is numeric; when nothing is found the input falls
                            // through to the checks below.
                            ls_code = ls_code.ToLower().StartsWith("plu=") ? ls_code.Substring(4) : ls_code;
                            // plu处理
                            ls_sql = string.Format("select min(code) from sh_tld where plu={0}", ls_code.Replace("^", ""));
                            ls_be = base_function.IsNumber(ls_code.Replace("^", "")) ? sqlca.GetString(ls_sql) : string.Empty;
                            if (ls_be != string.Empty)
                            {
                                ln_be = string.Format(" and commodity.code='{0}' ", ls_be);
                                goto x;
                            }
                        }
                        // Inputs of six or more digits are taken as barcode endings. One match
                        // pins that code and shows its full barcode. Two to four matches keep all
                        // those codes and show, per item, its first matching barcode or else its
                        // main barcode. Five or more fall through to the next checks.
                        if (ls_code.Length >= 6 && base_function.IsNumber(ls_code))
                        {
                            // 条码处理
                            ls_sql = string.Format(@"select count(*) as num,min(code) as code,min(barcode) as barcode from comm_barcode where barcode like '%{0}'", ls_code);
                            using (IDataReader reader = sqlca.GetReader(ls_sql))
                            {
                                if (reader.Read())
                                {
                                    count = reader.GetInt32(0);
                                    ls_be = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                                    ls_barcode = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                                }
                                if (count == 1 && ls_be != string.Empty)
                                {
                                    sql = System.Text.RegularExpressions.Regex.Replace(sql, "AS BARCODE,", "as barcode1,'" + ls_barcode + "' as barcode,", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                    ln_be = string.Format(" and commodity.code='{0}' ", ls_be);
                                    goto x;
                                }
                                if (count > 0 && count < 5)
                                {
                                    sql = System.Text.RegularExpressions.Regex.Replace(sql, "AS BARCODE,", string.Format("as barcode1,ifnull((select barcode from comm_barcode b1 where b1.barcode like '%{0}' and b1.code=commodity.code limit 1),commodity.main_barcode) as barcode,", ls_code), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                    ln_be = string.Format(" and commodity.code in (select code from comm_barcode where barcode like '%{0}') ", ls_code);
                                    goto x;
                                }
                            }

                        }
                        // plu码, 如果公斤号是999999, 则使用20Code102310的格式, 为编号999999
                        if (ls_code.Length == 13 && base_function.IsNumber(ls_code) && ls_code.IndexOf(".") < 0
                            && !ls_code.StartsWith("69") && !ls_code.StartsWith("88") && ls_code.StartsWith("2"))
                        {
                            // 13-digit numbers starting with 2, but not with 69 or 88, are read as
                            // scale barcodes. When sys_config["hjtm_fs"] is 商品编号, plu is compared
                            // with 999999 and Substring(1, 6) builds the code pattern:
                            // 2012345678901 gives 012345, which matches eight-character codes with
                            // those six in the middle. Otherwise Substring(2, 5) gives plu 12345
                            // and a fixed text fills the pattern. Exactly one hit pins the code
                            // and records the scanned number in dic barcode.
                            ls_sql = string.Format("select min(code),count(*) from sh_tld where plu={0} or code like '_{1}_'",
                                sys_config["hjtm_fs"] == "商品编号" ? "999999" : ls_code.Substring(2, 5),
                                sys_config["hjtm_fs"] == "商品编号" ? ls_code.Substring(1, 6) : "aaaaaaaaaa");
                            using (IDataReader reader = sqlca.GetReader(ls_sql))
                            {
                                if (reader.Read())
                                {
                                    ls_be = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                                    count = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                                    if (count == 1)
                                    {
                                        ln_be = string.Format(" and commodity.code='{0}' ", ls_be);
                                        dic["barcode"] = ls_code;
                                        goto x;
                                    }
                                }
                            }
                        }
                        // 供应商 4位
                        if (ls_code.Length >= 4 && base_function.IsNumber(ls_code))
                        {
                            // Numbers of four or more digits that are a provider code list that
                            // provider's items, under the higher 10000 limit.
                            ls_sql = string.Format("select 1 from provider where code='{0}'", ls_code);
                            if (sqlca.Exists(ls_sql))
                            {
                                ln_be = string.Format(" and (commodity.provider='{0}' or exists(select 1 from provider_price where provider_price.provider='{0}' and provider_price.code=commodity.code)) ", ls_code);
                                ln_num = 10000;
                                goto x;
                            }
                        }

                        // Fuzzy search over name, spec, spell, mark and main barcode. When more
                        // than ln_num items match (1000 unless raised earlier), the row is skipped
                        // with no results.
                        ls_sql = String.Format(@"select count(*) from commodity where (name like '%{0}%' or spec like '%{0}%' or spell like '%{0}%' or mark like '%{0}%' or main_barcode like '%{0}%') ", ls_code);
                        count = sqlca.GetInt32(ls_sql);
                        if (count > ln_num) continue;
                        ln_be = string.Format(" and (commodity.name like '%{0}%' or commodity.spec like '%{0}%' or commodity.spell like '%{0}%' or commodity.mark like '%{0}%' or commodity.main_barcode like '%{0}%') ", ls_code);
                    }

                }
            // Every successful match jumps here, and an empty ln_be means nothing matched.
            x:
                // 非法符号处理
                if (ln_be == string.Empty) continue;

                // A caller condition starting with " and " is appended to the match condition.
                // Text containing truncate, delete or update makes the call throw.
                if (ls_condition != string.Empty && ls_condition.ToLower().StartsWith(" and "))
                {
                    if (ls_condition.IndexOf("truncate") >= 0 || ls_condition.IndexOf("delete") >= 0 || ls_condition.IndexOf("update") >= 0)
                        throw new Exception("系统配置错误!");
                    ln_be += " " + ls_condition;
                }

                // The match condition and the not-deleted rule are merged into the query. Then
                // everything from the first ORDER BY onward is dropped, so that a relevance order
                // can be appended.
                ls_sql = base_function.gf_add_where(sql, ln_be);
                ls_sql = base_function.gf_add_where(ls_sql, " and commodity.state<>'删除'");
                // 查询单号

                int ln_field = ls_sql.ToLower().IndexOf("order by commodity.code");
                if (ln_field > 0) ls_sql = ls_sql.Substring(0, ln_field);
                else
                {
                    ln_field = ls_sql.ToLower().IndexOf("order by");
                    if (ln_field > 0) ls_sql = ls_sql.Substring(0, ln_field);
                }

                ls_sql += " order by ";

                // 有完全门店匹配商品优先选,包括[门店]%,[门店]DQ,[门店]DJ
                if (ln_tq != string.Empty) ls_sql += string.Format(" (case when exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.depart='{0}' and sell_data.state not in ('撤柜','禁用') ) then 0 else 1 end), ", ln_tq);

                // Rows are ranked by exact code, exact name, exact spell, then name prefix. Each
                // CASE gives 0 to a match, so matches sort first, after the depart-listing rank
                // when ln_tq is set.
                ls_sql +=string.Format(@" (case when commodity.code='{0}' then 0 else 1 end),
							(case when commodity.name='{0}' then 0 else 1 end),
							(case when commodity.spell='{0}' then 0 else 1 end),
							(case when commodity.name like '{0}%' then 0 else 1 end)", ls_code);

                // ln_be is reused for the stock filter. The request row's organ and depart
                // prefixes turn the stock_amou subquery from 1<>1 into 1=1 with those filters, so
                // stock is summed only for the requested locations.
                ln_be = string.Empty;

                if (row.GetString("organ") != string.Empty) ln_be += string.Format(" and cur_stock.organ like '{0}%' ", SqlText(row.GetString("organ")));
                if (row.GetString("depart") != string.Empty) ln_be += string.Format(" and cur_stock.depart like '{0}%' ", row.GetString("depart") == "卖场" ? "%" : SqlText(row.GetString("depart")));

                ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, "from cur_stock where 1<>1 and", "from cur_stock where 1=1 " + ln_be + " and", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                List<xdic> list = sqlca.GetSQLJSon(ls_sql) as List<xdic>;
                // ab_choose marks rows with several matches. With exactly one match its code is
                // stored, and ExtInfo is attached only when GetCommodityExtInfo returns a
                // non-empty array. barcode records ls_barcode as the barcode branches set it,
                // otherwise empty.
                if (list != null && list.Count > 1 ) row["ab_choose"] = 1;
                if (list == null) continue;
                if (list.Count == 1)
                {
                    row["code"] = list[0].GetString("code");
                    object[] extInfos = GetCommodityExtInfo(new xdic("reqData", row)) as object[];
                    if (extInfos != null && extInfos.Length != 0)
                    {
                        row["ExtInfo"] = extInfos;
                    }
                }
                row["CommodityInfo"] = list;
                row["barcode"] = ls_barcode;

            }

            return dic;
        }

        /// <summary>
        /// Returns null for every request.
        /// </summary>
        public object GetCommodityExtInfo(xdic rq)
        {
            return null;
        }

        /// <summary>
        /// 设备检查
        /// </summary>
        public override void CheckDeviceInfo(string appname, string devid, int nums)
        {
            // Throws when the device is registered for the app and its state is not '正常'; unknown
            // devices pass. The lookup matches devid exactly, or a devface equal to the part of
            // devid before '@'. Exact devid matches sort first, then the most recent login. When
            // devid has no '@' after its first character, ls_code keeps its initial value for the
            // devface test.
            string ls_sql = string.Empty;
            int li_isdot = 0;
            string ls_code = "aaaaaaaaaaaaaaaaaaaaa";

            li_isdot = devid.IndexOf("@");
            if (li_isdot > 0) ls_code = devid.Substring(0, li_isdot);

            ls_sql = string.Format("select appname,devid,devface,state from sys_device where appname='{0}' and (devid='{1}' or devface='{2}') order by (case when devid='{1}' then 0 else 9 end) asc,lastlogin_time desc ", SqlText(appname), SqlText(devid), SqlText(ls_code));
            List<xdic> list = hc.GetSQLJSon(ls_sql) as List<xdic>;

            xdic dic = list != null ? list.FirstOrDefault() : null;
            if (dic != null && dic.GetString("state") != "正常") throw new ServerWarningException("当前设备已被禁用!");
        }


        /// <summary>
        /// Commodity search for app windows. Without txtInput it filters by sort prefix, provider,
        /// depart and organ, the last two through sell_data rows in state 正常. With txtInput it
        /// tries exact code, exact barcode, barcode ending (six or more digits) and, only in
        /// w_commodity_grid, a name substring. More than 10000 matches throw, and the results go
        /// into reqData.CommodityInfo.
        /// </summary>
        public xdic GetCommodityListApp(IForestConnection sc, xdic dic)
        {
            string ls_sql = string.Empty;
            string ls_appname = string.Empty;
            string ln_be = string.Empty;
            string ls_code = string.Empty;
            string sql = string.Empty;
            string ls_condition = string.Empty;
            string ln_provider = string.Empty;
            string ls_organ = string.Empty;
            string ls_windows = string.Empty;
            string ln_depart = string.Empty;
            string ls_sql_stock = string.Empty;
            string ls_code_title = string.Empty;
            SQLDbConnection sqlca = sc as SQLDbConnection;
            int ln_num = 0;

            // provider is escaped once and reused in every condition below.
            ln_provider = SqlText(dic.GetString("provider"));
            ls_windows = dic.GetString("window").ToLower();
            ls_appname = dic.GetString("appname").ToLower();

            // For the cuckoo app, only items with a provider_price row for the request's provider
            // are listed.
            if (ls_appname == "cuckoo") ls_condition = ls_condition + string.Format(" and exists(select 1 from provider_price where provider_price.provider='{0}' and provider_price.code=commodity.code) ", ln_provider);
            sql = dic["sql"] as string ?? CommoditySql;
            ls_code = SqlText(dic.GetString("txtInput").Trim());

            // An empty txtInput browses by the other request fields. With none of them set, the
            // query covers every commodity not marked deleted, subject to the 10000 limit.
            if (ls_code.Length < 1)
            {
                ls_code_title = SqlText(dic.GetString("sort"));
                // 类别
                if (ls_code_title.Length > 0)
                    ln_be = ln_be + " and commodity.sort like '" + ls_code_title + "%'";
                // 供应商
                if (ln_provider.Length > 0)
                    ln_be = ln_be + " and commodity.provider= '" + ln_provider + "'";
                ln_depart = SqlText(dic.GetString("depart"));
                // 门店
                if (ln_depart.Length > 0)
                    ln_be = ln_be + " and commodity.code in(select code from sell_data where depart like '" + ln_depart + "' and state='正常')";
                ls_organ = SqlText(dic.GetString("organ"));
                // 卖场
                if (ls_organ.Length > 0)
                    ln_be = ln_be + " and commodity.code in(select code from sell_data where organ like '" + ls_organ + "' and state='正常')";
                ln_be += " " + ls_condition;

                // The same request fields narrow the stock subquery, with prefix matches on organ
                // and depart.
                if (ln_provider != string.Empty) ls_sql_stock += string.Format(" and cur_stock.provider = '{0}' ", ln_provider);
                if (ls_organ != string.Empty) ls_sql_stock += string.Format(" and cur_stock.organ like '{0}%' ", ls_organ);
                if (ln_depart != string.Empty) ls_sql_stock += string.Format(" and cur_stock.depart like '{0}%' ", ln_depart);
                sql = System.Text.RegularExpressions.Regex.Replace(sql, "from cur_stock where 1<>1 and", "from cur_stock where 1=1 " + ls_sql_stock + " and", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            else
            {
                ls_sql = string.Format("select 1 from commodity where  code='{0}'", ls_code);
                // An exact code is tried first, then an exact barcode, which also shows the
                // scanned barcode in the results.
                if (sqlca.Exists(ls_sql))
                {
                    ln_be = string.Format(" and commodity.code='{0}' ", ls_code);
                }
                else
                {
                    ls_sql = string.Format("select 1 from comm_barcode where barcode='{0}'", ls_code);
                    // 根据条码查询
                    if (sqlca.Exists(ls_sql))
                    {
                        sql = System.Text.RegularExpressions.Regex.Replace(sql, "AS BARCODE,", "as barcode1,'" + ls_code + "' as barcode,", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        ln_be = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code) ", ls_code);
                    }
                    else
                    {
                        // 条码处理
                        if (ls_code.Length >= 6 && base_function.IsNumber(ls_code))
                        {
                            // Six or more digits that end some barcode select every item with such
                            // a barcode.
                            ls_sql = string.Format("select 1 from comm_barcode where barcode like '%{0}'", ls_code);
                            if (sqlca.Exists(ls_sql))
                            {
                                ln_be = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ", ls_code);
                            }
                        }

                        // 查询条件
                        if (ln_be == string.Empty && ls_windows == "w_commodity_grid" && ls_code.Length >= 2)
                        {
                            // Name search applies only in w_commodity_grid, only for two or more
                            // characters, and only when nothing matched before.
                            ls_sql = string.Format("select 1 from commodity where name like '%{0}%'", ls_code);
                            if (sqlca.Exists(ls_sql))
                            {
                                ln_be = string.Format(" and commodity.name like '%{0}%'", ls_code);
                            }
                        }
                    }
                }
                // Input that matches nothing gets " and 1<>1", so the query returns no rows
                // instead of every commodity.
                if (ln_be == string.Empty) ln_be += " and 1<>1";
                ln_be = ln_be + " " + ls_condition;
                if (ln_provider != string.Empty) ls_sql_stock += string.Format(" and cur_stock.provider = '{0}' ", ln_provider);

            }
            ls_sql = base_function.gf_add_where("select count(*) from commodity where state<>'删除'", ln_be);
            ln_num = sqlca.GetInt32(ls_sql);
            // The count covers commodities not marked deleted that match ln_be, and above 10000
            // the request is refused with a warning before the main query runs.
            if (ln_num > 10000) throw new ServerWarningException("结果超过10000条,请重新查询!");

            ls_sql = base_function.gf_add_where(sql, ln_be);
            // In the browse branch the stock subquery was already rewritten above, so this changes
            // only typed searches, where only the provider filter applies.
            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, "from cur_stock where 1<>1 and", "from cur_stock where 1=1 " + ls_sql_stock + " and", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            List<xdic> list = sqlca.GetSQLJSon(ls_sql) as List<xdic>;

            // reqData is cast to xdic, and the list is stored in it under CommodityInfo.
            xdic_ext.add(dic["reqData"] as xdic, "CommodityInfo", list, true);

            return dic;
        }

        private static string SqlText(string value)
        {
            // Escapes a value for a single-quoted MySQL string: backslashes are doubled, then
            // quotes are doubled, so a'b\ becomes a''b\\. null becomes an empty string.
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}
