/*
 * Picks and drives a scale transfer object. GetTraffic maps a scale brand name to an objtraffic
 * subclass, either constructing it directly or creating it by type name through Activator, and
 * sets the type, port or scale-type fields along the way. The base class builds the product list
 * for the scales in GetReTable, which queries changed PLU rows for OrganCode through an
 * HttpConnection, fills cForm with ingredient rows and prices time-limited promotions in memory.
 * Subclasses override GetTrafficObject, GetTrafficForm, StartTraffic and StartProcess to turn
 * ReTable and cForm into device payloads. objtraffic_blsai posts CSV over HTTP to each scale,
 * while objtraffic_bcom hands a string to a native DLL; for the HTTP driver, zg, OrganCode, zh and
 * scales must be set before StartTraffic loads ReTable and builds payloads from it.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using g;

namespace Jalmevik.Forest.solriVia
{
    #region objtraffic类
    /// <summary>
    /// 称的父类
    /// </summary>
    public class objtraffic
    {
        public IntPtr Handle;
        /// <summary>
        /// 获取称重对像实例
        /// </summary>
        /// <param name="as_type">类型</param>
        /// <returns></returns>
        public static Object GetTraffic(String as_type)
        {
            // Returns null when the name matches no case, or when the reflected type cannot be
            // created or is not an objtraffic, so callers must check for null. llg_type stays 1
            // except for 大华3 and 大华4, which set it to 3 before falling through to the shared 大华
            // branch.
            objtraffic ret = null;
            Int32 llg_type = 1;
            System.Runtime.Remoting.ObjectHandle ret_object = null;
            String ls_classname = String.Empty;
            Int32 ll_port = 0;

            // For one specific corpid value, the plain 顶尖 name is redirected to the 顶尖(旧) driver.
            // corpid is static, so it must be assigned before this call for the redirect to apply.
            if (as_type == "顶尖" && corpid == "501463") as_type = "顶尖(旧)";

            // The name is upper-cased before matching, so Latin names match in any case; for
            // example, bplus reaches the BPLUS branch. Chinese names are unaffected. A null
            // as_type throws at this call.
            switch (as_type.ToUpper())
            {
                case "托利多":
                    ret = new Jalmevik.Forest.solriVia.objtraffic_tld();
                    break;
                case "寺冈":
                    ret = new Jalmevik.Forest.solriVia.objtraffic_sg();
                    // 寺冈 returns at once instead of breaking. The outcome is the same, since only
                    // the reflection path below sets Port.
                    return ret;
                case "寺冈SM110":
                    ls_classname = "objtraffic_sm110";
                    break;
                case "寺冈SM120":
                    ls_classname = "objtraffic_sm120";
                    break;    
                case "顶尖":
                case "顶尖LINK65":
                case "顶尖M3"://LINK 65 顶尖
                    ls_classname = "objtraffic_link65";
                    break;

                case "顶尖LINK66":
                case "顶尖LINK32":
                    ls_classname = "objtraffic_link66";
                    break;
                case "顶尖(旧)":
                    ls_classname = "objtraffic_djexe";
                    break;
                case "容大":
                    ls_classname = "rtsDrvX";
                    break;
                case "大华3":
                case "大华4":
                    llg_type = 3;
                    goto case "大华";
                case "友声":
                case "凯士":
                case "大华":
                    // 大华, 友声, 凯士 and the 大华3/4 variants share one class. iScaleType records the
                    // name as it was passed, before upper-casing, so the brands stay
                    // distinguishable after construction.
                    ret = new Jalmevik.Forest.solriVia.objtraffic_dh();
                    ret.ai_type = llg_type;
                    ret.iScaleType = as_type;
                    break;
                case "碧彩":
                    ret = new Jalmevik.Forest.solriVia.objtraffic_bc();
                    ret.ai_type = llg_type;
                    break;
                case "BPLUS":
                case "bplus":
                case "BPRO":
                    ls_classname = "objtraffic_bplus";
                    break;
                case "BCOM":
                case "bcom":
                    ls_classname = "objtraffic_bcom";
                    break;
                case "石田":
                case "石田ASTRA":
                    ls_classname = "objtraffic_st";
                    // The 石田 entries all use objtraffic_st and differ only in the port handed to
                    // it below.
                    ll_port = 50021;
                    break;
                case "石田AC4000":
                    ls_classname = "objtraffic_st";
					ll_port =7061;
					break;
				case "石田8000":
                    ls_classname = "objtraffic_st";
					ll_port =7061;
					break;
                case "太航FBX":
                    ls_classname = "objtraffic_thfbx";
                    break;
                case "百伦斯":
                case "佰伦斯":
                    ls_classname = "objtraffic_bls";
                    break;
                case "上海数衡":
                    ls_classname = "objtraffic_sh";
                    break;
                case "迪宝":
                    ls_classname = "objtraffic_db";
                    break;
                case "耐克斯":
                case "耐克斯MDS":
                    ls_classname = "objtraffic_nks";
                    break;
                case "辉宏":
                    ls_classname = "objtraffic_hh";
                    break;
                case "易衡":
                    ls_classname = "objtraffic_yh";
                    break;
                case "MTS":
                    ls_classname = "objtraffic_mts";
                    break;
                case "融讯":
                case "融讯伟业":
                    ls_classname = "objtraffic_rx";
                    break;
                case "百伦斯AI":case "佰伦斯AI":
                    ls_classname = "objtraffic_blsai";
                    break;
            }

            // This reflection path runs only when a case named a class instead of building the
            // object itself.
            if (ret == null && ls_classname != String.Empty)
            {
                try
                {
                    //获取对象
                    ret_object = Activator.CreateInstance(null, "Jalmevik.Forest.solriVia." + ls_classname.ToLower()); ;
                    //解包获取的对象
                    Object unwrap = ret_object.Unwrap();
                    if (unwrap is objtraffic)
                    {
                        ret = unwrap as objtraffic;
                        // Port is set only here, from ll_port, so every brand outside the 石田 cases
                        // gets 0.
                        ret.Port = ll_port;
                    }
                }
                catch
                {
                }
            }

            // Any exception during creation is swallowed by the empty catch, leaving ret null.
            return ret;
        }
        /// <summary>
        /// Convenience overload that reads through the zg connection and asks for the default Table
        /// result, so zg must be set first. Passing zg by ref lets an override replace the field's
        /// connection.
        /// </summary>
        public Object GetReTable(String as_lastdate)
        {
            return this.GetReTable(ref zg, as_lastdate);
        }

        /// <summary>
        /// 转义SQL字符串值
        /// </summary>
        /// <param name="value">值</param>
        /// <returns></returns>
        protected static string SqlText(string value)
        {
            // Escapes text for a single-quoted SQL literal: O'Neil becomes O''Neil and a\b becomes
            // a\\b. Null yields an empty string, so a missing value becomes an empty literal.
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 获取结果集
        /// </summary>
        /// <returns></returns>
        public virtual object GetReTable(ref HttpConnection zgpipe, String as_lastdate, String as_retype = "Table")
        {
            // Builds one row per scale PLU and sales department of OrganCode that changed since
            // as_lastdate, joining SH_TLD, COMMODITY, sell_data and sys_depart. A row also counts
            // as changed when a promotion for it ended yesterday, starts today, or was modified
            // since the cutoff. Rows sort by plu, with S2 departments first and M1, M2 and M4
            // last.
            String ls_sql = string.Empty;
            String ls_sh_agio = string.Empty;
            string ls_pricetype = string.Empty;
            // This value fills placeholder {5}. The default '' adds an empty literal column, so
            // the select list stays valid when no member-price column is wanted.
            string ls_plu_pricecolumn = "''";
            Jalmevik.Data.JsonTable tabSource = null;
            List<g.xdic> ltabTable = null, ltabwb = null;
            Int32 li_pos = 0;
            String ls_sql_where = string.Empty;

            ls_sql = "select ifnull(message,'') from pos_config where code='sh_agio'";
            // sh_agio feeds {3}. Only the text YES lets a promotion with no spec_price and an agio
            // strictly between 20 and 100 get a derived price; for example, price 10 with agio 85
            // gives 8.50. Otherwise the promotion's own spec_price is used, and the lowest one
            // wins when several apply.
            ls_sh_agio = zgpipe.GetString(ls_sql);
            //计算售价 
            ls_sql = "select message from pos_config where code='PluPriceType'";
            ls_pricetype = zgpipe.GetString(ls_sql);
            // With PluPriceType memprice, a second column also aliased price is appended. It takes
            // commodity.memprice when the department member price is unset or the department is of
            // an S or M3 nature, provided that member price is not above the list price; otherwise
            // it takes sell_data.memprice.
            if (ls_pricetype.ToLower() == "memprice")//会员价
                ls_plu_pricecolumn = "(case when (ifnull(sell_data.memprice,0)<=0 or sys_depart.nature in ('S2','M3','S1','S3','S4')) and commodity.memprice<=commodity.price then commodity.memprice else sell_data.memprice end) as price";

            // Placeholders: {0} the change cutoff, {1} the organ, {2} the comma list of scale
            // groups in zh, {3} the sh_agio flag, {4} the department natures to exclude, and {5}
            // the extra column. For example, zh 1,3 becomes ',1,3,' and matches like '%,3,%', so
            // group 3 matches and group 13 does not; an empty zh or ',,' matches every group.
            // TransALL NO excludes natures M3, S2, S3 and S4; otherwise only X3 is excluded.
            ls_sql = String.Format(@"SELECT 
				sell_data.organ,
				sell_data.depart,
				SH_TLD.PLU as plu,
				SH_TLD.code as code,
				(case when exists(select 1 from system_config where code='PLUDisplayProducer' and status=1) and ifnull(commodity.producer,'')<>'' then concat('[',commodity.producer,']',IfNull(COMMODITY.name,'')) else IfNull(COMMODITY.name,'') end) as name,
				IfNull(COMMODITY.spec,'') as spec,
				SH_TLD.ZH AS sort,
				cast(IfNull(commodity.JJFS,0) as decimal) as jjfs,
				(case when ifnull(sell_data.price,0)<=0 or sys_depart.nature in ('S2','M3','S1','S3','S4') then commodity.price else sell_data.price end) as price,
				ifnull(commodity.keepday,1) as bzq,
				IfNull(SH_TLD.pz,0) as pz,
				IfNull(SH_TLD.cfwb,0) as cfwb,
				IfNull(SH_TLD.tjq,0) as tjq,
				IfNull(SH_TLD.gdzl,0) as gdzl,
				cast(IfNull(SH_TLD.gjbz,0) as decimal) as gjbz,
				cast(IfNull(SH_TLD.dzbz,0) as decimal) as dzbz,
				ifnull((select (case when ifnull(pop_info.spec_price,0)<=0 and '{3}'='YES' and pop_info.agio>20 and pop_info.agio<100 then round((case when ifnull(sell_data.price,0)<=0 then commodity.price else sell_data.price end) * pop_info.agio * 0.01,2)
										 else pop_info.spec_price end) 
				  from pop_info where pop_info.code=sh_tld.code 
					and pop_info.enddate>=date_format(now(),'%Y-%m-%d') 
					and pop_info.startdate<=date_format(now(),'%Y-%m-%d') 
					and (case when pop_info.bill_type in ('商品限时特价','生鲜限时促销') then pop_info.endtime else '23:59' end)>=date_format(now(),'%H:%i')
					and (case when pop_info.bill_type in ('商品限时特价','生鲜限时促销') then pop_info.starttime else '00:00' end)<=date_format(now(),'%H:%i') 
					and pop_info.bill_type in ('商品特价促销','生鲜限时促销') 
					and pop_info.minamou_buy=0
					and (pop_info.spec_price>0 or (pop_info.agio>=20 and pop_info.agio<100))
					and ifnull(pop_info.vip_type,'')=''
					and pop_info.depart=sell_data.depart order by pop_info.spec_price limit 1),0) as spec_price,
				ifnull(SH_TLD.BQH,0) as bqh,
				(case when sys_depart.nature in ('S2','M3','S1','S3','S4') then commodity.memprice
						when ifnull(sell_data.memprice,0)>0 and sell_data.memprice<=sell_data.price then sell_data.memprice
						when ifnull(commodity.memprice,0)>0 and commodity.memprice<=commodity.price then commodity.memprice
						else commodity.price end) as memprice,
				commodity.provider,
				commodity.sort,
				ifnull(commodity.producer,'') as producer,
				commodity.unit,
				commodity.spell,
				(select max(ifnull(cur_stock.makedate,date_add(cur_stock.validate,interval 0 - commodity.keepday day) )) from cur_stock where cur_stock.code=sh_tld.code and cur_stock.organ='{1}') as busdate,
				GREATEST(commodity.moditime,sell_data.moditime,sh_tld.moditime) as moditime,
				(case when commodity.moditime>=sh_tld.moditime and commodity.moditime>=sell_data.moditime then commodity.moditime
					  when sell_data.moditime>=sh_tld.moditime and sell_data.moditime>=commodity.moditime then sell_data.moditime
					  else sh_tld.moditime end) as moditime1,
				{5}
		 FROM SH_TLD,COMMODITY,sell_data,sys_depart
		WHERE SH_TLD.code = COMMODITY.code
			AND (SH_TLD.moditime >= '{0}' or commodity.moditime>='{0}' or sell_data.moditime>='{0}' 
				or exists(select 1 from pop_info where pop_info.enddate=date_format(date_add(now(),interval -1 day),'%Y-%m-%d')  and pop_info.code=sh_tld.code and pop_info.organ=sell_data.organ)
				or exists(select 1 from pop_info where pop_info.startdate=date_format(now(),'%Y-%m-%d')  and pop_info.code=sh_tld.code and pop_info.organ=sell_data.organ)
				or exists(select 1 from pop_info where pop_info.moditime>='{0}' and pop_info.code=sh_tld.code and pop_info.organ=sell_data.organ)
				) 
			AND SELL_DATA.ORGAN='{1}' and sell_data.code=sh_tld.code
			-- and sell_data.depart in (select code from sys_depart where organ='{1}' and nature in ('M1','M2','M4','S2'))
			and sell_data.depart not in (select code from sys_depart where organ='{1}' and nature in ({4}))
			and sys_depart.organ=sell_data.organ
			and sys_depart.code=sell_data.depart
			and sell_data.state not in ('禁用','撤柜')
			and commodity.state not in ('禁用','删除')
			and (',{2},' like concat('%,',cast(sh_tld.zh as char),',%') or '{2}'='' or '{2}'=',,')
		  order by sh_tld.plu,(case when sys_depart.nature ='S2' then 0 when sys_depart.nature in ('M1','M2','M4') then 9 else 1 end)",
               SqlText(as_lastdate),
               SqlText(OrganCode),
               SqlText(zh),
               SqlText(ls_sh_agio),
               this.system_config?.GetString("TransALL")=="NO" ? "'M3','S2','S3','S4'" : "'X3'",
               ls_plu_pricecolumn);

            // Only the lower-cased retype is compared, so Table, TABLE and any unknown value all
            // take the default branch. The tablex branch returns early, skipping both cForm
            // loading and promotion pricing.
            switch (as_retype.ToLower())
            {
                case "tablex":
                    tabSource = zgpipe.GetSQLTable(ls_sql);
                    return tabSource;

                default:
                    ltabTable = zgpipe.GetSQLJSon(ls_sql) as List<g.xdic>;
                    if (ltabTable.Count <= 0)
                        throw new WarningException("无资料变化需要传输!");
                    break;
            }
            // Reuses the main query from its FROM onward, including joins, filters and ORDER BY,
            // as a subquery listing the same product codes. This way the ingredient rows cover
            // exactly the products being sent.
            li_pos = ls_sql.IndexOf("FROM SH_TLD,");
            ls_sql_where = "select sh_tld.code " + ls_sql.Substring(li_pos);

            //商品配料表
            ls_sql = "select * from commodity_acc where code in (" + ls_sql_where + ") and state='正常' and commodity_acc.bill_type='商品资料配料表' ";
            // cForm holds the ingredient rows that GetTrafficForm turns into extra text, and it is
            // replaced on every call.
            cForm = zgpipe.GetSQLJSon(ls_sql) as List<g.xdic>;

            //处理没有明细价的促销
            List<g.xdic> ltabPop = ltabTable.FindAll(row => row.GetDecimal("spec_price") <= 0);
            if (ltabPop != null && ltabPop.Count > 0)
            {
                ls_sql = String.Format(@"select * from pop_info 
											where pop_info.enddate>=date_format(now(),'%Y-%m-%d')
												and pop_info.startdate<=date_format(now(),'%Y-%m-%d')
												and pop_info.endtime>=date_format(now(),'%H:%i')
												and pop_info.starttime<=date_format(now(),'%H:%i')
												and pop_info.bill_type in ('生鲜限时促销')
												and pop_info.organ='{0}'
											", SqlText(OrganCode));
                ltabwb = zgpipe.GetSQLJSon(ls_sql) as List<g.xdic>;
                foreach (g.xdic curRow in ltabPop)
                {
                    // Candidates match on the product code, the provider, a code that prefixes the
                    // product's sort, or the department. The most specific type wins, in the order
                    // 商品折扣, 供应商折扣, 类别折扣, 部门折扣, 商场折扣; ties go to the longest code, then to the
                    // smallest agio.
                    g.xdic dicpop = ltabwb.FindAll(row => 1 == 1
                        && (row.GetString("code") == curRow.GetString("code") || row.GetString("code") == curRow.GetString("provider") || curRow.GetString("sort").StartsWith(row.GetString("code")))
                        || row.GetString("code") == curRow.GetString("depart")
                        ).OrderBy(row => row.GetString("type") == "商品折扣" ? 0 : 1)
                        .ThenBy(row => row.GetString("type") == "供应商折扣" ? 0 : 1)
                        .ThenBy(row => row.GetString("type") == "类别折扣" ? 0 : 1)
                        .ThenBy(row => row.GetString("type") == "部门折扣" ? 0 : 1)
                        .ThenBy(row => row.GetString("type") == "商场折扣" ? 0 : 1)
                        .ThenByDescending(row => row.GetString("code").Length)
                        .ThenBy(row => row.GetDecimal("agio")).FirstOrDefault();
                    // With no match, spec_price stays as it was. For example, price 12.50 with
                    // agio 80 gives 10.00, rounded to 2 places.
                    if (dicpop != null)
                        curRow["spec_price"] = Math.Round(curRow.GetDecimal("price") * dicpop.GetDecimal("agio") * 0.01M, 2);
                }
            }

            // The returned rows are the same objects that were repriced above, ready for the
            // caller to store in ReTable.
            return ltabTable;
        }

        /// <summary>
        /// 获取称资料传输对象
        /// </summary>
        /// <returns></returns>
        public virtual object GetTrafficObject()
        {
            // The base versions here and below return null or 0, or do nothing. Each scale driver
            // overrides the ones it uses.
            return null;
        }
        /// <summary>
        /// 带入结果集，获取称资料传输对象
        /// </summary>
        /// <returns></returns>
        public virtual object GetTrafficObject(object obj)
        {
            return null;
        }

        /// <summary>
        /// 获取物价单格式
        /// </summary>
        /// <returns></returns>
        public virtual object GetTrafficForm()
        {
            return null;
        }

        public virtual void StartTraffic()
        {

        }

        public virtual void StartTrafficWithProgress()
        {
        }
        /// <summary>
        /// Returns an xdic holding lastdate, the earliest lastdate among 正常 scales whose serverid
        /// is as_organ, and row, the count of SH_TLD rows for that organ changed since then; both
        /// are strings from GetSQLString. This count covers only SH_TLD, sell_data and commodity
        /// changes, not the promotion triggers that GetReTable also uses.
        /// </summary>
        public virtual object GetLastTime(IForestConnection hc, string as_organ, string as_scale_type)
        {
            String ls_sql = string.Empty;
            String ls_lastdate = string.Empty;
            xdic ret = new xdic();

            // A null connection falls back to zg.
            if (hc == null) hc = zg;

            ls_sql = string.Format("select min(lastdate) as lastdate from sh_scale where serverid='{0}' and state='正常'",
                                    SqlText(as_organ));
            ls_lastdate = hc.GetSQLString(ls_sql);

            ret["lastdate"] = ls_lastdate;

            ls_sql = string.Format(@"select count(*) from sh_tld,sell_data,commodity 
							where sh_tld.code=sell_data.code and sell_data.organ='{0}' and commodity.code=sh_tld.code
								and (sh_tld.moditime>='{1}' or commodity.moditime>='{1}' or sell_data.moditime>='{1}')",
                                SqlText(as_organ), SqlText(ls_lastdate));
            ret["row"] = hc.GetSQLString(ls_sql);

            return ret;
        }

        public virtual int StartProcess(object obj1)
        {
            return 0;
        }

        /// <summary>
        /// ReTable holds the rows from GetReTable, which the payload builders read and, in the
        /// BLSAI driver, annotate in place. cForm holds the ingredient rows loaded by the same
        /// call.
        /// </summary>
        public System.Collections.Generic.List<xdic> ReTable = null;
        public System.Collections.Generic.List<xdic> cForm = null;

        /// <summary>
        /// This connection is used by the one-argument GetReTable, by StartTraffic, and as the
        /// fallback in GetLastTime.
        /// </summary>
        public HttpConnection zg = null;
        /// <summary>
        /// 称的信息
        /// </summary>
        public System.Collections.Generic.List<Jalmevik.Forest.solriVia.str_scale> scales = new List<str_scale>();
        /// <summary>
        /// 商场编号
        /// </summary>
        public String OrganCode = string.Empty;
        /// <summary>
        /// 条码方式
        /// </summary>
        public String hjtm_fs = "PLU";
        /// <summary>
        /// 百伦斯 类型
        /// </summary>
        public int ai_type = 0;

        public string PluFile = string.Empty;
        public string PluExecute = string.Empty;
        public string LinkFile = string.Empty;

        public n_dwobject dw_list = null;
        public List<xdic> scalelist = null;
        /// <summary>
        /// Builds scalelist from the scales w_scale hands over, for the drivers that read their
        /// scales from it. A list the driver already has is kept.
        /// </summary>
        public void SetScaleList(List<str_scale> as_scales)
        {
            if (scalelist != null) return;
            scalelist = new List<xdic>();
            foreach (str_scale scale in as_scales)
                scalelist.Add(new xdic() { { "code", scale.code }, { "name", scale.name }, { "type", scale.type }, { "ipaddress", scale.ipaddress }, { "ip", scale.ipaddress }, { "lastdate", scale.lastdate } });
        }
        public string Nowdate = string.Empty;

        /// <summary>
        /// GetTraffic sets Port only for the 石田 drivers. zh is the scale-group list that filters
        /// GetReTable by SH_TLD.zh.
        /// </summary>
        public int Port = 0;
        public String zh = string.Empty;
        public int BarcodeType = 22;

        public xdic system_config = null;
        /// <summary>
        /// corpid and PriceColumn are static, so every driver instance shares them. PriceColumn
        /// names the row column that the BLSAI goods payload reads as the selling price.
        /// </summary>
        public static string corpid = string.Empty;
        public static string PriceColumn = "price";

        public static String sys_hjtm = null;

        public string iScaleType= string.Empty;
    }
    #endregion
    #region str_scale节点类
    /// <summary>
    /// Per-scale record handed to the drivers. The BLSAI driver writes a new lastdate into it after
    /// a successful goods post.
    /// </summary>
    public class str_scale
    {
        public int id = 0;
        public string code = string.Empty;
        public string name = string.Empty;
        public string ipaddress = string.Empty;
        public string type = string.Empty;
        public string lastdate = string.Empty;
        public string zh = string.Empty;
        public xdic Result = new xdic();
        public String LogFile = string.Empty;
        public string ScaleType = string.Empty;

        public string DataFile = string.Empty;
    }
    //自定义结构
    public class str_config
    {
        public string type = string.Empty;
        public string lastdate = string.Empty;
    }
    #endregion
    #region 百伦斯AI商秤
    public class objtraffic_blsai : objtraffic_tld
    {
        public objtraffic_blsai()
        {
        }

        /// <summary>
        /// Builds the BLSAI goods CSV from ReTable: a header line of field names, followed by each
        /// row rendered by ForestJson.to_result in the order of ls_fields. Rows are changed in
        /// place, so the added fields stay on ReTable afterwards.
        /// </summary>
        public override object GetTrafficObject()
        {
            decimal lpPrice;
            decimal lpSpec_Price;
            StringBuilder fildbuilder = new StringBuilder();
            int plu = 0;
            string item_no = String.Empty;
            string ret = String.Empty;
            String ls_fields = "goodsid,goodsname,unit,spell,typeid,subtypeid,item_no,deptid,groupid,price,maxprice," +
                                        "price_model,label_no,barcode_type,price_variable,discountable,shelflife,other_name,"
                                        + "label2_no,barcode2_type,sale_days,pack_days,tare,ice_content,barcode,extra_no,trace_no,"
                                        + "spell2,pack_date,pack_date_unit,shelflife_unit,best_date_unit,print_pack_date,print_shelflife,print_best_date,price2,price3,Price4";
            // Both the header and the rows use this list, which includes max_price and tare_no.
            ls_fields = "goodsid,goodsname,unit,spell,typeid,subtypeid,item_no,deptid,groupid,price,max_price," +
                                        "price_model,label_no,barcode_type,price_variable,discountable,shelflife,other_name,"
                                        + "label2_no,barcode2_type,sale_days,pack_days,tare,ice_content,barcode,extra_no,trace_no,"
                                        + "spell2,pack_date,pack_date_unit,shelflife_unit,best_date_unit,print_pack_date,print_shelflife,print_best_date,price2,price3,price4,tare_no";

            foreach (xdic row in this.ReTable)
            {
                // item_no starts as the product code. Without 商品编号 it becomes the last character
                // of the code followed by the PLU padded to 5 digits; for example, code 10023 with
                // PLU 42 gives 300042.
                item_no = row.GetString("code");
                plu = row.GetInt32("plu");
                lpPrice =row.GetDecimal(objtraffic.PriceColumn);
                lpSpec_Price = row.GetDecimal("spec_price");
                // The special price replaces the price only when it is positive and lower: price
                // 10 with spec_price 8 sends 8, while spec_price 12 sends 10. price4 still carries
                // the regular price column.
                if(lpSpec_Price > 0 && lpSpec_Price < lpPrice)
                    lpPrice = lpSpec_Price;
                // With 商品编号, item_no is characters 1 to 6 of the product code, left-padded with
                // zeros to 7 characters.
                if(hjtm_fs == "商品编号")
                    item_no= item_no.PadLeft(7, '0').Substring(1, 6);
                else
                    item_no = item_no.Substring(item_no.Length - 1) + plu.ToString().PadLeft(5, '0');
                row["goodsid"] = row["plu"];
                // Commas are stripped from names because the payload is comma-separated.
                row["goodsname"] = row.GetString("name").Replace(",","");
                row["item_no"] = item_no;
                row["deptid"] = ("");
                row["price2"] = row["memprice"];
                row["price4"] = row.GetDecimal("price");
                row["price"] = lpPrice;
                row["price_model"] = row["jjfs"];
                row["label_no"] = 0;
                row["barcode_type"] = 2;
                row["shelflife"] = row["bzq"];
                row["pack_days"] = 0;
                row["tare_no"] = " ";
                row["spell"] = row.GetString("spell").ToUpper();

                ret = ForestJson.to_result(row, ls_fields, ",");

                fildbuilder.Append(ret);
            }
            //-----------返回传输结果的串------------
            return ls_fields+"\r\n"+fildbuilder.ToString();
        }
        /// <summary>
        /// Sends goods, then extra text, to every BLSAI scale over HTTP on port 2405, logging each
        /// request and reply under logs. ls_nowdate is read from the database server through zg,
        /// with line breaks removed, and becomes the new lastdate of each scale that accepts the
        /// goods.
        /// </summary>
        public override void StartTraffic()
        {
            string ls_type = string.Empty;
            string ls_ip = string.Empty;
            string ls_name = string.Empty;
            string ls_lastdate = "2099-12-31";
            string ls_return = string.Empty;
            Object objret = null, objform = null;
            string pipefile1 = string.Empty;
            string ls_sql = string.Empty;
            string ls_nowdate = string.Empty;
            StringBuilder builder = new StringBuilder();
            string ls_dllpath = Jalmevik.NoName.ApplicationPath + "\\MUABLS.exe";

            ls_sql = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
            ls_nowdate = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            // When no list was supplied through SetScaleList, one is built here from scales. Only
            // 百伦斯AI and 佰伦斯AI entries are kept, with square brackets removed from their names.
            if (scalelist == null)
            {
                scalelist = new List<xdic>();
                for (int i = 0; i < scales.Count; i++)
                {
                    ls_type = scales[i].type;
                    if (ls_type != "百伦斯AI" && ls_type != "佰伦斯AI")
                        continue;
                    ls_ip = scales[i].ipaddress;
                    ls_name = scales[i].name.Replace("[", "").Replace("]", "");
                    xdic dicscale = new xdic();
                    dicscale["code"] = scales[i].code;
                    dicscale["name"] = ls_name;
                    dicscale["ip"] = ls_ip;
                    dicscale["ipaddress"] = ls_ip;
                    dicscale["RetCode"] = -1;
                    dicscale["lastdate"] = scales[i].lastdate;
                    // Each scale's lastdate is cleared until its goods post succeeds. The old
                    // value is kept in dicscale for choosing the change window.
                    scales[i].lastdate = string.Empty;
                    scalelist.Add(dicscale);
                }
            }
            if (scalelist == null || scalelist.Count <= 0)
                return;

            // The earliest stored lastdate sets the cutoff, so a scale that lags behind the others
            // gets everything it missed. A value that is not a date resends everything from
            // 2000-01-01.
            ls_lastdate = scalelist.Min(row => row.GetString("lastdate"));
            if (!base_function.IsDateTime(ls_lastdate))
                ls_lastdate = "2000-01-01";
            // An empty change set throws a WarningException out of GetReTable, so this return only
            // covers a null result.
            ReTable = GetReTable(ls_lastdate) as List<xdic>;
            if (ReTable == null || ReTable.Count == 0)
                return;

            // The goods CSV is built once and sent unchanged to every scale.
            objret = GetTrafficObject() as string;
            Directory.CreateDirectory(Jalmevik.NoName.ApplicationPath + "\\logs");

            foreach(xdic r in scalelist)
            {
                // Each scale gets its own try block, so one failing scale does not stop the rest.
                ls_ip = "http://"+r.GetString("ipaddress")+":2405/table/goods";
                try
                {
                    xdic dicHeads = new xdic();
                    dicHeads["postman-token"] = ("2b86e240-be3b-b897-295c-6a3b123c20a5");
                    dicHeads["cache-control"] = ("no-cache");
                    pipefile1 = Jalmevik.NoName.ApplicationPath + "\\logs\\blsai-"+r.GetString("code")+".txt";
                    ls_return = n_httpobject.GetWebMethodResult(ls_ip, "POST", null, objret, dicHeads,"text/csv;charset=utf-8");
                    System.Console.WriteLine(ls_ip + "\r\n" + ls_return);
                    // Only an answer with code 0 means the scale took the goods.
                    if ((global::g.xjson.to_object(ls_return) as xdic)?.GetString("code") != "0") throw new Exception(ls_return);
                    // Only this success path moves the scale's lastdate to the start time of the
                    // run. A failed scale's entry in scales is not updated.
                    scales.Find(scale => scale.code == r.GetString("code")).lastdate = ls_nowdate;
                    r["ReturnCode"] = "OK";
                    r["nowdate"] = ls_nowdate;
                    r["message"] = "传输成功";

                    ls_ip = "http://"+r.GetString("ipaddress")+":2405/table/extra_text";
                }
                catch (Exception ex)
                {
                    ls_return = ex.Message + "\r\n" + ex.StackTrace;
                    g.xerr.save_exception(ex);
                    System.Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
                    r["message"] = ex.Message;
                }
                finally
                {
                    // The log file is rewritten for each scale on success or failure. It holds the
                    // CSV sent and the reply or the error.
                    File.WriteAllText(pipefile1, objret + "\r\n\r\n"
                                    + ls_return);
                }

                //额外文本传输
                try
                {
                    xdic dicHeads = new xdic();
                    dicHeads["postman-token"] = ("2b86e240-be3b-b897-295c-6a3b123c20a5");
                    dicHeads["cache-control"] = ("no-cache");
                    pipefile1 = Jalmevik.NoName.ApplicationPath + "\\logs\\blsai-extra_text_" + r.GetString("code") + ".txt";
                    // GetTrafficForm runs again for every scale against the same ReTable and
                    // cForm, so it writes the same values each time.
                    objform = GetTrafficForm() as string;
                    ls_ip = "http://" + r.GetString("ipaddress") + ":2405/table/extra_text";
                    ls_return = "";
                    // With no ingredient rows the form is an empty string, and no request is made.
                    // A failure here sets message but leaves the goods result and lastdate as they
                    // are.
                    if(objform.ToString().Length > 10)
                        ls_return = n_httpobject.GetWebMethodResult(ls_ip, "POST", null, objform, dicHeads, "text/csv;charset=utf-8");
                }
                catch (Exception ex)
                {
                    ls_return = ex.Message + "\r\n" + ex.StackTrace;
                    g.xerr.save_exception(ex);
                    System.Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
                    r["message"] = ex.Message;
                }
                finally
                {
                    File.WriteAllText(pipefile1, "url:\r\n"+ls_ip+ "\r\n\r\nReq:\r\n" + objform + "\r\n\r\n"
                                    + ls_return);
                }
            }
        }

        /// <summary>
        /// 获取价签格式
        /// </summary>
        /// <returns></returns>
        public override Object GetTrafficForm()
        {
            // Builds the extra_text CSV. For each row with a positive PLU and matching ingredient
            // rows in cForm, up to four entries ordered by no become text1 to text4 as
            // item:message, with commas in the message turned into dots. Only rows marked state1
            // 正常 here are written, after one header line.
            int plu=0;
            string ls_data=string.Empty;
            List<xdic> lsCFormSel = new List<xdic>();
            int i = 0;
            StringBuilder fildbuilder = new StringBuilder();

            foreach (xdic curRow in ReTable)
            {
                plu = curRow.GetInt32("plu");
                if (plu <= 0)
                    continue;
                IEnumerable<xdic> acc_rows = cForm.FindAll(row => row.GetString("code") == curRow.GetString("code")
                            && row.GetString("item") != string.Empty && row.GetString("message") != string.Empty).OrderBy(row => row.GetInt32("no")).Take(4);
                if(acc_rows == null || acc_rows.Count() <= 0)
                    continue;
                i = 1;
                foreach (xdic drfr1 in acc_rows)
                {
                    if (i > 4)
                        break;
                    ls_data = String.Format("{0}:{1}",drfr1.GetString("item"),drfr1.GetString("message").Replace(",","."));
                    curRow["text"+i.ToString()] = ls_data;
                    i = i + 1;
                }
                // extra_no takes the PLU, the same value the goods payload sends as goodsid.
                curRow["extra_no"] = curRow["plu"];
                curRow["deptid"] = "0";
                curRow["groupid"] = "0";
                curRow["state1"] = "正常";
            }
            List <xdic> ltab = ReTable.FindAll(row => row.GetString("state1") == "正常");

            if(ltab != null && ltab.Count() > 0)
            {
                ls_data = "extra_no,deptid,groupid,text1,text2,text3,text4";
                fildbuilder.AppendLine(ls_data);
                ls_data = ForestJson.to_result(ltab, "extra_no,deptid,groupid,text1,text2,text3,text4", ",");
                fildbuilder.AppendLine(ls_data);
            }

            return fildbuilder.ToString();
        }

    }
    #endregion
    #region BCOM非医疗称
    /// <summary>
    /// BCOM driver. StartProcess passes obj1 to the native Transfer_Ethernet entry point of
    /// Transfereth_Bcom.dll and returns its int result unchanged. obj1 must be a string; any other
    /// value arrives as null.
    /// </summary>
    public class objtraffic_bcom : objtraffic_tld
    {

        [DllImport("Transfereth_Bcom.dll", EntryPoint = "Transfer_Ethernet")]
        private static extern int Transfer_Ethernet_Bcom(string szTrfout);
        public override int StartProcess(Object obj1)
        {
            int iRet = 0;
            string pipefilekz = obj1 as string;
            iRet = Transfer_Ethernet_Bcom(pipefilekz);

            return iRet;
        }
    }
    #endregion
}
