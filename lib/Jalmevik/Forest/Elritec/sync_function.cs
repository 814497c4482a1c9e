/*
 * Synchronizes one store's local database with its headquarters database through two
 * IForestConnection objects. CheckSystemConfig must run first: it reads the ini file, opens both
 * connections, checks that corp, store and distribution center agree on both sides, refuses while
 * a recent lock row exists, and fills sys_down and sys_up. SystemDown copies each download item
 * from remote to local against a per-item moditime watermark kept in the remote ms_updown, then
 * recalculates costs, merges staff and permissions and reviews bills. SystemUpload pushes each
 * upload item from local to remote under a lock row, with its watermarks kept in the local
 * ms_updown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Jalmevik.Forest;
using Jalmevik;
using g;
using System.Text.RegularExpressions;

namespace Jalmevik.Forest.Elritec
{
    /// <summary>
    /// Holds the connections, store identity and item lists that CheckSystemConfig fills and that
    /// SystemDown and SystemUpload then read, so one instance serves one store.
    /// </summary>
    public class sync_function
    {
        /// <summary>
        /// Path of the ini file read by CheckSystemConfig: the Main section holds CorpID, Organ,
        /// ConnectionType, server and Port, and the Remote section holds Server and Port.
        /// </summary>
        public string iniFile = string.Empty;
        /// <summary>
        /// Progress text goes into this box; the caller assigns the box it shows, and log only
        /// appends to whatever box is here.
        /// </summary>
        public TextBox LogControl = new TextBox();
        /// <summary>
        /// Set whenever CheckSystemConfig returns false, naming the first check that failed.
        /// </summary>
        public string Errmsg = string.Empty;
        /// <summary>
        /// Filled by CheckSystemConfig; SystemDown walks sys_down and SystemUpload walks sys_up,
        /// each in list order.
        /// </summary>
        public List<ms_updown> sys_down = new List<ms_updown>();
        public List<ms_updown> sys_up = new List<ms_updown>();
        /// <summary>
        /// Store-side connection. CheckSystemConfig creates both connections only while this is
        /// still null, so a connection assigned beforehand is reused and only its server, port and
        /// database are reset.
        /// </summary>
        public IForestConnection zglocal = null;
        public IForestConnection zgremote = null;
        /// <summary>
        /// CorpID and OrganCode are set only after the local checks pass, and every later query
        /// that filters by store uses OrganCode.
        /// </summary>
        public string CorpID = string.Empty;
        public string OrganCode = string.Empty;
        /// <summary>
        /// Starts as "YES"; the VIP checks in GetDatadownItems and GetUploadItems can only set it
        /// to "NO", so once any check trips it the VIP items stay out of both lists for the life of
        /// this object.
        /// </summary>
        public string VipDown = "YES";
        /// <summary>
        /// Reader over iniFile, created anew on each CheckSystemConfig call.
        /// </summary>
        public OptionCarry opt = null;
        /// <summary>
        /// Holds SYS_JMFS from the local system_config, which CheckSystemConfig reads when deciding
        /// whether a franchise store may sync.
        /// </summary>
        public xdicstring sys_config = new xdicstring();
        /// <summary>
        /// Builds the download list in the order SystemDown processes it. Item is the table to
        /// read, and Name is the label that keys both the ms_updown watermark row and SystemDown's
        /// dispatch; several entries share Item billdata_fath and differ only by Name, which is why
        /// SystemDown switches on Name. It queries both connections and uses OrganCode, so it runs
        /// after CheckSystemConfig has connected.
        /// </summary>
        public List<ms_updown> GetDatadownItems()
        {
            string ls_sql = string.Empty;
            string ls_style = string.Empty;
            // This local list hides the field of the same name; the field changes only when the
            // caller assigns the returned list.
            List<ms_updown> sys_down = new List<ms_updown>();

            ms_updown dr = null;
            // Being first, 资料清理 loads and applies the center's deletion requests before any table
            // below it is refreshed.
            dr = new ms_updown(); dr.Item = "ms_d_datadel"; dr.Name = "资料清理"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "sys_organ"; dr.Name = "门店资料"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "sys_depart"; dr.Name = "部门信息"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "comm_sort"; dr.Name = "商品类别"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "provider"; dr.Name = "供应商资料"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "contract"; dr.Name = "供应商合同"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "contract_organ"; dr.Name = "合同执行机构"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "contract_fee"; dr.Name = "合同费用"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "contract_remark"; dr.Name = "合同条款"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "batch_client"; dr.Name = "批发客户资料"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "batch_organ"; dr.Name = "机构批发客户"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "client_comm"; dr.Name = "客户价格明细"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "provider_price"; dr.Name = "供应商产品目录"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "sell_data"; dr.Name = "商品部门资料"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity"; dr.Name = "商品资料"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_chi"; dr.Name = "组装商品"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_form"; dr.Name = "产成品成份"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_acc"; dr.Name = "商品资料配料表"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_size"; dr.Name = "服装商品尺码"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_image"; dr.Name = "商品资料图片"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "comm_barcode"; dr.Name = "商品条码"; sys_down.Add(dr);
            // The query returns a fixed nine-character literal only when a local SH_DOWN row with
            // status 0 exists; an empty result, shorter than five characters, adds the PLU item.
            ls_sql = "select 'aaaaaaaaa' from system_config where code='SH_DOWN' and status=0";
            ls_style = zglocal.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
            if (ls_style.Length < 5) { dr = new ms_updown(); dr.Item = "sh_tld"; dr.Name = "PLU资料"; sys_down.Add(dr); }
            dr = new ms_updown(); dr.Item = "code_list"; dr.Name = "系统运行参数"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "adjust_fath"; dr.Name = "商品变价通知单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "billdata_fath"; dr.Name = "商品调拨单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "billdata_fath"; dr.Name = "商品订货单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "billdata_fath"; dr.Name = "商品要货申请单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "billdata_fath"; dr.Name = "商品退货通知单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "billdata_fath"; dr.Name = "成本调整通知单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "shopsell_fath"; dr.Name = "联营成本对帐单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "sell_fath"; dr.Name = "销售小票调整通知单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "casherror_fath"; dr.Name = "收银员缴款单"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "salefq_fath"; dr.Name = "满省促销"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "salefq_info"; dr.Name = "促销送券规则信息"; sys_down.Add(dr);

            // The remote vip_down message holds an extra SQL condition in which '#' stands for a
            // quote, and an empty message is replaced by a fixed default text. A result of at
            // least six characters is appended to a lookup of this store in sys_organ; if the
            // store matches, VIP data is not downloaded. For example nature=#8# becomes " and
            // nature='8'", so a store of nature 8 gets VipDown "NO".
            ls_sql = string.Format(@"select (case when ifnull(message,'')='' then 'nature＝100' else message end) from system_config where code='vip_down' and status=0");
            ls_style = zgremote.GetSQLString(ls_sql);
            if (ls_style.Length >= 6)
            {
                ls_style = " and " + ls_style.Replace("#", "'");
                ls_sql = string.Format(@"select code from sys_organ where code='{0}' {1}", OrganCode, ls_style);
                ls_style = zgremote.GetSQLString(ls_sql);
                if (ls_style.Length >= 2) VipDown = "NO";
            }
            if (VipDown == "YES")
            {
                // A local RemoteCardServer row with message YES also turns VIP download off, as
                // does a local vip_down message of exactly NO below.
                ls_sql = "select message from system_config where code='RemoteCardServer' and message='YES'";
                ls_style = zglocal.GetString(ls_sql);
                if (ls_style.Length >= 2) VipDown = "NO";
            }
            if (VipDown == "YES")
            {
                ls_sql = "select message from system_config where code='vip_down'";
                ls_style = zglocal.GetSQLString(ls_sql);
                if (ls_style == "NO") VipDown = "NO";
            }
            // Only when all three checks leave VipDown at YES are the member, card and coupon
            // items added.
            if (VipDown == "YES")
            {
                dr = new ms_updown(); dr.Item = "vip_type"; dr.Name = "会员卡类型"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "vip_books"; dr.Name = "会员帐户信息"; 
                dr = new ms_updown(); dr.Item = "vip_customers"; dr.Name = "会员信息"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "vip_integral_set"; dr.Name = "会员积分规则"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "vip_cards"; dr.Name = "会员卡信息"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "vip_card_jns"; dr.Name = "会员消费明细"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "account_integral"; dr.Name = "会员卡积分明细"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "vip_bags"; dr.Name = "储值卡信息"; 
                dr = new ms_updown(); dr.Item = "wkq_type"; dr.Name = "微卡券信息"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "wkq_rule"; dr.Name = "微卡券规则"; sys_down.Add(dr);
                dr = new ms_updown(); dr.Item = "pos_config"; dr.Name = "会员充值赠送规则"; sys_down.Add(dr);
            }
            // Accounting, staff, permission and supplier settlement items are downloaded whatever
            // the VIP setting is.
            dr = new ms_updown(); dr.Item = "kd_facct"; dr.Name = "会计科目"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "PERSONNEL"; dr.Name = "操作员/收银员"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "OPERATOR_PUR_FD"; dr.Name = "操作员权限"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "RECEIVER_PUR"; dr.Name = "收银员权限"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "WINDOW_CONFIG"; dr.Name = "程序设置选项"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "bill_print"; dr.Name = "打印记录"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "bill_treasurer"; dr.Name = "票据记帐记录"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_info"; dr.Name = "商品调价权限"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "account_prov"; dr.Name = "供应商应付款明细"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "balance_chi"; dr.Name = "供应商结算单子表"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "balance_fath"; dr.Name = "供应商结算单主表"; sys_down.Add(dr);
            dr = new ms_updown(); dr.Item = "pay_record"; dr.Name = "付款记录单"; sys_down.Add(dr);
            return sys_down;
        }
        /// <summary>
        /// Validates the configuration and both databases in a fixed order and stops at the first
        /// failure with Errmsg set and false returned. Each step builds on the one before: the corp
        /// id is checked on the server before the db&lt;CorpID&gt; database is opened, the store
        /// code is checked locally before the remote is used, and the item lists are built last
        /// because they query both sides with OrganCode.
        /// </summary>
        public bool CheckSystemConfig()
        {
            string ls_sql = string.Empty;
            string ls_corpid = string.Empty;
            string ls_organ = string.Empty;
            string ls_ret = string.Empty;
            string ls_port = string.Empty;
            string ls_server = "本地模式";
            string zb_whatcode = string.Empty;
            string zb_conntype = "HTTP";
            List<xdic> drs = null;
            xdic newdr = null;
            string ls_mac = string.Empty;
            ls_mac = base_function.GetMac();
            // Settings come from the Main and Remote sections of iniFile; an empty CorpID or Organ
            // stops here before any connection is made.
            opt = new OptionCarry(iniFile);
            ls_corpid = opt.GetString("Main", "CorpID");
            ls_organ = opt.GetString("Main", "Organ");
            if (ls_corpid == string.Empty)
            {
                Errmsg = "系统配置文件配置错误CorpID";
                return false;
            }
            if (ls_organ == string.Empty)
            {
                Errmsg = "系统配置文件配置错误Organ";
                return false;
            }
            if (zglocal == null)
            {
                // ConnectionType defaults to HTTP and is compared case-insensitively; OLEDB and
                // ODBC both get SQLDbConnection, and any other value fails the check.
                zb_conntype = opt.GetString("Main", "ConnectionType", "HTTP");
                switch (zb_conntype.ToUpper())
                {
                    case "HTTP":
                        HttpConnection.ApplicationKey = "00000000-0000-0000-0000-000000000000";
                        zglocal = new HttpConnection();
                        zgremote = new HttpConnection();
                        break;
                    case "OLEDB":
                    case "ODBC":
                        zglocal = new SQLDbConnection();
                        zgremote = new SQLDbConnection();
                        break;
                    default:
                        Errmsg = "系统配置文件配置错误ConnectionType";
                        return false;
                }
                // Both connections store the upper-cased type, so "odbc" in the file becomes
                // "ODBC".
                zglocal.IsBackground = true;
                zglocal.ConnectionType = zb_conntype.ToUpper();
                zgremote.IsBackground = true;
                zgremote.ConnectionType = zb_conntype.ToUpper();
            }
            zglocal.ServerName = opt.GetString("Main", "server");
            if (zglocal.ServerName == string.Empty)
            {
                Errmsg = "本地服务器Server配置错误！";
                return false;
            }
            ls_port = opt.GetString("Main", "Port");
            // Port must be non-empty and pass base_function.IsNumber; it is kept as text in
            // ServerPort.
            if (ls_port == string.Empty || !base_function.IsNumber(ls_port))
            {
                Errmsg = "本地服务器Port配置错误！";
                return false;
            }
            zglocal.ServerPort = ls_port;
      
            // This first connect has no database set yet and serves only to read the corp id from
            // the unpointx schema.
            if (!zglocal.Connect())
            {
                Errmsg = "本地服务器连接失败：" + zglocal.ErrorMessage;
                return false;
            }
            // ls_server is fixed just before the switch, so it always takes the local-mode branch,
            // which requires the server's CORPID to equal the ini CorpID.
            ls_server = "本地模式";
            switch (ls_server)
            {
                case "本地模式":
                    ls_sql = "select message from unpointx.system_config where corpid='SYSTEM' and code='CORPID'";
                    ls_ret = zglocal.GetString(ls_sql);
                    // IsCompleted other than 1 marks a failed query, whose ErrorMessage becomes
                    // Errmsg.
                    if (zglocal.IsCompleted != 1)
                    {
                        Errmsg = zglocal.ErrorMessage;
                        return false;
                    }
                    if (ls_ret != ls_corpid)
                    {
                        Errmsg = "系统配置与服务器配置不符1！";
                        return false;
                    }
                    break;
                case "云模式":
                    Errmsg = "暂开发中......";
                    break;
                default:
                    break;
            }
            // The connection is closed and reopened so the corp database takes effect: CorpID 1001
            // gives database db1001.
            zglocal.Database = "db" + ls_corpid;
            zglocal.Close();
            if (!zglocal.Connect())
            {
                Errmsg = zglocal.ErrorMessage;
                return false;
            }
            CorpID = ls_corpid;
            OrganCode = ls_organ;
            // The local MS setting must equal the ini Organ; line breaks are stripped from the
            // text result before comparing.
            ls_sql = "select message from system_config where code='MS'";
            ls_ret = zglocal.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
            if (ls_ret != ls_organ)
            {
                Errmsg = string.Format(@"系统配置与服务器配置不符({0}:{1})！", ls_ret, ls_organ);
                return false;
            }
            // Returns 1 when the store's own sys_organ row has an empty centerid, so only stores
            // that belong to a center may sync.
            ls_sql = string.Format("select 1 from sys_organ where code='{0}' and ifnull(centerid,'')=''", ls_organ);
            ls_ret = zglocal.GetString(ls_sql);
            if (ls_ret != string.Empty)
            {
                Errmsg = "当前门店不允许进行数据通讯！";
                return false;
            }
            // The remote side reads the Remote section but uses the same db<CorpID> database name
            // as the local side.
            zgremote.ServerName = opt.GetString("Remote", "Server");
            if (zgremote.ServerName == string.Empty)
            {
                Errmsg = "远程服务器Server配置错误！";
                return false;
            }
            ls_port = opt.GetString("Remote", "Port");
            if (ls_port == string.Empty || !base_function.IsNumber(ls_port))
            {
                Errmsg = "远程服务器Port配置错误！";
                return false;
            }
            zgremote.ServerPort = ls_port;
            zgremote.Database = "db" + CorpID;

            if (!zgremote.Connect())
            {
                Errmsg = "总部服务器连接失败：" + zgremote.ErrorMessage;
                return false;
            }
            ls_sql = "select message from unpointx.system_config where corpid='SYSTEM' and code='CORPID'";
            ls_ret = zglocal.GetString(ls_sql);
            if (ls_ret != ls_corpid)
            {
                Errmsg = "系统配置与服务器配置不符3！";
                return false;
            }
            // SYS_JMFS is read only when its status is 1; an empty value means the franchise check
            // below cannot refuse.
            ls_sql = "select message from system_config where code='SYS_JMFS' and status=1";
            sys_config["SYS_JMFS"] = zglocal.GetSQLString(ls_sql);
            // Records the remote address as server:port in the local ZBSERVER setting, inserting
            // it by copying the MS row's other columns when missing and updating it otherwise.
            ls_sql = "select 1 from system_config where code='ZBSERVER'";
            ls_ret = zglocal.GetString(ls_sql);
            if (ls_ret == string.Empty)
            {
                ls_sql = string.Format(@"insert into system_config(corpid,code,status,message,automatism_len,table_name,table_column,title,type)
						select corpid,'ZBSERVER',status,'{0}',automatism_len,table_name,table_column,title,type from system_config where code='MS';"
                    , zgremote.ServerName + ":" + zgremote.ServerPort);
            }
            else
            {
                ls_sql = string.Format("update system_config set message='{0}' where code='ZBSERVER';", zgremote.ServerName + ":" + zgremote.ServerPort);
            }
            zglocal.ExecuteSQLTransaction(ls_sql);
            // The headquarters code is the smallest remote sys_organ code with an empty centerid.
            // The store, which must be in state 正常 on the remote, has to name that code as its
            // centerid, and the remote MS setting has to equal it as well.
            ls_sql = "select min(code) from sys_organ where ifnull(centerid,'')=''";
            ls_ret = zgremote.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
            zb_whatcode = ls_ret;
            ls_sql = string.Format("select centerid,nature from sys_organ where code='{0}' and state='正常'", OrganCode);
            drs = zgremote.GetSQLJSon(ls_sql) as List<xdic>;
            if (drs == null || drs.Count == 0)
            {
                Errmsg = "门店所属配送中心不正确1！";
                return false;
            }
            newdr = drs[0];
            ls_ret = ForestJson.GetItem(newdr, "Centerid");
            if (ls_ret != zb_whatcode)
            {
                Errmsg = "门店所属配送中心不正确2！";
                return false;
            }
            ls_sql = string.Format("select message from system_config where code='MS'");
            ls_ret = zgremote.GetString(ls_sql);
            if (zb_whatcode != ls_ret)
            {
                Errmsg = "门店所属配送中心不正确3！";
                return false;
            }
            // With SYS_JMFS set to 自主模式, a store whose remote nature is 8 is refused.
            if (sys_config["SYS_JMFS"] == "自主模式" && ForestJson.GetItem(newdr, "nature") == "8")
            {
                Errmsg = "当前加盟门店不允许与总部进行数据交换！";
                return false;
            }
            ls_sql = string.Format("select * from sys_organ where code='{0}'", OrganCode);
            drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
            if (drs == null || drs.Count <= 0)
            {
                Errmsg = "门店信息提取失败！";
                return false;
            }
            // The local store row is cloned and compared with the first remote organ that has an
            // empty centerid: both must carry the same corpid, and the local centerid must equal
            // that organ's code.
            xdic organdr = ForestJson.Clone(drs[0]);
            ls_sql = string.Format("select * from sys_organ where ifnull(centerid,'')='' ");
            drs = zgremote.GetSQLJSon(ls_sql) as List<xdic>;
            if (drs == null || drs.Count <= 0)
            {
                Errmsg = "总部门店信息提取失败！";
                return false;
            }
            xdic zzdr = drs[0];
            if (organdr.GetString("corpid") != zzdr.GetString("corpid"))
            {
                Errmsg = "总部与分店corpid不匹配！";
                return false;
            }
            if (organdr.GetString("centerid") != zzdr.GetString("code"))
            {
                Errmsg = "所属配送机构不正确！";
                return false;
            }
            // A lock row in table_lock written less than 10 minutes ago, on either side, means
            // another sync is running. SystemUpload writes these rows with its start time and
            // deletes them when it ends.
            ls_sql = "select 1 from table_lock where name='elritec' and recdate>=date_add(now(),interval -10 minute);";
            ls_ret = zglocal.GetString(ls_sql);
            if (ls_ret == "1")
            {
                Errmsg = "其它用户正在进行数据通讯！";
                return false;
            }
            ls_sql = "select 1 from table_lock where name='elritec' and recdate>=date_add(now(),interval -10 minute);";
            ls_ret = zgremote.GetString(ls_sql);
            if (ls_ret == "1")
            {
                Errmsg = "其它门店正在进行数据通讯,请稍后再试！";
                return false;
            }
            // The lists are built last because both need OrganCode and the two open connections.
            sys_down = GetDatadownItems();
            sys_up= GetUploadItems();
            return true;
        }
        /// <summary>
        /// Merges the rows of the remote query as_sql into local table as_tbname through a staging
        /// table ms_t_&lt;as_tbname&gt;: rows already present, matched by as_where, are updated
        /// column by column, and the rest are inserted. as_columns is a comma-wrapped list of
        /// columns the update leaves alone. Staging failures throw; a failed final transaction
        /// returns false with the error left on zgt.
        /// </summary>
        public bool ue_down_replace(IForestConnection zgs,IForestConnection zgt,string as_sql,string as_tbname,string as_where,string as_columns="")
        {
            if (! ue_down_temptable(zgs,zgt,as_sql,as_tbname,"ms_t_" + as_tbname)) throw new Exception("下传数据到临时表ms_t_commodity失败!"); ;
            string ls_sql = string.Empty;
            string ls_update = string.Empty;
            string ls_insert = string.Empty;
            string ls_extends = string.Empty;
            System.Text.StringBuilder lsb_sql = new System.Text.StringBuilder();
            // Default update exclusions. A column is skipped when as_columns contains it wrapped
            // in commas, so with ",code,price," the column price keeps its local value while name
            // is overwritten.
            if (as_columns == string.Empty)
            {//需要指定列
                switch (as_tbname)
                {
                    case "commodity":
                        as_columns = ",code,main_barcode,corpid,costprice,price,memprice,batchprice,provider,nature,ifstock,ifsale,rate,otherrate,cxfs,moditime,moditime_fd";
                        break;
                    case "sell_data":
                        as_columns = ",depart,code,corpid,accdate,costprice,price,memprice,batchprice,provider,nature,ifstock,ifsale,rate,otherrate,cxfs,moditime,moditime_fd,kd";
                        break;
                    case "contract_organ":
                        as_columns = ",corpid,id,organ,startdate,enddate,style,modiprice,accprice,xprc,pzs,state,";
                        as_columns = ",corpid,id,organ,";
                        break;
                }
            }
            // Default match between target and staging rows: sell_data by kd, contract_organ by id
            // and organ, every other table by code, e.g. " commodity.code=ms_t_commodity.code ".
            if (as_where == string.Empty)
            {
                switch (as_tbname.ToLower())
                {
                    case "sell_data":
                        as_where = string.Format(" {0}.kd=ms_t_{0}.kd ", as_tbname);
                        break;
                    case "contract_organ":
                        as_where = string.Format(" {0}.id=ms_t_{0}.id and {0}.organ=ms_t_{0}.organ ", as_tbname);
                        break;
                    case "commodity":
                        as_where = string.Format(" {0}.code=ms_t_{0}.code ", as_tbname);
                        break;
                    default:
                        as_where = string.Format(" {0}.code=ms_t_{0}.code ", as_tbname);
                        break;
                }
            }
            //update
            ls_sql = string.Format(@"select concat('{0}.',name,'=ms_t_{0}.',name,',') from syscolumns 
				where tbname='{0}' and '{1}' not like concat('%,',name,',%')
					and name in (select name from syscolumns s1 where s1.tbname='ms_t_{0}') and name<>'nd' order by colid",
                                 as_tbname, as_columns);
            // The syscolumns query yields one "t.col=ms_t_t.col," per column found in both tables,
            // minus nd and the exclusions, in column order. Row breaks become commas, the loop
            // collapses doubled commas and the trailing comma is cut: "a=x,<break>b=y,<break>"
            // becomes "a=x,,b=y,,", then "a=x,b=y,", then "a=x,b=y".
            ls_update = zgt.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
            // Replace repeats until no ",," is left, because one pass turns ",,," into ",," only.
            for (; ls_update.IndexOf(",,") >= 0; ls_update = ls_update.Replace(",,", ","))
            {
            }
            if (ls_update.EndsWith(",")) ls_update = ls_update.Substring(0, ls_update.Length - 1);
            ls_update = string.Format(@"update {0} inner join ms_t_{0} on {1}
				set {2};", as_tbname, as_where, ls_update);
            // Extra commodity steps join the batch around the update. Because costprice is in the
            // default exclusion list and the zeroing of staged costprice comes after the main
            // update, the zeroing only affects the cost of rows that the later insert adds.
            if (as_tbname == "commodity")
            {
                ls_extends += string.Format(@"update ms_t_commodity inner join sell_data on sell_data.code=ms_t_commodity.code and sell_data.organ='{0}' and sell_data.style>ms_t_commodity.style
					set ms_t_commodity.style=sell_data.style
					where 1<>1;", OrganCode);
                // The nature 组装商品 flows one way: a staged assembled product marks the local row,
                // but this statement never resets a local assembled product.
                ls_update += @"update commodity inner join ms_t_commodity on commodity.code=ms_t_commodity.code and ms_t_commodity.nature='组装商品'
					set commodity.nature=ms_t_commodity.nature
					where commodity.nature<>'组装商品';";
                ls_update += @"update ms_t_commodity set costprice = 0 
					where exists(select 1 from sys_organ,system_config where system_config.code='MS' and system_config.message=sys_organ.code and sys_organ.nature=8)
						and exists(select 1 from system_config where code='SYS_JMFS' and message='无进价模式');";
                // main_barcode is excluded from the general update, so this fills it only where
                // the local value is empty or null.
                ls_update += @"update commodity inner join ms_t_commodity on ms_t_commodity.code=commodity.code
					set commodity.main_barcode=ms_t_commodity.main_barcode
					where commodity.main_barcode='' or commodity.main_barcode is null;";

            }
            //insert
            ls_sql = string.Format(@"select name from syscolumns where tbname='{0}' and name in (select name from syscolumns s1 where s1.tbname='ms_t_{0}') and name not in ('nd','moditime') order by colid", as_tbname);
            // Insert columns are those present in both tables except nd and moditime.
            ls_insert = zgt.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
            for (; ls_insert.IndexOf(",,") >= 0; ls_insert = ls_insert.Replace(",,", ","))
            {
            }
            if (ls_insert.EndsWith(",")) ls_insert = ls_insert.Substring(0, ls_insert.Length - 1);
            // replace into takes only staged rows with no match under as_where, so rows handled by
            // the update above are not inserted a second time.
            ls_sql = string.Format(@"replace into {0}({2}) select {2} from ms_t_{0} where not exists(select 1 from {0} where {1}); "
                                   , as_tbname, as_where, ls_insert);
            // Order within the single transaction: commodity preparation, then updates, then
            // inserts.
            ls_sql = ls_extends + ls_update + ls_sql;

            if (!zgt.ExecuteSQLTransaction(ls_sql)) { return false; }
            return true;
        }
        /// <summary>
        /// Uses the default staging name, so commodity gives ms_t_commodity.
        /// </summary>
        public bool ue_down_temptable(IForestConnection zgs,IForestConnection zgt,string as_sql,string as_sourcetable)
        {
            string ls_tempname = "ms_t_" + as_sourcetable;
            return ue_down_temptable(zgs, zgt,as_sql,as_sourcetable,ls_tempname);
        }
        /// <summary>
        /// Loads the rows of as_sql from zgs into table as_targettable on zgt. When the count of
        /// that name on zgt starts with "0", the table is created from the source table's
        /// definition with its name substituted; the target is then emptied and the rows arrive as
        /// SQL text files that run one by one. Any failure throws.
        /// </summary>
        public bool ue_down_temptable(IForestConnection zgs,IForestConnection zgt,string as_sql,string as_sourcetable,string as_targettable)
        {
            string ls_sql = string.Empty;
            string ls_ret = string.Empty;
            string ls_syntax = string.Empty;
            List<string> lsa_sql = new List<string>();
            ls_sql = string.Format("select count(*) from sysobjects where name='{0}'", as_targettable);
            ls_ret = zgt.GetSQLResult(ls_sql);
            if (ls_ret.StartsWith("1aaaaa"))
            {
                if (!zgt.ExecuteSQL("drop table " + as_targettable)) throw new System.Exception(zglocal.ErrorMessage);
            }
            if (ls_ret.StartsWith("0"))
            {
                ls_sql =zgs.GetTableSyntax(as_sourcetable);
                // The source name is replaced case-insensitively, so a definition of `Commodity`
                // becomes one of `ms_t_commodity`.
                ls_sql = Regex.Replace(ls_sql, as_sourcetable, as_targettable, RegexOptions.IgnoreCase);
                if (!zgt.ExecuteSQL(ls_sql)) throw new System.Exception(zgt.ErrorMessage);
            }
            // The staging table is emptied so that rows from an earlier run do not remain.
            ls_sql = "delete from " + as_targettable;
            zgt.ExecuteSQL(ls_sql);
            // The source writes the query result as insert statements into files and returns their
            // paths; each file is read, run on the target database and deleted only after it
            // succeeds, so a failing file stays on disk and its name goes into the exception.
            lsa_sql = zgs.SQLBuildMariaDBInsertFile(as_sql, as_targettable, "", "replace", 2000,",moditime,","YES");
            foreach (string fn in lsa_sql)
            {
                Console.WriteLine(fn);
                ls_ret = base_function.ReadAllFormatText(fn);
                if (!zgt.ExecuteSQL(ls_ret, zgt.Database, "", "EXECUTE")) 
                    throw new System.Exception(fn + "\r\n" + zgt.ErrorMessage);
                File.Delete(fn); 
            }
            return true;
        }
        /// <summary>
        /// Builds the upload list in the order SystemUpload processes it; here Item serves as both
        /// the watermark key and the dispatch key. The VIP check repeats the remote one from
        /// GetDatadownItems with a lower length threshold, and since VipDown only ever moves to NO,
        /// a NO from the download checks also drops the VIP upload items. Items named in the local
        /// NotUploadItem setting are removed at the end.
        /// </summary>
        public List<ms_updown> GetUploadItems()
        {
            string ls_sql = string.Empty;
            string ls_style = string.Empty;
            // Comma-separated item names that must not be uploaded, read only when the setting's
            // status is 1.
            ls_sql = "select message from system_config where code='NotUploadItem' and status=1";
            string items = zglocal.GetString(ls_sql);

            List<ms_updown> sys_up = new List<ms_updown>();
            ms_updown dr = null;
            // u_datadel comes first, so the store's deletion requests are handled on the center
            // before any data rows of the run.
            dr = new ms_updown(); dr.Item = "u_datadel"; dr.Name = "数据清理"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "billdata_fath"; dr.Name = "进销存票据"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "costadjust_fath"; dr.Name = "商品成本调整单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "balance_fath"; dr.Name = "供应商结算单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "pay_record"; dr.Name = "付款记录单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "adjust_fath"; dr.Name = "价格变动票据"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "check_fath"; dr.Name = "商品实盘单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "shopsell_fath"; dr.Name = "联营成本对帐单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "sell_fath"; dr.Name = "销售小票调整单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "fee_fath"; dr.Name = "供应商费用登记单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "freshprocess_fath"; dr.Name = "商品加工转换单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "casherror_fath"; dr.Name = "收银员缴款单"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "account"; dr.Name = "销售明细"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "account_prov"; dr.Name = "应付帐款明细"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "vip_hmcx"; dr.Name = "会员优惠信息"; sys_up.Add(dr);
            ls_sql = string.Format(@"select (case when ifnull(message,'')='' then 'nature＝100' else message end) from system_config where code='vip_down' and status=0");
            ls_style = zgremote.GetSQLString(ls_sql);
            if (ls_style.Length > 3)
            {
                ls_style = " and " + ls_style.Replace("#", "'");
                ls_sql = string.Format(@"select code from sys_organ where code='{0}' {1}", OrganCode, ls_style);
                ls_style = zgremote.GetSQLString(ls_sql);
                if (ls_style.Length >= 2) VipDown = "NO";
            }

            if (VipDown == "YES")
            {
                dr = new ms_updown(); dr.Item = "account_integral"; dr.Name = "会员积分明细"; sys_up.Add(dr);
                dr = new ms_updown(); dr.Item = "account_integral_comm"; dr.Name = "商品积分明细"; sys_up.Add(dr);
                dr = new ms_updown(); dr.Item = "account_card"; dr.Name = "会员返利明细"; sys_up.Add(dr);
            }
            dr = new ms_updown(); dr.Item = "shop_comm"; dr.Name = "分店售价"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "cur_stock"; dr.Name = "商品库存"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "pop_info"; dr.Name = "分店特价"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "specicost_info"; dr.Name = "分店特供价"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "dropdisc_info"; dr.Name = "分店降扣信息"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "sell_waste_all"; dr.Name = "收银流水"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "sell_waste_disc"; dr.Name = "收银满省记录"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "check_stock_all"; dr.Name = "盘点盈亏明细"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "depart_check"; dr.Name = "盘点日期"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "bill_print"; dr.Name = "打印记录"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "provider_send"; dr.Name = "传送记录"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "provider_price"; dr.Name = "分店进价"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "client_comm"; dr.Name = "客户供价"; dr = new ms_updown(); dr.Item = "bill_treasurer"; dr.Name = "票据记帐记录"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "receive_repo"; dr.Name = "收银员对帐表"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "shop_repo"; dr.Name = "门店销售快报"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "comm_lastcost"; dr.Name = "门店最后进货情况"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "accdate_organ"; dr.Name = "门店扎帐信息"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "data_treasurer"; dr.Name = "单据汇总信息"; sys_up.Add(dr);
            dr = new ms_updown(); dr.Item = "commodity_data"; dr.Name = "商品日均销售"; sys_up.Add(dr);

            // sell_waste_day is added when the local up_waste is YES; otherwise the remote
            // window_config for w_sell_acc decides, compared case-insensitively.
            ls_sql = string.Format(@"select message from system_config where code='up_waste' and status=1");
            ls_style = zglocal.GetSQLString(ls_sql);
            if (ls_style == "YES")
            {
                dr = new ms_updown(); dr.Item = "sell_waste_day"; dr.Name = "营业中收银流水"; sys_up.Add(dr);
            }
            else
            {
                // The remote table is qualified with zgremote.Database, e.g. db1001.window_config.
                ls_sql = string.Format("select message from {0}.window_config where `window`='w_sell_acc' and code='UP_WASTE' and message='YES' limit 1", zgremote.Database);
                ls_style = zgremote.GetString(ls_sql);
                if (ls_style.ToUpper() == "YES")
                {
                    dr = new ms_updown(); dr.Item = "sell_waste_day"; dr.Name = "营业中收银流水"; sys_up.Add(dr);
                }
            }
            ls_sql = string.Format(@"select message from system_config where code='up_payrecord' and status=1");
            ls_style = zglocal.GetSQLString(ls_sql);
            // Payment allocation is uploaded when an UP_PAYMENT row with message YES returns any
            // text.
            ls_sql = string.Format(@"select message from system_config where code='UP_PAYMENT' and message='YES' ");
            ls_style = zglocal.GetSQLString(ls_sql);
            if (ls_style != string.Empty)
            {
                dr = new ms_updown(); dr.Item = "sell_waste_payment"; dr.Name = "付款方式分摊"; sys_up.Add(dr);
            }
            // Both ends of the list get a comma so each name matches whole: "account,cur_stock"
            // becomes ",account,cur_stock,", which removes account but not account_prov. The loop
            // runs backwards so a removal doesn't shift entries not yet checked. Only the item
            // side is lowercased, so names in the setting must be written in lower case.
            if (items != string.Empty)
            {
                items = "," + items + ",";
                for (int i = sys_up.Count - 1; i >= 0; i--)
                {
                    if (items.IndexOf("," + sys_up[i].Item.ToLower() + ",") >= 0)
                        sys_up.Remove(sys_up[i]);
                }
            }
            return sys_up;
        }
        /// <summary>
        /// Appends raw text, moves the caret to the end and scrolls there. Every caller passes
        /// non-empty text, so the caret index is never negative.
        /// </summary>
        private void log(string text)
        {
            LogControl.Text += text;
            LogControl.Select(LogControl.Text.Length - 1, 0);
            LogControl.ScrollToCaret();
        }
        public void Log(string format, params object[] args)
        {
            // Progress lines are built in two calls: Log writes a timestamped start with no line
            // break, and LogResult or LogLine ends it, e.g. "[...] 正在下载商品资料......OK".
            log("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + string.Format(format, args));
        }
        public void LogLine()
        {
            log("\r\n");
        }
        public void LogLine(string format, params object[] args)
        {
            // The line break is appended to the format before formatting, so args still fill its
            // placeholders.
            Log(format + "\r\n", args);
        }
        public void LogResult(string text)
        {
            log(text + "\r\n");
        }
        public void ClearLog()
        {
            LogControl.Text = string.Empty;
        }
        /// <summary>
        /// Copies every item in sys_down from the remote to the local database, then runs local
        /// follow-up work. Each item has a watermark row in the remote ms_updown keyed by store and
        /// item Name; rows with moditime at or after the watermark, less an overlap, are fetched,
        /// and after success the watermark moves to the remote clock time read at the start. Most
        /// failures throw; a few return false after logging.
        /// </summary>
        public bool SystemDown()
        {
            string ls_sql = string.Empty;
            string ls_lasttime = string.Empty;
            string ls_streamtime = string.Empty;
            string ls_deltime = string.Empty;
            string ls_ret = string.Empty;
            string ls_tablename = string.Empty;
            string ls_style = "SQLToDeleteAndInsertIntoTable";
            string ls_da_wait = string.Empty;
            string[] ls_sqlarry;
            string ls_endtime = string.Empty;
            // The remote clock is read once before any item. Since queries use >= and this time
            // becomes the new watermark, rows the remote changes during the run are fetched again
            // next time.
            ls_sql = "select date_format(now(),'%Y-%m-%d %H:%i:%s')";
            ls_streamtime = zgremote.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
            if (!base_function.IsDateTime(ls_streamtime)) throw new System.Exception("获取服务器时间失败!");
            foreach (ms_updown dr in sys_down)
            {
                ls_endtime = string.Empty;
                ls_style = string.Empty;
                Log("正在下载{0}......", dr.Name);
                // Ensures the watermark row exists with 2000-01-01; selecting from sysobjects
                // filtered to the row named sysobjects supplies the row for insert … select, and
                // not exists keeps it single. The same batch replaces zero datetimes in the remote
                // commodity and commodity_chi with now().
                ls_sql = string.Format(@"insert into ms_updown(type,depart,tbname,moditime) 
					select 'down','{0}','{1}','2000-01-01' from sysobjects 
						where name='sysobjects' and not exists(select 1 from ms_updown where depart='{0}' and tbname='{1}');
				update commodity set recdate=now() where recdate='0000-00-00 00:00:00';
				update commodity_chi set moditime=now() where moditime='0000-00-00 00:00:00';"
                                       , OrganCode, dr.Name);
                if (!zgremote.ExecuteSQLTransaction(ls_sql))
                {
                    LogResult("False");
                    LogLine(dr.Name + "下载失败:" + zgremote.ErrorMessage);
                    return false;
                }
                // An empty or invalid watermark falls back to 2000-01-01, and one later than the
                // local clock falls back to today's midnight.
                ls_sql = string.Format("select min(moditime) from ms_updown where depart='{0}' and type='down' and tbname='{1}'", OrganCode, dr.Name);
                ls_lasttime = zgremote.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                if (ls_lasttime == string.Empty || !base_function.IsDateTime(ls_lasttime)) ls_lasttime = "2000-01-01";
                if (DateTime.Parse(ls_lasttime) > DateTime.Now)
                {
                    ls_lasttime = DateTime.Today.ToString("yyyy-MM-dd");
                }
                List<xdic> temps;
                if (dr.Name == "票据记帐记录")
                {
                    ls_sql = string.Format(@"replace into bill_treasurer(bill_type,organ_code,organ,id,verifier,treasurer,state,hea_trea,ver_date,tre_date,hea_date,remark,moditime) 
						select bill_type,organ_code,organ_code as organ,id,verifier,treasurer,1 as state,'' as hea_trea,ver_date,tre_date,hea_date,remark,now() as moditime from billdata_fath
							where billdata_fath.moditime>='{0}' and billdata_fath.bill_type not in('门店要货申请单','商品要货申请单') and ifnull(treasurer,'')<>''
						union all
						select bill_type,organ_code,organ_code as organ,id,verifier,treasurer,1 as state,'' as hea_trea,ver_date,tre_date,hea_date,remark,now() as moditime from costadjust_fath
							where costadjust_fath.moditime>='{0}' and ifnull(treasurer,'')<>'';"
                                        , ls_lasttime);
                    // For 票据记帐记录 the remote bill_treasurer is first topped up from verified bills
                    // of the last month, at or after the watermark, that have a treasurer but no
                    // bill_treasurer row yet; those rows become replace statements run on the
                    // remote before the item itself is downloaded.
                    ls_sql = string.Format(@"select bill_type,organ_code,organ_code as organ,id,verifier,treasurer,1 as state,'' as hea_trea,ver_date,tre_date,hea_date,remark,now() as moditime from billdata_fath
							where billdata_fath.moditime>=date_add(now(),interval -1 month) and billdata_fath.moditime>='{0}' and billdata_fath.bill_type not in('门店要货申请单','商品要货申请单') and ifnull(treasurer,'')<>''
								and not exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id)
						union all
						select bill_type,organ_code,organ_code as organ,id,verifier,treasurer,1 as state,'' as hea_trea,ver_date,tre_date,hea_date,remark,now() as moditime from costadjust_fath
							where costadjust_fath.moditime>=date_add(now(),interval -1 month) and costadjust_fath.moditime>='{0}' and ifnull(treasurer,'')<>''
								and not exists(select 1 from bill_treasurer where bill_treasurer.id=costadjust_fath.id);"
                                        , ls_lasttime);
                    temps = zgremote.GetSQLJSon(ls_sql) as List<xdic>;
                    ls_sql = ForestJson.to_sql(temps, "bill_treasurer", "replace", "bill_type,organ_code,organ,id,verifier,treasurer,state,hea_trea,ver_date,tre_date,hea_date,remark,moditime", "", ";");
                    if (!zgremote.ExecuteSQLTransaction(ls_sql))
                    {
                        LogResult("False");
                        LogLine(dr.Name + "下载失败:" + zgremote.ErrorMessage);
                        return false;
                    }
                }
                // Overlap applied to the watermark: most items go back two hours, so 10:30:00
                // becomes 08:30:00, the three staff and permission items go back one minute, and
                // the items that only break use it unchanged. 资料清理 keeps the unadjusted value in
                // ls_deltime for the remote cleanup further down.
                switch (dr.Name)
                {
                    case "票据记帐记录": break;
                    case "商品调拨单": break;
                    case "商品配送单": break;
                    case "商品批发配送单": break;
                    case "商品退库单": break;
                    case "商品内部退货单": break;
                    case "打印记录": break;
                    case "操作员/收银员":
                    case "操作员权限":
                    case "收银员权限":
                        ls_lasttime = DateTime.Parse(ls_lasttime).AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "资料清理":
                        ls_deltime = ls_lasttime;
                        break;
                    case "供应商合同": break;
                    case "合同执行机构": break;
                    case "PLU资料": break;
                    case "供应商应付款明细": break;
                    case "供应商结算单主表": break;
                    case "供应商结算单子表": break;
                    case "付款记录单":
                        break;
                    default:
                        ls_lasttime = DateTime.Parse(ls_lasttime).AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                }
                ls_sql = string.Empty;
                // Dispatch by Name. Cases jump with goto to shared tails: ls_case_replace merges
                // through a staging table, ls_case_bill copies bill headers and details,
                // ls_case_else is the generic copy, and every path ends at ls_case_done, which
                // moves the watermark.
                switch (dr.Name)
                {
                    case "合同执行机构": ls_sql = string.Format("select * from {0} where moditime>='{1}'", dr.Item, ls_lasttime); goto ls_case_replace;
                    case "商品部门资料":
                        // Prices and cost are selected as 0, and only rows for departments of this
                        // store are taken. costprice, price, memprice and batchprice are in
                        // sell_data's default update exclusions, so existing local prices stay and
                        // new rows arrive with zero prices.
                        ls_sql = string.Format(@"select nd,corpid,organ,depart,code,accdate,0 as costprice,0 as price,0 as memprice,0 as batchprice,emphases,modiprice,ordersite,ordertype,style,sale_start,sale_end,sale_amount,sum_price,ave_sale,safeday,period,leadtime,coefficient,min_stock,max_stock,sale_profit,enterdate,provider,stock_start,stock_end,nature,mast_stock,saleadd,state,operator,kd from {0} where moditime>='{1}' 
							and exists(select 1 from sys_depart where sys_depart.organ_code='{2}' and sys_depart.code=sell_data.depart)", dr.Item, ls_lasttime, OrganCode);
                        goto ls_case_replace;
                    case "商品资料":
                        // 商品资料 falls into ls_case_replace, shared with the two cases above, which
                        // merges through ue_down_replace with the default keys and exclusions.
                        ls_sql = string.Format("select * from {0} where moditime>='{1}'", dr.Item, ls_lasttime);
                    ls_case_replace:
                        if (ue_down_replace(zgremote, zglocal, ls_sql, dr.Item, "", ""))
                        {
                            LogResult("OK");
                        }
                        else
                        {
                            // A false return logs and stops the whole download without moving this
                            // item's watermark; a staging failure instead throws out of
                            // ue_down_replace.
                            LogResult("False");
                            LogLine(dr.Name + "下载失败:" + zglocal.ErrorMessage);
                            return false;
                        }
                        goto ls_case_done;
                    // Transfer-type bills count when the receiving department belongs to this
                    // store and the sending one does not; only verified bills are taken.
                    case "商品调拨单":
                        ls_sql = string.Format(@"select * from {0} 
							where moditime>='{1}' and {0}.bill_type in ('商品配送单','商品调拨单','商品退库单','商品批发配送单','商品验收入库通知单','商品内部退货单')
							and ifnull({0}.verifier,'')<>''
							and exists(select 1 from sys_depart where sys_depart.organ_code='{2}' and sys_depart.code={0}.import)
							and not exists(select 1 from sys_depart where sys_depart.organ_code='{2}' and sys_depart.code={0}.export)", dr.Item, ls_lasttime, OrganCode);
                        // The detail query reuses the header query as an id subquery: replacing *
                        // with id and _fath with _chi turns "select * from billdata_fath where …"
                        // into "select * from billdata_chi where id in (select id from
                        // billdata_fath where …)". This needs the header query to contain no other
                        // *. Statements end with ";\n", the separator ls_case_bill splits on.
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    case "商品退货通知单":
                        // Return notices come from this store's center and must name the store in
                        // moreorgan.
                        ls_sql = string.Format(@"select * from {0} 
							where moditime>='{1}' and {0}.bill_type in ('商品退货通知单')
							and ifnull({0}.verifier,'')<>''
							and moreorgan like concat('%{2}%')
							and organ_code=(select centerid from sys_organ where code='{2}')", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    case "成本调整通知单":
                        ls_sql = string.Format(@"select * from {0} 
							where moditime>='{1}' and {0}.bill_type in ('成本调整通知单')
							and ifnull({0}.verifier,'')<>''
							and moreorgan like concat('%{2}%')
							and organ_code=(select centerid from sys_organ where code='{2}')", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    case "销售小票调整通知单":
                        // Sales ticket adjustments target organs whose branch_id is this store.
                        ls_sql = string.Format(@"select * from {0} 
							where moditime>='{1}' and {0}.bill_type in ('销售小票调整通知单','销售小票调整单')
							and ifnull({0}.verifier,'')<>''
							and organ in (select branch_id from sys_organ where branch_id='{2}')
							and organ_code=(select centerid from sys_organ where code='{2}')", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    case "商品订货单":
                        // Purchase orders come from the headquarters organ and go to departments
                        // whose branch_id is this store.
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and ifnull(verifier,'')<>''
							and organ_code=(select code from sys_organ where ifnull(centerid,'')='')
							and bill_type='商品订货单' and import in (select code from sys_depart where branch_id='{2}') ", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    // Requisitions in which this store is the sender but not the issuing organ.
                    case "商品要货申请单":
                    case "门店要货申请单":
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and ifnull(verifier,'')<>''
							and bill_type in ('门店要货申请单','商品要货申请单')
							and export='{2}' and organ_code<>'{2}' ", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    case "联营成本对帐单":
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and ifnull(verifier,'')<>''
							and bill_type in ('联营成本对帐单')
							and organ in (select code from sys_organ where branch_id='{2}') and organ_code=(select centerid from sys_organ where code='{2}')
							", dr.Item, ls_lasttime, OrganCode);
                        // Unlike the other bill types, these details are ordered by id and nd
                        // only.
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,nd;\n";
                        goto ls_case_bill;
                    case "收银员缴款单":
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and ifnull(verifier,'')<>''
							and bill_type in ('收银员缴款单')
							and organ in (select code from sys_organ where branch_id='{2}') and organ_code=(select centerid from sys_organ where code='{2}')
							", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;

                    case "满省促销":
                        // The like pattern depends on the row: 促销送券规则设置 matches any moreitem, an
                        // empty moreitem matches only itself, and otherwise moreitem must contain
                        // the store wrapped in commas, so ",S01,S02," matches for store S02.
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and ifnull(verifier,'')<>''
							and bill_type in ('商品满省促销','促销送券规则设置','促销送券设置单','商品促销送券设置','商品满省促销设置')
							and organ_code=(select centerid from sys_organ where code='{2}')
							and ifnull(moreitem,'') like (case when bill_type='促销送券规则设置' then '%' when ifnull(moreitem,'')='' then '' else concat('%,','{2}',',%') end)", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                        goto ls_case_bill;
                    case "促销送券规则信息":
                        // This item takes the generic path, limited to rules whose organ is this
                        // store.
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and bill_type='促销送券规则设置'
							and organ='{2}'", dr.Item, ls_lasttime, OrganCode);
                        goto ls_case_else;
                    case "商品变价通知单":
                        // Price and promotion bills from the headquarters organ apply when organ
                        // is this store, moreitem contains it, both are empty (all stores), or
                        // organ is a nature 9 organ whose branch_id is this store.
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and ifnull(verifier,'')<>''
							and organ_code=(select code from sys_organ where ifnull(centerid,'')='')
							and bill_type in ('商品特价促销单','特供价通知单','进价调整单','商品售价变更单','部门修正单','商品部门修正单','商品性质变更单','主供应商调整单','降扣申请单','临期商品促销单','商品二次打折','商品会员特价','商品限时特价单',
									'会员卡加倍积分单','商品加倍积分单','商品DM登记单','商品超额促销单','临期商品促销单','商品会员特价','刷卡优惠促销','商品捆绑促销单','商品达量促销单','商品限量促销','会员限量促销','会员积分支付设置','会员卡类折扣促销','会员返利支付设置',
									'商品价格调整单','商品积分兑换规则设定','特价终止延期单','商品促销送券设置','商品满省促销设置','会员充值规则设定','网上商城商品设置','商品搭配促销','商品叠加特价促销','商品自主打折促销')
							and (organ='{2}' or moreitem like '%{2}%' or (ifnull(organ,'')='' and ifnull(moreitem,'')='') or organ in(select code from sys_organ where branch_id='{2}' and nature=9)) ", dr.Item, ls_lasttime, OrganCode);
                        ls_sql = ls_sql + ";\n" + string.Format("select * from {0} where id in (", dr.Item.Replace("_fath", "_chi")) + ls_sql.Replace("*", "id") + ") order by id,tick,nd;\n";
                    ls_case_bill:
                        ls_ret = string.Empty;
                        // Runs each statement separately: gf_get_sqltable derives the target table
                        // from the statement, the remote writes the rows as insert files, and each
                        // file runs on the local database and is then deleted. Empty pieces left
                        // by the trailing separator are skipped, as are files shorter than five
                        // characters.
                        ls_sqlarry = ls_sql.Split(new string[] { ";\n" }, StringSplitOptions.None);
                        foreach (string ls_sql1 in ls_sqlarry)
                        {
                            if (ls_sql1.Trim() == string.Empty)
                            {
                                continue;
                            }
                            List<string> ls_billfiles = zgremote.SQLBuildMariaDBInsertFile(ls_sql1, base_function.gf_get_sqltable(ls_sql1), "", "replace", 3000);
                            if (ls_billfiles != null)
                            {
                                foreach (string fn in ls_billfiles)
                                {
                                    ls_ret = base_function.ReadAllFormatText(fn);
                                    if (ls_ret.Length < 5) { continue; }
                                    if (!zglocal.ExecuteSQL(ls_ret, zglocal.Database, "", "EXECUTE"))
                                    {
                                        throw new System.Exception("e:" + zglocal.ErrorMessage);
                                    }
                                    File.Delete(fn);
                                }
                            }
                        }
                        LogResult("OK");
                        goto ls_case_done;
                    // Downloads the center's deletion requests in ms_d_datadel and applies them
                    // locally. Each table named in the requests has its own delete rule keyed on
                    // the columns it uses, only requests with state 1 delete data, and the
                    // requests for that table are removed afterwards.
                    case "资料清理":
                        ls_sql = string.Format("select * from {0} where moditime>='{1}'", dr.Item, ls_lasttime);
                        ls_ret = zgremote.GetTableColumns(dr.Item, ls_style + ",moditime,");
                        if (ls_ret != string.Empty) ls_sql = ls_sql.Replace("*", ls_ret);
                        // The query is turned into SQL text that runs on the local database in one
                        // EXECUTE call; a failure throws.
                        ls_sql = zgremote.SQLToDeleteAndInsertIntoTable(ls_sql, "MariaDB", dr.Item, "");
                        if (zglocal.ExecuteSQL(ls_sql, zglocal.Database, "", "EXECUTE")) LogResult("OK");
                        else { throw new System.Exception(zglocal.ErrorMessage); }

                        //处理数据清理
                        ls_sql = string.Format(@"select tbname from ms_d_datadel group by tbname", OrganCode);
                        temps = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
                        ls_sql = string.Empty;
                        foreach (xdic dr1 in temps)
                        {
                            string tbname = dr1.GetString("tbname").Trim();
                            // Table names are trimmed and stripped of carriage returns before
                            // matching; requests for names without a case below stay in
                            // ms_d_datadel.
                            switch (tbname.Replace("\r", ""))
                            {
                                case "comm_barcode":
                                    // Barcodes are deleted where barcode equals the request's
                                    // code; the other tables match on id, code, depart or kd as
                                    // each statement shows.
                                    ls_sql += @"delete from comm_barcode where barcode in (select code from ms_d_datadel where tbname='comm_barcode' and state=1);
											delete from ms_d_datadel where tbname='comm_barcode';";
                                    break;
                                case "commodity_chi":
                                    ls_sql += @"delete from commodity_chi 
										where exists(select 1 from ms_d_datadel where ms_d_datadel.tbname='commodity_chi'
											and ms_d_datadel.id=commodity_chi.id and ms_d_datadel.code=commodity_chi.code
											and ms_d_datadel.state=1);
											delete from ms_d_datadel where tbname='commodity_chi';";
                                    break;
                                case "commodity_form":
                                    ls_sql += @"delete from commodity_form 
										where exists(select 1 from ms_d_datadel where ms_d_datadel.tbname='commodity_form'
											and ms_d_datadel.id=commodity_form.id and ms_d_datadel.code=commodity_form.code
											and ms_d_datadel.state=1);
											delete from ms_d_datadel where tbname='commodity_form';";
                                    break;
                                case "provider_price":
                                    ls_sql += @"delete provider_price from provider_price,ms_d_datadel 
													where ms_d_datadel.code=provider_price.code
														and ms_d_datadel.id=provider_price.id
														and ms_d_datadel.depart=provider_price.organ 
														and ms_d_datadel.state=1;
											delete from ms_d_datadel where tbname='provider_price';";
                                    break;
                                case "comm_sort":
                                    ls_sql += @"delete from comm_sort where code in (select id from ms_d_datadel where tbname='comm_sort' and ms_d_datadel.state=1);
											delete from ms_d_datadel where tbname='comm_sort';";
                                    break;
                                case "sh_tld":
                                    // As with the PLU download item, sh_tld deletions are skipped
                                    // while the SH_DOWN row with status 0 exists; the requests are
                                    // removed either way.
                                    ls_sql += @"delete from sh_tld where code in (select code from ms_d_datadel where tbname='sh_tld' and ms_d_datadel.state=1)
													and not exists(select 1 from system_config where code='SH_DOWN' and status=0);
											delete from ms_d_datadel where tbname='sh_tld';";
                                    break;
                                case "code_list":
                                    ls_sql += @"delete from code_list where exists(select 1 from ms_d_datadel where ms_d_datadel.tbname='code_list' and ms_d_datadel.id=code_list.class and ms_d_datadel.code=code_list.code and ms_d_datadel.state=1);
											delete from ms_d_datadel where tbname='code_list';";
                                    break;
                                case "vip_type":
                                    ls_sql += string.Format(@"delete from vip_type where type in (select id from ms_d_datadel where ms_d_datadel.tbname='vip_type' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='vip_type';");
                                    break;
                                case "vip_integral_set":
                                    ls_sql += string.Format(@"delete from vip_integral_set where sort in (select id from ms_d_datadel where ms_d_datadel.tbname='vip_integral_set' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='vip_integral_set';");
                                    break;
                                case "contract_fee":
                                    ls_sql += string.Format(@"delete from contract_fee where kd in (select code from ms_d_datadel where ms_d_datadel.tbname='contract_fee' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='contract_fee';");
                                    break;
                                case "contract_remark":
                                    ls_sql += string.Format(@"delete from contract_remark where kd in (select code from ms_d_datadel where ms_d_datadel.tbname='contract_remark' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='contract_remark';");
                                    break;
                                case "client_comm":
                                    ls_sql += string.Format(@"delete from client_comm where kd in (select kd from ms_d_datadel where ms_d_datadel.tbname='client_comm' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='client_comm';");
                                    break;
                                case "batch_organ":
                                    ls_sql += string.Format(@"delete from batch_organ where kd in (select id from ms_d_datadel where ms_d_datadel.tbname='batch_organ' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='batch_organ';");
                                    break;
                                case "sys_depart":
                                    ls_sql += string.Format(@"delete from sys_depart where code in (select code from ms_d_datadel where ms_d_datadel.tbname='sys_depart' and ms_d_datadel.state=1);
										delete from ms_d_datadel where tbname='sys_depart';");
                                    break;
                                case "personnel":
                                    ls_sql += string.Format(@"delete from operator_pur where 1<>1 and operator in (select code from ms_d_datadel where ms_d_datadel.tbname='personnel' and ms_d_datadel.state=1 and depart='{0}') and appname='Maxmis';
										delete from receiver_pur where 1<>1 and code in (select code from ms_d_datadel where ms_d_datadel.tbname='personnel' and ms_d_datadel.state=1 and depart='{0}');
										delete from personnel where code in(select code from ms_d_datadel where ms_d_datadel.tbname='personnel' and ms_d_datadel.state=1 and depart='{0}');
										delete from ms_d_datadel where tbname='personnel';", OrganCode);
                                    // Staff and permission requests are store-specific, so they
                                    // are also removed from the remote ms_d_datadel, but only
                                    // those older than ls_deltime, the unadjusted watermark, which
                                    // this store has already fetched.
                                    ls_da_wait += string.Format("delete from ms_d_datadel where tbname='personnel' and ms_d_datadel.state=1 and depart='{0}' and moditime<'{1}';", OrganCode, ls_deltime);
                                    break;
                                case "operator_pur_fd":
                                    ls_sql += string.Format(@"delete from operator_pur where 1<>1 and concat(operator,subapp_id) in (select concat(id,code) from ms_d_datadel where ms_d_datadel.tbname='operator_pur' and ms_d_datadel.state=1 and depart='{0}') and appname='Maxmis';
										delete from ms_d_datadel where tbname='operator_pur';", OrganCode);
                                    ls_da_wait += string.Format("delete from ms_d_datadel where tbname='operator_pur' and ms_d_datadel.state=1 and depart='{0}' and moditime<'{1}';", OrganCode, ls_deltime);
                                    break;
                                case "receiver_pur_fd":
                                    ls_sql += string.Format(@"delete from receiver_pur where code in (select code from ms_d_datadel where ms_d_datadel.tbname='receiver_pur' and ms_d_datadel.state=1 and depart='{0}');
										delete from ms_d_datadel where tbname='receiver_pur';", OrganCode);
                                    ls_da_wait += string.Format("delete from ms_d_datadel where tbname='receiver_pur' and ms_d_datadel.state=1 and depart='{0}' and moditime<'{1}';", OrganCode, ls_deltime);
                                    break;
                                case "fdmax_pur":
                                    ls_sql += string.Format(@"delete from operator_pur where operator in (select code from ms_d_datadel where ms_d_datadel.tbname='fdmax_pur' and ms_d_datadel.state=1 and depart='{0}') and appname='Maxmis';
										delete from ms_d_datadel where tbname='fdmax_pur';", OrganCode);
                                    ls_da_wait += string.Format("delete from ms_d_datadel where tbname='fdmax_pur' and ms_d_datadel.state=1 and depart='{0}' and moditime<'{1}';", OrganCode, ls_deltime);
                                    break;
                                case "shopsell_fath":
                                    // Joint-operation statements have verifier cleared, their
                                    // bill_treasurer entries removed, and are then deleted.
                                    ls_sql += @"update shopsell_fath set verifier=null where id in (select code from ms_d_datadel where tbname='shopsell_fath' and ms_d_datadel.state=1);
											delete from bill_treasurer where id in (select code from ms_d_datadel where tbname='shopsell_fath' and ms_d_datadel.state=1) and bill_type='联营成本对帐单'; 
											delete from shopsell_fath where id in (select code from ms_d_datadel where tbname='shopsell_fath' and ms_d_datadel.state=1);
											delete from ms_d_datadel where tbname='shopsell_fath' and ms_d_datadel.state=1;";
                                    break;
                                case "casherror_fath":
                                    ls_sql += @"update casherror_fath set verifier=null where id in (select code from ms_d_datadel where tbname='casherror_fath' and ms_d_datadel.state=1);
											delete from bill_treasurer where id in (select code from ms_d_datadel where tbname='casherror_fath' and ms_d_datadel.state=1) and bill_type='联营成本对帐单'; 
											delete from casherror_fath where id in (select code from ms_d_datadel where tbname='casherror_fath' and ms_d_datadel.state=1);
											delete from ms_d_datadel where tbname='casherror_fath' and ms_d_datadel.state=1;";
                                    break;
                            }
                        }
                        // Always appended: verified transfer bills of the past month that are over
                        // an hour old and have no account row with state 1 get moditime set to
                        // now, which places them inside moditime windows again.
                        ls_sql += @"update billdata_fath set billdata_fath.moditime=now()
where billdata_fath.busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -1 month )
	and ifnull(billdata_fath.verifier,'')<>''
	and billdata_fath.bill_type in ('商品内部退货单','商品调拨单','商品配送单','商品批发配送单')
	and billdata_fath.moditime<date_add(now(),interval -1 hour)
	and not exists(select 1 from account where account.busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -1 month ) and account.billid=billdata_fath.id and account.state=1);";
                        if (ls_sql != string.Empty)
                        {
                            // Local deletions commit as one transaction first; the remote cleanup
                            // in ls_da_wait runs only after that succeeds.
                            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage + "\r\n" + ls_sql);
                            if (ls_da_wait != string.Empty) //处理中心库
                            {
                                zgremote.ExecuteSQLTransaction(ls_da_wait);
                            }
                        }
                        else
                        {
                            LogResult("OK");
                        }
                        goto ls_case_done;
                    case "操作员/收银员":
                        ls_sql = string.Format(@"select {0}.CORPID,{0}.CODE,{0}.NAME,{0}.PASSWORD,{0}.SEX, {0}.ID_TYPE, {0}.ID_CARD, {0}.BIRTHDAY,{0}.FOLK, {0}.APPOINTMENT, {0}.DEPARTMENT, {0}.WORKPHONE,{0}.HOMEPHONE, {0}.MOBILE, {0}.EMAIL, {0}.QQ,{0}.ADDRESS, {0}.INDATE, {0}.OUTDATE, {0}.STATE,{0}.ORGAN, {0}.REMARK, {0}.OPERATOR, {0}.NATURE,{0}.APPNAME, {0}.TYPE, {0}.PUR_GROUP, {0}.RECEIVE_GROUP, {0}.RECDATE from {0},operator_organ where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES') and {0}.code=operator_organ.code and operator_organ.organ='{2}' and ({0}.moditime>='{1}' or operator_organ.moditime>='{1}');",
                             dr.Item, ls_lasttime, OrganCode);
                        // Staff rows are read from the remote personnel under the alias
                        // personnel_fd and land in the local personnel_fd for the merge after the
                        // loop. A person whose moreitem is set but doesn't contain this store
                        // comes down as 禁用, and an empty moreitem is filled from that person's
                        // operator_organ rows in state 正常. Nothing is selected unless
                        // Operator_Ctrl is YES.
                        ls_sql = string.Format(@"select
	personnel_fd.CORPID,
	personnel_fd.CODE,
	personnel_fd.NAME,
	personnel_fd.PASSWORD,
	personnel_fd.SEX,
	personnel_fd.ID_TYPE,
	personnel_fd.ID_CARD,
	personnel_fd.BIRTHDAY,
	personnel_fd.FOLK,
	personnel_fd.APPOINTMENT,
	personnel_fd.DEPARTMENT,
	personnel_fd.WORKPHONE,
	personnel_fd.WOKEPHONE,
	personnel_fd.HOMEPHONE,
	personnel_fd.MOBILE,
	personnel_fd.EMAIL,
	personnel_fd.QQ,
	personnel_fd.ADDRESS,
	personnel_fd.INDATE,
	personnel_fd.OUTDATE,
	(case when ifnull(personnel_fd.moreitem,'')<>'' and personnel_fd.moreitem not like '%{2}%' then '禁用' else personnel_fd.STATE end) as state,
	personnel_fd.ORGAN,
	personnel_fd.REMARK,
	personnel_fd.OPERATOR,
	personnel_fd.NATURE,
	personnel_fd.APPNAME,
	personnel_fd.TYPE,
	personnel_fd.PUR_GROUP,
	personnel_fd.receive_group,
	(case when ifnull(personnel_fd.moreitem,'')<>'' then personnel_fd.moreitem else (select group_concat(o1.organ) from operator_organ o1 where o1.code=personnel_fd.code and o1.state='正常') end) as MOREITEM,
	personnel_fd.RECDATE
from personnel personnel_fd left join operator_organ on personnel_fd.code=operator_organ.code and operator_organ.organ='{2}'
where  (personnel_fd.moditime>='{1}' or operator_organ.moditime>='{1}')
	and exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')", dr.Item, ls_lasttime, OrganCode);
                        // "none" tells ls_case_else not to restrict the columns.
                        ls_style = "none";
                        goto ls_case_else;
                    case "操作员权限":
                        ls_sql = string.Format(@"select {0}.APPNAME,{0}.TYPE,{0}.CORPID,{0}.ORGAN,{0}.OPERATOR,{0}.SUBAPP_ID,{0}.SUB_NAME,{0}.FUNCT,{0}.STATE,{0}.MODITIME from {0},operator_organ where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES') and {0}.organ='{2}' and {0}.operator=operator_organ.code and operator_organ.organ='{2}' and {0}.appname='Maxmis' and ({0}.moditime>='{1}' or operator_organ.moditime>='{1}');",
                             dr.Item, ls_lasttime, OrganCode);
                        ls_sql = string.Format(@"select appname,type,corpid,'{2}' as organ,operator,subapp_id,sub_name,funct,state,nd from operator_pur operator_pur_fd 
							where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')
								and operator_pur_fd.organ=(select centerid from sys_organ where code='{2}')
								and moditime>='{1}' and not exists(select 1 from operator_pur_fd o1 where o1.operator=operator_pur_fd.operator and o1.organ='{2}')
						union all
						select appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state,nd from operator_pur_fd 
							where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')
								and moditime>='{1}' and organ='{2}'", dr.Item, ls_lasttime, OrganCode);
                        // Three parts: the center's rows relabelled with this store when the store
                        // has no 权限 rows of its own for that operator; the store's own 权限 rows;
                        // and the center's rows of other types, with sub_name rebuilt as
                        // [code]name from sys_depart or comm_sort.
                        ls_sql = string.Format(@"select appname,type,corpid,'{2}' as organ,operator,subapp_id,sub_name,funct,state,nd from operator_pur operator_pur_fd 
							where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')
								and operator_pur_fd.organ=(select centerid from sys_organ where code='{2}')
								and moditime>='{1}' and not exists(select 1 from operator_pur_fd o1 where o1.operator=operator_pur_fd.operator and o1.organ='{2}' and o1.type='权限')
						union all
						select appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state,nd from operator_pur_fd 
							where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')
								and moditime>='{1}' and organ='{2}' and type='权限'
						union all
						select 
							appname,
							type,
							corpid,
							'{2}' as organ,
							operator,
							subapp_id,
							ifnull(case when type='部门' then (select concat('[',sys_depart.code,']',sys_depart.name) from sys_depart where sys_depart.code=operator_pur_fd.subapp_id) 
								  when type='类别' then (select concat('[',comm_sort.code,']',comm_sort.name) from comm_sort where comm_sort.code=operator_pur_fd.subapp_id) 
								  else sub_name end,'') as sub_name,
							funct,
							state,
							nd 
						from operator_pur operator_pur_fd 
							where moditime>='{1}' and type<>'权限'
								and operator_pur_fd.organ=(select centerid from sys_organ where code='{2}')
						", dr.Item, ls_lasttime, OrganCode);
                        ls_style = "none";
                        goto ls_case_else;
                    case "收银员权限":
                        ls_sql = string.Format(@"select {0}.corpid,{0}.code,{0}.pur_grade,{0}.remark from {0},operator_organ where exists(select 1 from system_config where code='Operator_Ctrl' and message='YES') and {0}.code=operator_organ.code and operator_organ.organ='{2}' and ({0}.moditime>='{1}' or operator_organ.moditime>='{1}')"
                            , dr.Item, ls_lasttime, OrganCode);
                        // Cashier permissions follow Receiver_Ctrl rather than Operator_Ctrl.
                        ls_sql = string.Format(@"select 
	receiver_pur.corpid,
	receiver_pur.code,
	receiver_pur.pur_grade,
	receiver_pur.remark 
from receiver_pur left join operator_organ on receiver_pur.code=operator_organ.code and operator_organ.organ='{2}' 
where (receiver_pur.moditime>='{1}' or operator_organ.moditime>='{1}')
	and exists(select 1 from system_config where code='Receiver_Ctrl' and message='YES') ", dr.Item, ls_lasttime, OrganCode);
                        ls_style = "none";
                        goto ls_case_else;
                    case "打印记录":
                        ls_sql = string.Format("select busdate,type,style,id,organ,workstation,opname,degree,kd,moditime from bill_print where moditime>='{0}'", ls_lasttime);
                        ls_style = "none";
                        goto ls_case_else;
                    case "会员积分规则":
                        // Member points rules for this store; the style lists extra columns that
                        // ls_case_else passes to GetTableColumns.
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and organ='{2}'", dr.Item, ls_lasttime, OrganCode);
                        ls_style = ",price,memprice,nature,provider,";
                        goto ls_case_else;
                    case "PLU资料":
                        // PLU rows are taken when changed or when this store's sell_data for the
                        // item was entered since the watermark, and never while the SH_DOWN row
                        // with status 0 exists.
                        ls_sql = string.Format(@"select * from {0} 
							where (moditime>='{1}' or exists(select 1 from sell_data where sell_data.code=sh_tld.code and sell_data.organ='{2}' and sell_data.enterdate>='{1}')) 
								and not exists(select 1 from system_config where code='SH_DOWN' and status=0)", dr.Item, ls_lasttime, OrganCode);
                        // "moditime" reaches GetTableColumns as is, without the ",moditime,nd,"
                        // suffix other styles get.
                        ls_style = "moditime";
                        goto ls_case_else;
                    case "系统运行参数":
                        ls_sql = string.Format(@"select * from {0} where moditime>='{1}' and class in ('55','SZ','CL','ZS')", dr.Item, ls_lasttime, OrganCode);
                        goto ls_case_else;
                    case "票据记帐记录":
                        ls_sql = string.Format(@"select bill_type,organ_code,organ,id,verifier,treasurer,state,hea_trea,ver_date,tre_date,hea_date,remark,moditime from bill_treasurer where moditime>='{0}' and ((organ_code='{1}' and state<>-1) or (organ='{1}' and state<>0)) and bill_type<>'商品要货申请单'", ls_lasttime, OrganCode);
                        ls_style = "none";
                        goto ls_case_else;
                    case "储值卡信息":
                        ls_sql = string.Format("select book_id,nature,nature_name,unit,state,card_money,acceptid,startdate,losedate,organ,crypt,remark,nd from vip_bags where moditime>='{0}'", ls_lasttime, OrganCode);
                        ls_style = "moditime";
                        goto ls_case_else;
                    case "组装商品":
                        ls_sql = string.Format("select corpid,id,code,amount,present_amou,costprice,price,sum_price from commodity_chi where moditime>='{0}'", ls_lasttime, OrganCode);
                        ls_style = "moditime";
                        goto ls_case_else;
                    case "系统配置":
                        ls_sql = string.Format(@"select corpid,code,status,message,automatism_len,table_name,table_column,title,type from system_config
							where code in ('MaxmisMain')");
                        goto ls_case_else;
                    case "程序设置选项":
                        // Window settings have no moditime filter, so every run copies all rows
                        // while ZBConfig is 总部 or YES.
                        ls_sql = string.Format(@"select * from window_config where exists(select 1 from system_config where code='ZBConfig' and message in ('总部','YES'))");
                        goto ls_case_else;
                    case "会员充值赠送规则":
                        // Only the SupplyPre setting, for all stores or for this one.
                        ls_sql = string.Format(@"select corpid,organ,code,title,message,state from pos_config
							where moditime>='{0}' and code='SupplyPre' and organ in ('ALL','{1}')", ls_lasttime, OrganCode);
                        goto ls_case_else;
                    case "商品调价权限":
                        ls_sql = String.Format(@"select corpid,organ,billid,code,startdate,enddate,type,state,bill_type,remark,kd from commodity_info
							where moditime>='{0}' and organ in ('{1}')", ls_lasttime, OrganCode);
                        goto ls_case_else;
                    case "供应商产品目录":
                        // Headquarters-wide supplier prices (empty organ) come down as 禁用 when
                        // this store has a disabled row for the same id and code, and are sent
                        // again whenever this store's own row changed.
                        ls_sql = string.Format(@"select
	CORPID,
	ID,
	ORGAN,
	PROVIDER,
	CODE,
	COSTPRICE,
	PRICE,
	MEMPRICE,
	RATE,
	RATE_BD,
	OTHERRATE,
	BUSDATE,
	AMOUNT,
	NOTES,
	RECDATE,
	TYPE,
	ZGCODE,
	(case when exists(select 1 from provider_price p1 where p1.code=provider_price.code and p1.id=provider_price.id and p1.organ='{1}' and p1.state='禁用') then '禁用' else provider_price.state end) as STATE,
	KD
from provider_price 
where 
	(provider_price.moditime>='{0}' or exists(select 1 from provider_price p2 where p2.moditime>='{0}' and p2.organ='{1}' and p2.id=provider_price.id and p2.code=provider_price.code) )  
	and provider_price.organ=''", ls_lasttime, OrganCode);
                        goto ls_case_else;
                    // Generic tail ls_case_else: a missing query defaults to all rows changed
                    // since the watermark, the style becomes the text for GetTableColumns,
                    // addCondition may add a store filter, and the rows are exported into files
                    // per table and run locally.
                    default:
                    ls_case_else:
                        if (ls_sql == string.Empty) ls_sql = string.Format("select * from {0} where moditime>='{1}'", dr.Item, ls_lasttime);
                        // Style mapping: "none" becomes empty, "moditime" stays, anything else
                        // gets ",moditime,nd," appended, so an empty style becomes
                        // ",moditime,nd,".
                        if (ls_style == "none")
                        {
                            ls_style = string.Empty;
                        }
                        else if (ls_style != "moditime")
                        {
                            ls_style = ls_style + ",moditime,nd,";
                        }
                        // When GetTableColumns returns a list, it replaces the * in the query.
                        ls_ret = zgremote.GetTableColumns(dr.Item, ls_style);
                        if (ls_ret != string.Empty) ls_sql = ls_sql.Replace("*", ls_ret);
                        // Only supplier prices get an extra condition; for other items
                        // addCondition returns an empty string and the query is unchanged.
                        ls_ret = addCondition(dr.Item);
                        if (ls_ret != string.Empty)
                            ls_sql = base_function.gf_add_where(ls_sql, ls_ret);
                        List<string> ls_filename = new List<string>();
                        // Export target per table. The four VIP tables rebuild the query as all
                        // changed rows, replacing the one built above; vip_card_jns and
                        // account_integral go into _bak tables with wider windows; the settlement
                        // tables go through BuildBakInsertFiles; personnel goes into personnel_fd
                        // for the merge after the loop.
                        switch (dr.Item.ToLower())
                        {
                            case "vip_cards":
                            case "vip_bags":
                            case "vip_customers":
                            case "vip_books":
                                ls_sql = string.Format("select * from {0} where moditime>='{1}'", dr.Item, ls_lasttime);
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item, "", "replace", 3000, ",moditime,","YES");
                                break;
                            case "vip_card_jns":
                                // Card journal rows are taken from one hour before the watermark.
                                ls_sql = string.Format("select * from {0} where moditime>=date_add('{1}',interval -1 hour) ", dr.Item, ls_lasttime);
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item+"_bak", "", "replace", 5000, "","YES");
                                break;
                            case "account_integral":
                                // account_integral is fetched in slices from five minutes before
                                // the watermark to one month after it, and ls_endtime then limits
                                // how far the watermark moves.
                                ls_sql = string.Format("select * from {0} where moditime>=date_add('{1}',interval -5 minute) and moditime<=date_add('{1}',interval 1 month) ", dr.Item, ls_lasttime);
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item + "_bak", "", "replace", 5000, "", "YES");
                                // When watermark plus one month is still earlier than the stream
                                // time, the watermark advances only to that point, so a long gap
                                // is caught up one month per run.
                                ls_endtime = DateTime.Parse(ls_lasttime).AddMonths(1).ToString("yyyy-MM-dd HH:mm:ss");
                                break;
                            case "account_prov":
                            case "balance_fath":
                            case "balance_chi":
                            case "pay_record":
                                ls_filename = BuildBakInsertFiles(zgremote, dr.Item, ls_lasttime);
                                break;
                            case "operator_pur":
                            case "operator_pur_fd":
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item, "", "replace", 3000, ",moditime,", "YES");
                                break;
                            case "bill_treasurer":
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item, "", "replace", 3000, ",nd,");
                                break;
                            case "personnel":
                                // Staff rows land in personnel_fd, which the merge after the loop
                                // moves into personnel.
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item+"_fd", "", "replace", 3000, ",nd,moditime,");
                                break;
                            default:
                                ls_filename = zgremote.SQLBuildMariaDBInsertFile(ls_sql, dr.Item, "", "replace", 3000, ",nd,moditime,");
                                break;
                        }
                        if (ls_filename != null)
                        {
                            foreach (string fn in ls_filename)
                            {
                                ls_sql = base_function.ReadAllFormatText(fn);
                                // Files shorter than five characters hold nothing to run and are
                                // skipped; a failing file is written to the console with its SQL
                                // before the throw.
                                if (ls_sql.Length < 5) { continue; }
                                if (!zglocal.ExecuteSQL(ls_sql, zglocal.Database, "", "EXECUTE"))
                                {
                                    Console.WriteLine(fn);
                                    Console.WriteLine(ls_sql);
                                    throw new System.Exception("e:" + zglocal.ErrorMessage);
                                }
                                File.Delete(fn);
                            }
                        }
                        LogResult("OK");

                    ls_case_done:
                        if (ls_endtime != string.Empty
                            && base_function.IsDateTime(ls_endtime)
                            && DateTime.Parse(ls_endtime) < DateTime.Parse(ls_streamtime))
                        {//以初始日期为主
                            // ls_case_done: the watermark becomes ls_endtime when that is a valid
                            // time earlier than the stream time, otherwise the stream time, and is
                            // written on the remote.
                            ls_sql = string.Format(@"update ms_updown set moditime='{2}' where type='down' and depart='{0}' and tbname='{1}'", OrganCode, dr.Name, ls_endtime);
                        }
                        else
                        {
                            ls_sql = string.Format(@"update ms_updown set moditime='{2}' where type='down' and depart='{0}' and tbname='{1}'", OrganCode, dr.Name, ls_streamtime);
                        }
                        if (!zgremote.ExecuteSQL(ls_sql)) throw new System.Exception(zgremote.ErrorMessage);
                        break;
                }
            }
            //处理后续数据
            ls_sql = string.Empty;
            // Local follow-up in one transaction. Commodity cost and rate are refreshed from the
            // headquarters-wide supplier price, then from this store's own price, so the store
            // price wins when both exist. Products whose nature starts with 联营 keep their cost and
            // take the rate; all others take the cost and keep the rate.
            ls_sql += @"update commodity inner join provider_price on provider_price.code=commodity.code and provider_price.provider=commodity.provider and provider_price.organ=''
				set commodity.costprice=(case when commodity.nature like '联营%' then commodity.costprice else provider_price.costprice end),
					commodity.rate=(case when commodity.nature like '联营%' then provider_price.rate else commodity.rate end),
					commodity.moditime='1990-01-01'
				where commodity.costprice<>provider_price.costprice or ifnull(commodity.rate,0)<>provider_price.rate;";
            // Both cost refreshes set moditime to 1990-01-01, so moditime windows such as the
            // shop_comm upload don't select rows because of this local change.
            ls_sql += string.Format(@"update commodity inner join provider_price on provider_price.code=commodity.code and provider_price.provider=commodity.provider and provider_price.organ='{0}'
				set commodity.costprice=(case when commodity.nature like '联营%' then commodity.costprice else provider_price.costprice end),
					commodity.rate=(case when commodity.nature like '联营%' then provider_price.rate else commodity.rate end),
					commodity.moditime='1990-01-01'
				where commodity.costprice<>provider_price.costprice or ifnull(commodity.rate,0)<>provider_price.rate;", OrganCode);
            // Assembled and fresh products take cost and provider from a component that is not
            // itself assembled: amount 2 of a component costing 3.25 gives 6.5, rounded to four
            // decimals.
            ls_sql += @"update commodity inner join commodity_chi inner join commodity c1 on commodity_chi.id=commodity.code and commodity_chi.code=c1.code and c1.nature not in ('组装商品','生鲜成品','联营号')
					set commodity.costprice = round(commodity_chi.amount * c1.costprice,4),
						commodity.provider=c1.provider,
						commodity.moditime='1990-01-01'
					where commodity.nature in ('组装商品','生鲜成品')
						and (commodity.costprice <> round(commodity_chi.amount * c1.costprice,4) or commodity.provider<>c1.provider);";
            // On failure the batch is saved under temp, named by a millisecond time stamp, before
            // the throw.
            if (!zglocal.ExecuteSQLTransaction(ls_sql))
            {
                System.IO.File.WriteAllText(NoName.ApplicationPath + "\\temp\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt", ls_sql);
                throw new System.Exception(zglocal.ErrorMessage + "; " + ls_sql);

            }
            //处理运行用户
            //不能插入重复的
            ls_sql = @"insert into personnel(corpid,code,name,password,sex,id_type,id_card,birthday,folk,appointment,department,workphone,wokephone,homephone,mobile,email,qq,address,indate,outdate,state,organ,remark,operator,nature,appname,type,pur_group,receive_group,recdate,MOREITEM)
					select corpid,code,name,password,sex,id_type,id_card,birthday,folk,appointment,department,workphone,wokephone,homephone,mobile,email,qq,address,indate,outdate,state,ifnull(organ,''),remark,operator,nature,appname,type,pur_group,receive_group,recdate,MOREITEM from personnel_fd
						where not exists(select 1 from personnel where personnel.code=personnel_fd.code);update personnel_fd set organ='' where organ is null;";
            // Staff not yet in personnel are inserted from personnel_fd, and null organs in
            // personnel_fd become empty strings before the update below.
            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage + "; " + ls_sql);
            ls_sql = "select * from personnel_fd";
            List<xdic> drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
            List<xdic> rows = drs.FindAll(row => (row.GetString("nature").IndexOf("收银员") < 0));
            // Existing staff are updated from personnel_fd by code, leaving nd and moditime as
            // they are, and personnel_fd is emptied in the same transaction.
            ls_sql = ForestJson.to_updatesql(rows, "personnel", "code", "", ",nd,moditime,");
            rows = drs.FindAll(row => (row.GetString("nature").IndexOf("收银员") < 0 ? true : true));
            ls_sql += ForestJson.to_updatesql(rows, "personnel", "code", "", ",nd,moditime,");
            ls_sql += "delete from personnel_fd;";
            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage + "; " + ls_sql);
            //更新运行用户权限
            ls_sql = @"replace into operator_pur(nd,appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state)
				select nd,appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state from operator_pur_fd
					where appname not in ('Maxvip') and exists(select 1 from system_config where code='Operator_Ctrl' and message='YES')
						order by moditime asc";
            // Downloaded permissions replace local ones in moditime order, so a later row wins
            // over an earlier row with the same key; one appname is left out, and nothing happens
            // unless Operator_Ctrl is YES.
            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage + "; " + ls_sql);

            //自动复核商品变价单
            ls_sql = "select 1 from system_config where code='ADJUST_ZDFH' and status=1";
            // With ADJUST_ZDFH status 1, only price change bills from the last day are reviewed
            // automatically; otherwise the bill types flagged AutoTre in the remote window_config
            // decide.
            ls_ret = zglocal.GetString(ls_sql);
            if (ls_ret == "1")
            {
                ls_sql = string.Format(@"select id from adjust_fath 
					where adjust_fath.recdate>=date_add(now(),interval -1 day)
						-- and adjust_fath.moditime>='{1}'
						and bill_type='商品售价变更单' and organ_code=(select centerid from sys_organ where code='{0}') 
						and ifnull(verifier,'')<>''
						and ifnull(treasurer,'')=''", OrganCode, ls_lasttime);
                drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
                foreach (xdic dr in drs)
                {
                    // Each bill is reviewed by a stored procedure under the SYSTEM user; a failure
                    // is logged and the loop goes on.
                    ls_sql = string.Format(@"call up_msadjust_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                    CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                    Log("正在复核商品变价单{0}......", dr.GetString("id"));
                    if (zglocal.ExecuteSQL(ls_sql))
                    {
                        LogResult("OK");
                    }
                    else
                    {
                        LogResult("FALSE");
                        LogLine(zglocal.ErrorMessage);
                    }
                }
                if (drs.Count > 0)
                {
                    LogLine("变价单自动复核成功，请注意更换价签！");
                }
            }
            else
            {
                // Maps each window flagged AutoTre to its bill type; windows not listed map to an
                // empty type, which matches no bill.
                ls_sql = string.Format(@"select (case when `window`='w_bill_msadjust' then '商品售价变更单'
										when `window`='w_bill_agio' then '商品特价促销单'
										when `window`='w_bill_adjustcomm' then '商品价格调整单'
										when `window`='w_bill_specicost' then '特供价通知单'
										when `window`='w_bill_dropdisc' then '降扣申请单'
										when `window`='w_bill_adjustcost' then '进价调整单'
										when `window`='w_bill_agioec' then '商品二次打折'
										when `window`='w_bill_integral_info' then '商品加倍积分单' 
										when `window`='w_bill_integral_set' then '会员卡加倍积分单'
										when `window`='w_bill_cecx' then '商品超额促销单'
										when `window`='w_bill_skcx' then '刷卡优惠促销'
										when `window`='w_bill_kbcx' then '商品捆绑促销单'
										when `window`='w_bill_dlcx' then '商品达量促销单'
										when `window`='w_bill_integral_pay' then '会员积分支付设置'
										when `window`='w_bill_vippre' then '会员返利支付设置'
										when `window`='w_bill_vipagio' then '会员卡类折扣促销'
										when `window`='w_bill_integral_comm' then '商品积分兑换规则设定'
										when `window`='w_bill_adjuststop' then '特价终止延期单'
										when `window`='w_bill_provider_adjust' then '主供应商调整单'
										when `window`='w_bill_xlcs' then '商品限量促销'
										when `window`='w_salefq_rule' then '促销送券规则设置'
										when `window`='w_bill_sortfq' then '商品促销送券设置'
										when `window`='w_bill_xstj' then '商品限时特价单'
										when `window`='w_bill_sortms' then '商品满省促销设置'
										when `window`='w_bill_depart_modify' then '商品部门修正单'
										when `window`='w_bill_costadjust_notice' then '成本调整通知单'
										when `window`='w_bill_commagio' then '商品自主打折促销'
										when `window`='w_bill_advent' then '临期商品促销单'
										when `window`='w_bill_costadjust_notice' then '成本调整通知单'
										else ''
									end) as bill_type from window_config where code='AutoTre' and message='YES'");
                drs = zgremote.GetSQLJSon(ls_sql) as List<xdic>;
                if (drs != null && drs.Count > 0)
                {
                    // Joining with "','" inside the quotes of the IN list turns A and B into
                    // ('A','B').
                    ls_da_wait = string.Join("','", drs.Select(row => row.GetString("bill_type")));
                    // Candidates are verified bills from this store's center with no treasurer and
                    // no bill_treasurer row in state 1 or -1: one day back for adjust_fath and
                    // salefq_fath, seven days for billdata_fath.
                    ls_sql = string.Format(@"select bill_type,id from adjust_fath 
					where adjust_fath.ver_date>=date_add(now(),interval -1 day)
						-- and adjust_fath.moditime>='{1}'
						and bill_type in ('{2}') 
						and organ_code=(select centerid from sys_organ where code='{0}') 
						and ifnull(verifier,'')<>''
						and ifnull(treasurer,'')=''
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=adjust_fath.id and bill_treasurer.state in (1,-1))
					union all
					select bill_type,id from salefq_fath adjust_fath 
					where adjust_fath.ver_date>=date_add(now(),interval -1 day)
						-- and adjust_fath.moditime>='{1}'
						and bill_type in ('{2}') 
						and organ_code=(select centerid from sys_organ where code='{0}') 
						and ifnull(verifier,'')<>''
						and ifnull(treasurer,'')=''
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=adjust_fath.id and bill_treasurer.state in (1,-1))
					union all
					select bill_type,id from billdata_fath adjust_fath 
					where adjust_fath.ver_date>=date_add(now(),interval -7 day)
						-- and adjust_fath.moditime>='{1}'
						and bill_type in ('{2}') 
						and organ_code=(select centerid from sys_organ where code='{0}') 
						and ifnull(verifier,'')<>''
						and ifnull(treasurer,'')=''
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=adjust_fath.id and bill_treasurer.state in (1,-1))
						", OrganCode, ls_lasttime, ls_da_wait);
                    drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
                    // Incoming transfers to this store's departments from the last five days are
                    // added when MoveAutoTre has status 1.
                    ls_sql = string.Format(@"select bill_type,id from billdata_fath adjust_fath 
					where adjust_fath.ver_date>=date_add(now(),interval -5 day)
						-- and adjust_fath.moditime>='{1}'
						and bill_type in ('商品调拨单','商品配送单','商品退库单') 
						and import in (select code from sys_depart where organ_code='{0}') 
						and ifnull(verifier,'')<>''
						and ifnull(treasurer,'')=''
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=adjust_fath.id and bill_treasurer.state in (1,-1))
						and exists(select 1 from system_config where code='MoveAutoTre' and status=1)
						", OrganCode, ls_lasttime);
                    List<xdic> drs1 = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
                    if (drs1 != null && drs1.Count > 0) drs.AddRange(drs1);
                    foreach (xdic dr in drs)
                    {
                        // Each bill type maps to a review procedure called with CorpID, the bill
                        // id, SYSTEM, the store and treasurer; types without a case are skipped
                        // with no log entry.
                        switch (dr.GetString("bill_type"))
                        {
                            case "商品售价变更单":
                                ls_sql = string.Format(@"call up_msadjust_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品特价促销单":
                            case "商品二次打折":
                            case "商品超额促销单":
                            case "刷卡优惠促销":
                            case "会员卡类折扣促销":
                            case "商品限量促销":
                            case "商品限时特价单":
                            case "商品自主打折促销":
                                ls_sql = string.Format(@"call up_agio_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品价格调整单":
                                ls_sql = string.Format(@"call up_adjustcost_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "特供价通知单":
                                ls_sql = string.Format(@"call up_specicost_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "降扣申请单":
                                ls_sql = string.Format(@"call up_dropdisc_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "进价调整单":
                                ls_sql = string.Format(@"call up_adjustcost_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品加倍积分单":
                                ls_sql = string.Format(@"call up_integral_info_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "会员卡加倍积分单":
                                ls_sql = string.Format(@"call up_integral_set_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品捆绑促销单":
                                ls_sql = string.Format(@"call up_kbcx_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品达量促销单":
                                ls_sql = string.Format(@"call up_dlcx_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "会员积分支付设置":
                                ls_sql = string.Format(@"call up_integral_set_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "会员返利支付设置":
                                ls_sql = string.Format(@"call up_vippre_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品积分兑换规则设定":
                                ls_sql = string.Format(@"call up_integral_pay_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "特价终止延期单":
                                ls_sql = string.Format(@"call up_adjuststop_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "主供应商调整单":
                                ls_sql = string.Format(@"call up_adjustprov_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "促销送券规则设置":
                                ls_sql = string.Format(@"call up_salefq_rule_verify('{0}','{1}','{2}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品促销送券设置":
                            case "商品满省促销设置":
                                ls_sql = string.Format(@"call up_sortfq_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品部门修正单":
                                ls_sql = string.Format(@"call up_depart_modify_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "成本调整通知单":
                                ls_sql = string.Format(@"call up_costadjust_notice_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "临期商品促销单":
                                ls_sql = string.Format(@"call up_agio_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            case "商品调拨单":
                            case "商品配送单":
                            case "商品退库单":
                                ls_sql = string.Format(@"call up_movein_treasurer('{0}','{1}','{2}','{3}','{4}'); ",
                                CorpID, dr.GetString("id"), "SYSTEM", OrganCode, "treasurer");
                                break;
                            default:
                                continue;
                        }
                        Log("正在复核{0}{1}......", dr.GetString("bill_type"), dr.GetString("id"));
                        if (zglocal.ExecuteSQL(ls_sql))
                        {
                            LogResult("OK");
                        }
                        else
                        {
                            LogResult("FALSE");
                            LogLine(zglocal.ErrorMessage);
                        }
                    }
                }
            }
            // Expired price permissions are deleted; a failure rethrows the connection's stored
            // exception when there is one.
            ls_sql = @"delete from commodity_info where enddate<date_format(now(),'%Y-%m-%d'); ";
            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw (zglocal.ex ?? new System.Exception(zglocal.ErrorMessage));
            // Joint-operation statements of the last month from the center for this store's
            // departments, not yet recorded in bill_treasurer for this store, are verified one by
            // one; failures are only logged.
            ls_sql = string.Format(@"select bill_type,id from shopsell_fath 
					where shopsell_fath.ver_date>=date_add(now(),interval -1 month)
						and organ_code=(select centerid from sys_organ where code='{0}') 
						and depart in (select code from sys_depart where sys_depart.organ_code='{0}')
						and shopsell_fath.bill_type='联营成本对帐单'
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=shopsell_fath.id and bill_treasurer.bill_type=shopsell_fath.bill_type and bill_treasurer.organ='{0}');", OrganCode);
            drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (xdic dr in drs)
            {
                Log("正在复核{0}{1}......", dr.GetString("bill_type"), dr.GetString("id"));
                ls_sql = string.Format(@"call up_shopsell_verify('{0}','{1}','{2}'); ",
                    CorpID, dr.GetString("id"), "SYSTEM");
                if (zglocal.ExecuteSQL(ls_sql))
                {
                    LogResult("OK");
                }
                else
                {
                    LogResult("FALSE");
                    LogLine(zglocal.ErrorMessage);
                }
            }
            // The same for cashier payment bills, matched by organ instead of department.
            ls_sql = string.Format(@"select bill_type,id from casherror_fath 
					where casherror_fath.ver_date>=date_add(now(),interval -1 month)
						and organ_code=(select centerid from sys_organ where code='{0}') 
						and organ in (select organ from sys_depart where sys_depart.organ_code='{0}')
						and casherror_fath.bill_type='收银员缴款单'
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=casherror_fath.id and bill_treasurer.bill_type=casherror_fath.bill_type and bill_treasurer.organ='{0}');", OrganCode);
            drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (xdic dr in drs)
            {
                Log("正在复核{0}{1}......", dr.GetString("bill_type"), dr.GetString("id"));
                ls_sql = string.Format(@"call up_casherror_verify('{0}','{1}','{2}'); ",
                    CorpID, dr.GetString("id"), "SYSTEM");
                if (zglocal.ExecuteSQL(ls_sql))
                {
                    LogResult("OK");
                }
                else
                {
                    LogResult("FALSE");
                    LogLine(zglocal.ErrorMessage);
                }
            }
            // The same for sales ticket adjustment bills.
            ls_sql = string.Format(@"select bill_type,id from sell_fath 
					where sell_fath.ver_date>=date_add(now(),interval -1 month)
						and organ_code=(select centerid from sys_organ where code='{0}') 
						and organ in (select organ from sys_depart where sys_depart.organ_code='{0}')
						and sell_fath.bill_type in ('销售小票调整通知单','销售小票调整单')
						and not exists(select 1 from bill_treasurer where bill_treasurer.id=sell_fath.id and bill_treasurer.bill_type=sell_fath.bill_type and bill_treasurer.organ='{0}');", OrganCode);
            drs = zglocal.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (xdic dr in drs)
            {
                Log("正在复核{0}{1}......", dr.GetString("bill_type"), dr.GetString("id"));
                ls_sql = string.Format(@"call up_sell_verify('{0}','{1}','{2}'); ",
                    CorpID, dr.GetString("id"), "SYSTEM");
                if (zglocal.ExecuteSQL(ls_sql))
                {
                    LogResult("OK");
                }
                else
                {
                    LogResult("FALSE");
                    LogLine(zglocal.ErrorMessage);
                }
            }

            // With Operator_Ctrl YES, department and category permission rows whose sub_name no
            // longer equals the current [code]name are deleted, so renamed entries don't linger.
            ls_sql = "select 1 from system_config where code='Operator_Ctrl' and message='YES'";
            ls_ret = zglocal.GetString(ls_sql);
            if (ls_ret == "1")
            {
                ls_sql = @"delete from operator_pur where type='部门' and exists(select 1 from sys_depart where sys_depart.code=operator_pur.subapp_id and concat('[',sys_depart.code,']',sys_depart.name)<>operator_pur.sub_name);
						delete from operator_pur where type='类别' and exists(select 1 from comm_sort where comm_sort.code=operator_pur.subapp_id and concat('[',comm_sort.code,']',comm_sort.name)<>operator_pur.sub_name);";
                zglocal.ExecuteSQL(ls_sql);
                // Text replacement turns every operator_pur in both statements, column qualifiers
                // included, into operator_pur_fd, so the same cleanup runs on the staging table.
                ls_sql = ls_sql.Replace("operator_pur", "operator_pur_fd");
                zglocal.ExecuteSQL(ls_sql);
            }
            return true;
        }
        /// <summary>
        /// Returns an extra where clause for supplier prices and an empty string for every other
        /// item. The remote is asked first and the local database second whether
        /// JM_AllProviderPrice has status 0 and the store has nature 8; if either answers, the
        /// result is " and provider_price.organ='&lt;store&gt;' ".
        /// </summary>
        public string addCondition(string as_item)
        {
            string ls_ret = string.Empty;
            string ls_where = string.Empty;
            string ls_sql = string.Empty;
            switch (as_item.ToLower())
            {
                case "供应商产品目录":
                case "provider_price":
                    ls_sql = string.Format(@"select status from system_config where code='JM_AllProviderPrice' and status=0
							and exists(select 1 from sys_organ where sys_organ.code='{0}' and sys_organ.nature=8)", OrganCode);
                    ls_ret = zgremote.GetString(ls_sql);
                    if (ls_ret == "0")
                    {
                        ls_where = string.Format(" and provider_price.organ='{0}' ", OrganCode);
                    }
                    else
                    {
                        ls_sql = string.Format(@"select status from system_config where code='JM_AllProviderPrice' and status=0
							and exists(select 1 from sys_organ where sys_organ.code='{0}' and sys_organ.nature=8)", OrganCode);
                        ls_ret = zglocal.GetString(ls_sql);
                        if (ls_ret == "0")
                            ls_where = string.Format(" and provider_price.organ='{0}' ", OrganCode);
                        else
                            ls_where = string.Empty;
                    }
                    break;
                default: ls_where = string.Empty; break;
            }
            return ls_where;
        }
        /// <summary>
        /// Builds files that refresh &lt;as_tbname&gt;_bak day by day. table_info lists, for
        /// workstation SYSTEM and this table, each changed day with its key column, source table
        /// and row count; every day gets a delete of its range in the _bak table, and days with
        /// rows also get an export of that range. The delete file is written last but inserted
        /// first, so the deletes run before the inserts.
        /// </summary>
        public List<string> BuildBakInsertFiles(IForestConnection hc, string as_tbname, string as_lastdate)
        {
            string accname = "SYSTEM";
            string ls_sql = string.Empty;
            string fn;
            List<xdic> drs;
            StringBuilder lsb_sql = new StringBuilder(); ;
            List<string> list = new List<string>();
            // An invalid date falls back to 2000-01-01.
            if (!base_function.IsDateTime(as_lastdate)) as_lastdate = "2000-01-01";
            // UpdateTableInfo is called before table_info is read.
            ls_sql = hc.UpdateTableInfo(accname, as_tbname, "");
            ls_sql = string.Format("select * from table_info where workstation='{0}' and tbname='{1}' and moditime>='{2}' "
                , accname, as_tbname, as_lastdate);
            drs = hc.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (xdic dr in drs)
            {
                // A day covers [busdate, busdate + 1 day): with keyname busdate the statement is
                // "delete from account_prov_bak where busdate>='D' and
                // busdate<date_add('D',interval 1 day);".
                ls_sql = string.Format(@"delete from {0} where {1}>='{2}' and {1}<date_add('{2}',interval 1 day);"
                , as_tbname+"_bak", dr["keyname"], dr["busdate"]);
                lsb_sql.AppendLine(ls_sql);
                // A day with count 0 keeps its delete, which empties that day in the _bak table,
                // but gets no export.
                if(dr.GetInt32("nums")==0)
                {
                    continue;
                }
                ls_sql = string.Format(@"select * from {0} where {1}>='{2}' and {1}<date_add('{2}',interval 1 day);"
                , dr["tbname"], dr["keyname"], dr["busdate"]);
                List<string> list1 = hc.SQLBuildMariaDBInsertFile(ls_sql, as_tbname + "_bak", "", "replace", 5000, "", "YES");
                if(list1!=null&&list1.Count>0) list.AddRange(list1);
            }
            // The file goes under temp in the application path, named by table and a millisecond
            // time stamp.
            if (lsb_sql.Length > 0)
            {
                fn = NoName.ApplicationPath + @"\temp\" + as_tbname + "_bak_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt";
                System.IO.File.WriteAllText(fn, lsb_sql.ToString());
                list.Insert(0, fn);
            }
            return list;
        }
        /// <summary>
        /// Pushes every item in sys_up from the local to the remote database. Watermarks live in
        /// the local ms_updown and move to the local clock time read at the start; each item's rows
        /// are exported to files that run on the remote, followed by item-specific merges there. A
        /// lock row guards the run and is removed in finally whether the upload succeeds or throws;
        /// errors throw rather than return false.
        /// </summary>
        public bool SystemUpload()
        {
            string ls_sql = string.Empty;
            string ls_lasttime = string.Empty;
            string ls_streamtime = string.Empty;
            string ls_ret = string.Empty;
            string ls_tablename = string.Empty;
            string ls_chitable = string.Empty;
            string ls_style = "SQLToDeleteAndInsertIntoTable";
            string ls_da_wait = string.Empty;
            // Local clock at the start; it becomes every item's new watermark and the lock row's
            // time.
            ls_streamtime = zglocal.GetSQLResult("select date_format(now(),'%Y-%m-%d %H:%i:%s')").Replace("\r\n", "").Replace("\n", "");
            try
            {
                // The remote lock row is written only when the remote SYNC_UNIQUE setting is YES;
                // both sides first drop lock rows older than 30 minutes, and CheckSystemConfig
                // treats rows younger than 10 minutes as a running sync.
                ls_sql = @"select 1 from window_config where `window`='w_maxmis' and code='SYNC_UNIQUE' and message='YES'";
                ls_da_wait = zgremote.GetString(ls_sql);
                if (ls_da_wait == "1")
                {
                    ls_sql = string.Format(@"delete from table_lock where name='elritec' and recdate<date_add(now(),interval -30 minute);insert into table_lock(name,recdate) values('elritec','{0}')", ls_streamtime);
                    if (!zgremote.ExecuteSQLTransaction(ls_sql)) throw (zgremote.ex ?? new System.Exception(zgremote.ErrorMessage));
                }
                ls_sql = string.Format(@"delete from table_lock where name='elritec' and recdate<date_add(now(),interval -30 minute);insert into table_lock(name,recdate) values('elritec','{0}')", ls_streamtime);
                if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw (zglocal.ex ?? new System.Exception(zglocal.ErrorMessage));
                // Zero datetimes in sell_data and cur_stock are replaced with now() so that
                // moditime comparisons select those rows.
                ls_sql = @"update sell_data set moditime=now() where moditime='0000-00-00 00:00:00';
update cur_stock set moditime=now() where moditime='0000-00-00 00:00:00';
";
                if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw (zglocal.ex ?? new System.Exception(zglocal.ErrorMessage));
                foreach (ms_updown dr in sys_up)
                {
                    ls_tablename = string.Empty;
                    // The stored watermark goes back 10 seconds, so 12:00:05 becomes 11:59:55;
                    // with no valid watermark the last 30 days are taken.
                    ls_sql = string.Format(@"select date_format(date_add(moditime,interval -10 second),'%Y-%m-%d %H:%i:%s') from ms_updown where type='up' and depart='{0}' and tbname='{1}'", OrganCode, dr.Item);
                    ls_lasttime = zglocal.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (!base_function.IsDateTime(ls_lasttime)) ls_lasttime = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
                    Log("正在上传{0}......", dr.Name);
                    switch (dr.Item)
                    {
                        // Pending deletion requests are marked statu 1 and exported under the
                        // alias ms_u_datadel; after the remote applies them, only local rows with
                        // statu 1 are deleted, so requests added during the run wait for the next
                        // one. The same batch sets bill_treasurer state 1 for bills with an 内部调入
                        // account row in the last two months.
                        case "u_datadel":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            ls_sql = @"update u_datadel set statu=1 where statu=0 or statu is null;
update bill_treasurer inner join account on account.busdate>=date_add(now(),interval -2 month) and account.billid=bill_treasurer.id and account.resume='内部调入'
	set bill_treasurer.state=1
	where bill_treasurer.state<>1;";
                            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage);
                            ls_sql = @"select * from u_datadel ms_u_datadel where statu=1;";
                            break;

                        // Verified bill headers of this store that are not 预审核 go first and their
                        // details second. Both CASE arms give the store code, so organ_code is
                        // matched against it with like; 商品部门修正单 also needs a treasurer.
                        case "check_fath":
                        case "adjust_fath":
                        case "billdata_fath":
                        case "balance_fath":
                        case "shopsell_fath":
                        case "casherror_fath":
                        case "costadjust_fath":
                        case "sell_fath":
                        case "fee_fath":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            ls_chitable = dr.Item.Replace("_fath", "_chi");
                            ls_sql = string.Format(@"select * from {0} where (moditime>'{1}')
							and organ_code like (case when bill_type='商品部门修正单' then '{2}' else '{2}' end) 
							and ifnull(verifier,'')<>''
							and ifnull(manager,'')<>'预审核'
							and (case when bill_type='商品部门修正单' then treasurer else bill_type end) <>'';",
                                   dr.Item, ls_lasttime, OrganCode);
                            ls_sql += "\n";
                            // When GetTableColumns returns a list, it replaces the * in the header
                            // query.
                            ls_ret = zglocal.GetTableColumns(dr.Item, ",moditime,");
                            ls_da_wait= ls_sql.Replace(" * ", " id ").Replace(";", "");
                            if (ls_ret != string.Empty) ls_sql = ls_sql.Replace("*", ls_ret);
                            // Details are selected by joining their headers under the same
                            // filters, ordered by id, tick and nd, or by id and nd for shopsell.
                            ls_sql += string.Format(@"select {1}.* from {1} inner join {2} on ({2}.moditime>='{0}') and {2}.id={1}.id
								and {2}.organ_code like (case when bill_type='商品部门修正单' then '{3}' else '{3}' end) 
								and ifnull({2}.verifier,'')<>''
								and ifnull({2}.manager,'')<>'预审核'
								and (case when {2}.bill_type='商品部门修正单' then {2}.treasurer else bill_type end) <>''
							order by {4}; ", ls_lasttime, ls_chitable, dr.Item, OrganCode,dr.Item=="shopsell_fath"?string.Format("{0}.id,{0}.nd", ls_chitable):string.Format("{0}.id,{0}.tick,{0}.nd", ls_chitable));
                            break;
                        // Processing bills have two detail tables, _from and _to.
                        case "freshprocess_fath":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            ls_chitable = dr.Item.Replace("_fath", "_from");
                            ls_sql = string.Format(@"select * from {0} where (moditime>'{1}' or ver_date>='{1}')
							and organ_code like (case when bill_type='商品部门修正单' then '%' else '{2}' end) 
							and ifnull(verifier,'')<>''
							and (case when bill_type='商品部门修正单' then treasurer else bill_type end) <>'';",
                                 dr.Item, ls_lasttime, OrganCode);
                            ls_sql += "\n";
                            ls_ret = zglocal.GetTableColumns(dr.Item, ",moditime,");
                            // ls_da_wait is taken before the * is replaced: "select * from
                            // freshprocess_fath where …;\n" becomes "select id from
                            // freshprocess_fath where …\n", the id subquery for both detail
                            // queries.
                            ls_da_wait = ls_sql.Replace(" * ", " id ").Replace(";", "");
                            if (ls_ret != string.Empty) ls_sql = ls_sql.Replace("*", ls_ret);
                            ls_sql += string.Format(@"select * from {0} where id in ( {1} );"
                                , ls_chitable, ls_da_wait);
                            ls_sql += "\n";
                            ls_chitable = dr.Item.Replace("_fath", "_to");
                            ls_sql += string.Format(@"select * from {0} where id in ( {1} );"
                                , ls_chitable, ls_da_wait);
                            break;
                        case "client_comm":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            // Only this store's rows, for client prices here and for supplier
                            // prices below.
                            ls_sql = string.Format("select * from client_comm where moditime>='{1}' and organ='{2}';", dr.Item, ls_lasttime, OrganCode);
                            break;
                        case "provider_price": //供应商价格表
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            // The rows are aliased t_provider_price, the staging table that the
                            // merge after the export reads.
                            ls_sql = string.Format("select * from provider_price t_provider_price where moditime>='{1}' and organ='{2}';", dr.Item, ls_lasttime, OrganCode);
                            break;
                        case "shop_comm":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            // Store prices are sent as shop_comm built from sell_data and
                            // commodity: a missing or non-positive store price falls back to the
                            // commodity price, an empty nature or state to the commodity's, and 联营
                            // products carry cost 0. A row is sent when either table changed since
                            // the watermark.
                            ls_sql = string.Format(@"SELECT
	SHOP_COMM.CORPID AS CORPID,				
	SHOP_COMM.ORGAN AS ORGAN,         
	SHOP_COMM.DEPART AS DEPART,        
	SHOP_COMM.CODE AS CODE,          
	SHOP_COMM.ACCDATE AS ACCDATE,       
	(case when IFNULL(SHOP_COMM.NATURE,COMMODITY.NATURE) like '联营%' then 0 else COMMODITY.COSTPRICE end) AS COSTPRICE,     
	(CASE WHEN IFNULL(SHOP_COMM.PRICE,0)<=0 THEN COMMODITY.PRICE ELSE SHOP_COMM.PRICE END) AS PRICE,         
	(CASE WHEN IFNULL(SHOP_COMM.MEMPRICE,0)<=0 THEN COMMODITY.MEMPRICE ELSE SHOP_COMM.MEMPRICE END) AS MEMPRICE,      
	SHOP_COMM.BATCHPRICE AS BATCHPRICE,    
	SHOP_COMM.EMPHASES AS EMPHASES,      
	SHOP_COMM.MODIPRICE AS MODIPRICE,     
	SHOP_COMM.ORDERSITE AS ORDERSITE,     
	SHOP_COMM.ORDERTYPE AS ORDERTYPE,     
	SHOP_COMM.STYLE AS STYLE,         
	SHOP_COMM.SALE_START AS SALE_START,    
	SHOP_COMM.SALE_END AS SALE_END,      
	SHOP_COMM.SALE_AMOUNT AS SALE_AMOUNT,   
	IFNULL(SHOP_COMM.SUM_PRICE,0) AS SUM_PRICE,     
	SHOP_COMM.AVE_SALE AS AVE_SALE,      
	SHOP_COMM.SAFEDAY AS SAFEDAY,       
	SHOP_COMM.PERIOD AS PERIOD,        
	SHOP_COMM.LEADTIME AS LEADTIME,      
	SHOP_COMM.COEFFICIENT AS COEFFICIENT,   
	SHOP_COMM.MIN_STOCK AS MIN_STOCK,     
	SHOP_COMM.MAX_STOCK AS MAX_STOCK,     
	SHOP_COMM.MODITIME AS MODITIME,      
	SHOP_COMM.MODITIME_FD AS MODITIME_FD,   
	SHOP_COMM.SALE_PROFIT AS SALE_PROFIT,   
	SHOP_COMM.ENTERDATE AS ENTERDATE,     
	commodity.provider AS PROVIDER,      
	SHOP_COMM.STOCK_START AS STOCK_START,   
	SHOP_COMM.STOCK_END AS STOCK_END,     
	(CASE WHEN IFNULL(SHOP_COMM.NATURE,'')='' THEN COMMODITY.NATURE ELSE SHOP_COMM.NATURE END) AS NATURE,        
	SHOP_COMM.MAST_STOCK AS MAST_STOCK,    
	SHOP_COMM.SALEADD AS SALEADD,       
	(CASE WHEN IFNULL(SHOP_COMM.STATE,'')='' THEN COMMODITY.STATE ELSE SHOP_COMM.STATE END) AS STATE,         
	SHOP_COMM.OPERATOR AS OPERATOR,
	SHOP_COMM.KD 
FROM SELL_DATA SHOP_COMM,COMMODITY
WHERE SHOP_COMM.CODE=COMMODITY.CODE
	and (SHOP_COMM.MODITIME>='{1}' or COMMODITY.MODITIME>='{1}')
	and SHOP_COMM.ORGAN='{2}'
	"
, dr.Item, ls_lasttime, OrganCode);
                            break;
                        case "accdate_organ":
                            ls_sql = string.Format("select corpid,'{0}' as organ,accdate,recdate,operator from accdate accdate_organ where moditime>='{1}';", OrganCode, ls_lasttime);
                            break;
                        case "bill_print":
                            ls_sql = string.Format("select busdate,type,style,id,organ,workstation,opname,degree,kd,moditime from bill_print where moditime>='{0}'", ls_lasttime);
                            break;
                        case "bill_treasurer":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            // Treasurer records: for bills this store issued, only states other
                            // than 0; for bills addressed to it, only state 0.
                            ls_sql = string.Format(@"select bill_type,organ_code,organ,id,verifier,treasurer,state,hea_trea,ver_date,tre_date,hea_date,remark from bill_treasurer where moditime>='{0}' and ((organ_code='{1}' and state<>0) or (organ='{1}' and state=0)) and bill_type<>'商品要货申请单'", ls_lasttime, OrganCode);
                            break;
                        case "data_treasurer":
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            ls_tablename = "data_treasurer";
                            // The target table is fixed because this union spans several tables.
                            // Each verified bill becomes one summary row; 商品退货单 gets state -1 and
                            // cost adjustments get -1 with reced_price = amount × (costprice −
                            // cost_new), so 10 units at 5 adjusted to 4.5 give 5.00.
                            ls_sql = string.Format(@"select
	billdata_fath.corpid,
	billdata_fath.id,
	ifnull(billdata_fath.organ,'') as organ,
	billdata_fath.verifier,
	billdata_fath.treasurer,
	(case when billdata_fath.bill_type='商品退货单' then -1 else 1 end) as state,
	sum(billdata_chi.amount) as amount,
	round(sum(billdata_chi.amount*billdata_chi.costprice),2) as sum_cost,
	round(sum(billdata_chi.amount*billdata_chi.price),2) as sum_price,
	round(sum(billdata_chi.amount * case when ifnull(billdata_chi.client_price,0)<=0 then billdata_chi.costprice else billdata_chi.client_price end),2) as reced_price,
	'' as hea_trea,
	billdata_fath.ver_date,
	billdata_fath.tre_date,
	billdata_fath.hea_date,
	billdata_fath.organ_code,
	billdata_fath.bill_type,
	billdata_fath.remark
from billdata_fath,billdata_chi
where billdata_fath.moditime>='{0}'
	and billdata_fath.organ_code='{1}'
	and billdata_chi.id=billdata_fath.id
	and billdata_chi.corpid=billdata_fath.corpid
	and billdata_fath.verifier is not null
	and billdata_fath.verifier<>''
group by
	billdata_fath.corpid,
	billdata_fath.id,
	billdata_fath.organ,
	billdata_fath.verifier,
	billdata_fath.treasurer,
	billdata_fath.ver_date,
	billdata_fath.tre_date,
	billdata_fath.hea_date,
	billdata_fath.organ_code,
	billdata_fath.bill_type,
	billdata_fath.remark
union all
select
	billdata_fath.corpid,
	billdata_fath.id,
	ifnull(billdata_fath.organ,'') as organ,
	billdata_fath.verifier,
	billdata_fath.treasurer,
	-1 as state,
	sum(billdata_chi.amount) as amount,
	round(sum(billdata_chi.amount*billdata_chi.costprice),2) as sum_cost,
	round(sum(billdata_chi.amount*billdata_chi.price),2) as sum_price,
	round(sum(billdata_chi.amount * (billdata_chi.costprice - billdata_chi.cost_new)),2) as reced_price,
	'' as hea_trea,
	billdata_fath.ver_date,
	billdata_fath.tre_date,
	billdata_fath.hea_date,
	billdata_fath.organ_code,
	billdata_fath.bill_type,
	billdata_fath.remark
from costadjust_fath billdata_fath,costadjust_chi billdata_chi
where billdata_fath.moditime>='{0}'
	and billdata_fath.organ_code='{1}'
	and billdata_chi.id=billdata_fath.id
	and billdata_chi.corpid=billdata_fath.corpid
	and billdata_fath.verifier is not null
	and billdata_fath.verifier<>''
group by
	billdata_fath.corpid,
	billdata_fath.id,
	billdata_fath.organ,
	billdata_fath.verifier,
	billdata_fath.treasurer,
	billdata_fath.ver_date,
	billdata_fath.tre_date,
	billdata_fath.hea_date,
	billdata_fath.organ_code,
	billdata_fath.bill_type,
	billdata_fath.remark"
                        , ls_lasttime, OrganCode);
                            break;
                        case "account":
                           ls_sql = string.Format("select corpid,busdate,organ,depart,resume,billid,code,amount,sum_cost,sum_price,sum_disc,provider,state,acceptid,acountdate,accdate,makedate,validate,acctype,barcode,sort,jyfs,nature,tax,ifnull(client,'') as client,icdisc,cost_statu,price_statu,contractid,acckd,kd,moditime from {0} where moditime>='{1}' and depart in (select code from sys_depart where organ_code='{2}')", dr.Item, ls_lasttime, OrganCode);
                            break;
                        case "cur_stock":
                            ls_sql = string.Format("select * from {0} where moditime>='{1}' and depart in (select code from sys_depart where organ_code='{2}')", dr.Item, ls_lasttime, OrganCode);
                            break;
                        case "sell_waste_day":
                            // Sales flow is limited to days from seven days ago up to 30 days
                            // ahead, and to this store's departments.
                            ls_sql = string.Format("select * from {0} where moditime>='{1}' and selldate>=date_add(curdate(),interval -7 day) and selldate<date_add(curdate(),interval 30 day) and depart in (select code from sys_depart where organ_code='{2}')", dr.Item, ls_lasttime, OrganCode);
                            break;
                        case "sell_waste_payment":
                            ls_sql = string.Format("select * from {0} where busdate>=date_add(now(),interval -2 month) and moditime>='{1}'", dr.Item, ls_lasttime, OrganCode);
                            break;
                        default:
                            ls_style = "SQLToDeleteAndInsertIntoTable";
                            ls_sql = string.Format("select * from {0} where moditime>='{1}'", dr.Item, ls_lasttime);
                            break;
                    }
                    ls_ret = string.Empty;
                    // The item's text is split into statements on ";\n"; each is exported from the
                    // local side, and each file runs on the remote in its own transaction and is
                    // then deleted.
                    string[] ls_sqlarry = ls_sql.Split(new string[] { ";\n" }, StringSplitOptions.None);
                    foreach (string ls_sql1 in ls_sqlarry)
                    {
                        if (ls_sql1.Trim() == string.Empty)
                        {
                            continue;
                        }
                        // Without a fixed name the target table comes from the statement;
                        // ls_tablename is cleared after each statement so the next one finds its
                        // own.
                        if (ls_tablename == string.Empty) ls_tablename = base_function.gf_get_sqltable(ls_sql1);
                        List<string> ls_filename = zglocal.SQLBuildMariaDBInsertFile(ls_sql1, ls_tablename, "", "replace", 2000);
                        if (zglocal.IsCompleted != 1) throw new System.Exception(zglocal.ErrorMessage);
                        foreach (string fn in ls_filename)
                        {
                            ls_ret = base_function.ReadAllFormatText(fn);
                            if (!zgremote.ExecuteSQLTransaction(ls_ret)) throw new System.Exception(zgremote.ErrorMessage);
                            File.Delete(fn);
                        }
                        ls_tablename = string.Empty;
                    }
                    //处理
                    switch (dr.Item)
                    {
                        // Remote handling of the uploaded deletion requests: bills lose treasurer
                        // and verifier and are deleted by id, ledger tables are deleted by kd,
                        // sell_waste_day by the key "<depart>,<first 10 characters of selldate>",
                        // and each table's requests for this store are then removed. Local
                        // requests with statu 1 are deleted only after the remote transaction
                        // succeeds.
                        case "u_datadel":
                            ls_sql = string.Format("select tbname from ms_u_datadel where depart='{0}' group by tbname order by tbname", OrganCode);
                            List<xdic> temps = zgremote.GetSQLJSon(ls_sql) as List<xdic>;
                            ls_sql = string.Empty;
                            foreach (xdic dr1 in temps)
                            {
                                ls_ret = dr1.GetString("tbname").Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                                switch (ls_ret)
                                {
                                    case "adjust_fath":
                                    case "balance_fath":
                                    case "billdata_fath":
                                    case "check_fath":
                                    case "casherror_fath":
                                    case "costadjust_fath":
                                    case "fee_fath":
                                    case "freshprocess_fath":
                                    case "sell_fath":
                                    case "shopsell_fath":
                                    case "pay_record":
                                        ls_sql += string.Format(@"update {1} join ms_u_datadel on ms_u_datadel.depart='{0}' and ms_u_datadel.tbname='{1}' and ms_u_datadel.id={1}.id
										set {1}.treasurer = null,{1}.verifier = null;
										delete {1} from {1},ms_u_datadel where ms_u_datadel.id={1}.id and ms_u_datadel.depart='{0}' and ms_u_datadel.tbname='{1}';
										-- delete from {1} where id in (select id from ms_u_datadel where ms_u_datadel.depart='{0}' and ms_u_datadel.tbname='{1}');
										delete from ms_u_datadel where depart='{0}' and tbname='{1}';",
                                            OrganCode, ls_ret);
                                        break;
                                    case "account":
                                    case "cur_stock":
                                    case "sell_waste_all":
                                    case "account_prov":
                                    case "receive_repo":
                                    case "account_integral":
                                    case "account_integral_comm":
                                    case "account_client":
                                    case "check_stock_all":
                                        ls_sql += string.Format(@"delete {1} from {1},ms_u_datadel where {1}.kd=ms_u_datadel.id and ms_u_datadel.depart='{0}' and ms_u_datadel.tbname='{1}'; 
										delete from ms_u_datadel where depart='{0}' and tbname='{1}';
										", OrganCode, ls_ret);
                                        break;
                                    case "sell_waste_day":
                                        ls_sql += string.Format(@"delete from {1} where exists(select 1 from ms_u_datadel where ms_u_datadel.depart='{0}' and ms_u_datadel.tbname='{1}'
											and ms_u_datadel.id= concat({1}.depart,',',substring({1}.selldate,1,10)));
											delete from ms_u_datadel where depart='{0}' and tbname='{1}';", OrganCode, ls_ret);
                                        break;
                                }
                            }
                            if (ls_sql != string.Empty)
                                if (!zgremote.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zgremote.ErrorMessage);
                            ls_sql = "delete from u_datadel where statu=1";
                            if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage);
                            break;
                        case "shop_comm":
                            // Remote merge of store prices by kd: missing sell_data rows are
                            // inserted, this store's existing rows updated, then this store's
                            // shop_comm staging rows removed.
                            ls_sql = string.Format(@"insert into sell_data(corpid,organ,depart,code,costprice,price,memprice,provider,nature,accdate,kd)
								select corpid,organ,depart,code,costprice,price,memprice,provider,nature,accdate,kd from shop_comm
									where organ='{0}' and not exists(select 1 from sell_data where sell_data.kd=shop_comm.kd);
							update sell_data inner join shop_comm on sell_data.kd=shop_comm.kd
								set sell_data.costprice=shop_comm.costprice,
									sell_data.price=shop_comm.price,
									sell_data.memprice=shop_comm.memprice,
									sell_data.provider=shop_comm.provider,
									sell_data.nature=shop_comm.nature,
									sell_data.costprice=shop_comm.costprice,
									sell_data.depart=shop_comm.depart,
									sell_data.accdate=shop_comm.accdate
								where sell_data.organ='{0}' ;", OrganCode);
                            ls_sql += string.Format(@"delete from shop_comm where organ='{0}';", OrganCode);
                            if (!zgremote.ExecuteSQLTransaction(ls_sql)) { throw new System.Exception(zgremote.ErrorMessage); }
                            break;
                        case "provider_price":
                            // Remote merge of supplier prices by id, code and organ: cost and rate
                            // are updated where a row exists, missing rows inserted, and this
                            // store's staging rows removed.
                            ls_sql = string.Format(@"update provider_price inner join t_provider_price p1 on p1.id=provider_price.id and p1.code=provider_price.code and p1.organ=provider_price.organ
										set provider_price.costprice=p1.costprice,provider_price.rate=p1.rate;
									replace into provider_price(CORPID,ID,ORGAN,PROVIDER,CODE,COSTPRICE,PRICE,MEMPRICE,RATE,RATE_BD,OTHERRATE,BUSDATE,AMOUNT,NOTES,RECDATE,TYPE,ZGCODE,STATE,KD,MODITIME)
										select CORPID,ID,ORGAN,PROVIDER,CODE,COSTPRICE,PRICE,MEMPRICE,RATE,RATE_BD,OTHERRATE,BUSDATE,AMOUNT,NOTES,RECDATE,TYPE,ZGCODE,STATE,KD,MODITIME from t_provider_price
											where t_provider_price.organ='{0}' and not exists(select 1 from provider_price where provider_price.id=t_provider_price.id and provider_price.code=t_provider_price.code and provider_price.organ=t_provider_price.organ);
									delete from t_provider_price where organ='{0}';", OrganCode);
                            if (!zgremote.ExecuteSQLTransaction(ls_sql)) { throw new System.Exception(zgremote.ErrorMessage); }
                            break;
                        case "sell_waste_day":
                            // The remote keeps at most seven days of this store's sales flow.
                            ls_sql = string.Format(@"delete from sell_waste_day where selldate<date_add(curdate(),interval -7 day) and depart in(select code from sys_depart where organ_code='{0}');", OrganCode);
                            if (!zgremote.ExecuteSQLTransaction(ls_sql)) { throw new System.Exception(zgremote.ErrorMessage); }
                            break;
                    }
                    // The watermark row is created on the first upload and set to the start time
                    // in one local transaction; sysobjects serves only as the row source for the
                    // insert.
                    ls_sql = string.Format(@"insert into ms_updown(type,depart,tbname,moditime) 
					select 'up','{1}','{0}','2000-01-01' from sysobjects where name='sysobjects'
						and not exists(select 1 from ms_updown where type='up' and depart='{1}' and tbname='{0}');
					update ms_updown set moditime='{2}' where type='up' and depart='{1}' and tbname='{0}';", dr.Item, OrganCode, ls_streamtime);
                    if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage);
                    LogResult("OK");
                }
            }
            finally
            {
                // Runs whether the upload finished or threw: all lock rows with this name are
                // deleted on both sides, even where none was written.
                ls_sql = "delete from table_lock where name='elritec';";
                if (!zglocal.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zglocal.ErrorMessage);
                if (!zgremote.ExecuteSQLTransaction(ls_sql)) throw new System.Exception(zgremote.ErrorMessage);
            }
            return true;
        }

    }
}
