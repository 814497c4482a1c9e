/*
 * A client connector built on MassConnector that sends named requests to a remote server for SQL
 * execution, queries, registration, printing, updates and file transfer. Each request writes a
 * method name through WriteMethod, which also appends the module file name. It then writes the
 * call's arguments in a fixed order, checks the reply status with CheckStatus(ref Errmsg) and
 * reads any reply body from Reader. Short overloads fill defaults such as the DataBase field, an
 * empty window name or a transaction flag, then pass everything to one overload that does the
 * writing. The fields status, Errmsg and IsConnected are shared across calls. PrintBill and
 * GetUpdatePackage send nothing unless status is 0, so a successful Connect must come first. Files
 * arrive either in length-prefixed chunks (GetFile, ReadFileTemp) or whole through
 * Reader.ReadFile.
 */
using System;
using System.IO;
using Boxa.Mass;
using Boxa.IO;
using System.Timers;

namespace Jalmevik.Forest {
	#region 连接管道
    public class ConnectPipe : MassConnector {
	#region - 字段
        
        #region - 全局
        public string ServerHost=string.Empty;
        /// <summary>
        /// This is the default port for Connect() and Connect(host). Connect(host, port) overwrites
        /// ServerHost and ServerPort, so a later parameterless Connect reuses the last endpoint.
        /// </summary>
        public int ServerPort=8099;
        public string LogID="jalmevik";
        public string LogPass="<LOG_PASSWORD>";
        public string DataBase=string.Empty;
        /// <summary>
        /// Connection-health flag: Close, a failed Connect and a failed status check in many
        /// request methods set it to -1, and it is 0 after a successful Connect and after some
        /// successful replies. PrintBill and GetUpdatePackage refuse to send when it is not 0.
        /// </summary>
        public int   status=-1;
        /// <summary>
        /// Request methods pass this field by reference into CheckStatus, so the status check can
        /// write into it. TestConnect, CheckLogin, PrintBill and GetUpdatePackage also put their
        /// own messages here.
        /// </summary>
        public string Errmsg=string.Empty;
        public bool   IsConnected=false;
        /// <summary>
        /// CheckLogin, GetUpdatePackage and GetUpgradeFileList write this field onto the wire as
        /// the company id. Nothing in this class assigns it, so callers set it before those
        /// requests.
        /// </summary>
        public string Corpid=string.Empty;
        public bool   IsConnecting=false;
        public bool IsWorking=false;
        public string cs_app=string.Empty;
        #endregion
	#endregion
	#region 构造函数,析构函数
        /// <summary>
        /// A finalizer must not throw, so any exception from closing the connection is swallowed
        /// here.
        /// </summary>
        ~ConnectPipe() 
			{
            try {
                Close();
				}	catch(Exception) {}
			}
	#endregion
	#region 连接维护
        /// <summary>
        /// Reconnects to the stored ServerHost and ServerPort, which start as an empty host and
        /// port 8099.
        /// </summary>
        public virtual void Connect()
        {
            Connect(ServerHost, ServerPort);
        }

        public virtual void Connect(string host)
        {
            Connect(host, ServerPort);
        }

        /// <summary>
        /// Closes first, so calling this on a live pipe drops the old connection before opening the
        /// new one. IsConnected becomes true and status 0 only when base.Connect returns without
        /// throwing. Any exception is swallowed and leaves status at -1, so callers must test
        /// IsConnected or status rather than expect an exception.
        /// </summary>
        public void Connect(string host, int port)
			{
				try{
					Close();
					IsConnected=false;
					ServerHost=host;
					ServerPort=port;
					base.Connect(host, port);
					IsConnected=true;
					status = 0;
			}catch{
				status = -1;
			}
			finally{
				IsConnecting = false;
				}
            }
		/// <summary>
		/// Every request goes through here. After the base writes the method name,
		/// NoName.ModuleFileName follows immediately, ahead of the caller's own arguments.
		/// </summary>
		public override void WriteMethod(string method)
			{
            base.WriteMethod(method);
            Writer.Write(NoName.ModuleFileName);
        }
        #region 测试连接是否成功
        /// <summary>
        /// Tries one reconnect when the pipe is not marked connected and gives up with an error
        /// message if that fails. Otherwise it sends a TestConnect request and takes the status
        /// check result as the new IsConnected. An exception from the check or the write marks the
        /// pipe disconnected and copies the exception text into Errmsg. The status field is not
        /// changed on this path.
        /// </summary>
        public bool TestConnect()
        {
            if (!IsConnected)
                Connect();
            if (!IsConnected)
            {
                Errmsg = "服务器连接失败!";
                return false;
            }
            try
            {
                this.CheckConnect();
                WriteMethod("TestConnect");
                IsConnected = this.CheckStatus(ref Errmsg);
            }
            catch (Exception e)
            {
                Errmsg = e.Message;
                IsConnected = false;
            }
            return IsConnected;

        }
        #endregion

        /// <summary>
        /// Errors from the base close are ignored, so Close can run on a pipe that never opened or
        /// is already broken. IsConnected and status are reset either way.
        /// </summary>
        public void Close()
			  {
            try {
                base.Close();
			    } catch {}
            IsConnected=false;
            status=-1;
				}
		#endregion

	#region 连接服务器
        /// <summary>
        /// Gathers this machine's name, the IP address resolved from that name, and the MAC for
        /// that address, then sends all three through the overload below.
        /// </summary>
        public string GetCorpID()
        {
            string ls_WorkStation = base_function.GetLocalComputerName();
            string ls_IPAddress = base_function.GetIPAddressByName(ls_WorkStation);
            string ls_Mac = base_function.GetMac(ls_IPAddress);
            return GetCorpID(ls_WorkStation, ls_IPAddress, ls_Mac);
        }

        /// <summary>
        /// The license row with this MAC is first updated with the workstation and IP, and the
        /// update's result is not checked. The query then returns the message from a SYSTEM/MS
        /// system_config row if one exists, and otherwise the corpid of the license row for the
        /// MAC. Newlines in the reply are removed, so a reply of "C01\n" becomes "C01".
        /// </summary>
        public string GetCorpID(string ls_WorkStation,string ls_IPAddress,string ls_Mac)
        {
            string ls_sql=string.Empty;
            ls_sql=$"update sys_licenses set workstation='{EscapeSqlValue(ls_WorkStation)}',ipaddress='{EscapeSqlValue(ls_IPAddress)}' where mac='{EscapeSqlValue(ls_Mac)}'";
            ExecuteSQL(ls_sql);
            ls_sql=$@"
                    select message from system_config where corpid='SYSTEM' and code='MS'
                    union all
                    select corpid from SYS_LICENSES WHERE MAC='{EscapeSqlValue(ls_Mac)}' 
                        and not exists(select 1 from system_config where corpid='SYSTEM' and code='MS');";
            string result=GetSQLResult(ls_sql);
            result=result.Replace("\n","");
            return result;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal: ab'c becomes
        /// ab''c. Null passes through, and string interpolation renders null as empty text.
        /// </summary>
        private static string EscapeSqlValue(string as_value)
        {
            return as_value==null?null:as_value.Replace("'","''");
        }
	

		/// <summary>
		/// Uses SQL Server convert styles 102 and 108 to build one string shaped "yyyy.mm.dd
		/// hh:mi:ss" from the server's clock.
		/// </summary>
		public string GetDateTimeFromServer()
		{
			string sql="select convert(char(10),getdate(),102)+' '+convert(char(8),getdate(),108) ";
			return GetSQLResult(sql);

		}
        #region - SQL

        #region - ExecuteSQLTransaction

        /// <summary>
        /// The transaction chain goes through RemoteExecuteSQL with method name "RemoteExecuteSQL"
        /// and flag "YES". The plain RemoteExecuteSQL chain below differs only by sending "NO".
        /// </summary>
        public bool RemoteExecuteSQLTransaction(string ls_sql)
        {
            return RemoteExecuteSQLTransaction(ls_sql,DataBase);
        }

        public bool RemoteExecuteSQLTransaction(string ls_sql,string as_database)
        {
            return RemoteExecuteSQLTransaction(ls_sql,as_database,string.Empty);
        }

        public bool RemoteExecuteSQLTransaction(string ls_sql,string as_database,string ls_window_name)
        {
            return RemoteExecuteSQL(ls_sql,as_database,ls_window_name,"RemoteExecuteSQL","YES");
        }
        #endregion


        #region - RemoteExecuteSQL

        public bool RemoteExecuteSQL(string ls_sql)
        {
            return RemoteExecuteSQL(ls_sql,DataBase);
        }

        public bool RemoteExecuteSQL(string ls_sql,string as_database)
        {
            return RemoteExecuteSQL(ls_sql,as_database,string.Empty);
        }

        public bool RemoteExecuteSQL(string ls_sql,string as_database,string ls_window_name)
        {
            return RemoteExecuteSQL(ls_sql,as_database,ls_window_name,"RemoteExecuteSQL");
        }

        public bool RemoteExecuteSQL(string ls_sql,string as_database,string ls_window_name,string as_type)
        {
            return RemoteExecuteSQL(ls_sql,as_database,ls_window_name,as_type,"NO");
        }

        /// <summary>
        /// Writes the arguments in this order: database, SQL, window name, transaction flag. Only
        /// the status is checked and no reply body is read. ExecuteProc and RemoteExecuteProc reuse
        /// this method and change only the method name sent as as_type.
        /// </summary>
        public bool RemoteExecuteSQL(string ls_sql,string as_database,string ls_window_name,string as_type,string as_trans)
        {
            WriteMethod(as_type);
            Writer.Write(as_database);
            Writer.Write(ls_sql);
            Writer.Write(ls_window_name);
            Writer.Write(as_trans);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return false;
            }
            status=0;
            return true;
        }
        #endregion


        #region ExecuteProc

        /// <summary>
        /// Same as RemoteExecuteSQL with flag "NO", except that the server receives the method name
        /// "ExecuteProc".
        /// </summary>
        public bool ExecuteProc(string ls_sql)
        {
            return ExecuteProc(ls_sql,DataBase);
        }

        public bool ExecuteProc(string ls_sql,string as_database)
        {
            return ExecuteProc(ls_sql,as_database,string.Empty);
        }

        public bool ExecuteProc(string ls_sql,string as_database,string window_name)
        {
            return RemoteExecuteSQL(ls_sql,as_database,window_name,"ExecuteProc");
        }
        #endregion


        #region - RemoteExecuteProc

        /// <summary>
        /// Same wire shape as ExecuteProc, but sends the method name "RemoteExecuteProc".
        /// </summary>
        public bool RemoteExecuteProc(string ls_sql)
        {
            return RemoteExecuteProc(ls_sql,DataBase);
        }
        public bool RemoteExecuteProc(string ls_sql,string as_database)
        {
            return RemoteExecuteProc(ls_sql,as_database,string.Empty);
        }
        public bool RemoteExecuteProc(string ls_sql,string as_database,string ls_window_name)
        {
            return RemoteExecuteSQL(ls_sql,as_database,ls_window_name,"RemoteExecuteProc");
        }
        #endregion


        #region - GetSQLResult

        public string GetSQLResult(string ls_sql)
        {
            return GetSQLResult(ls_sql,DataBase);
        }

        public string GetSQLResult(string as_sql,string as_database)
        {
            return GetSQLResult(as_sql,as_database,string.Empty);
        }

        public string GetSQLResult(string ls_sql,string as_database,string ls_window_name)
        {
            return GetSQLResult(ls_sql,as_database,ls_window_name,string.Empty);
        }
        /// <summary>
        /// Sends database, SQL, window name and quick-search text. A failed status returns
        /// string.Empty with status -1. A reply that is exactly "\n" is also turned into
        /// string.Empty, so status is the only way to tell a failure from an empty answer.
        /// </summary>
        public string GetSQLResult(string ls_sql,string as_database,string ls_window_name,string ls_QuickSearch)
        {
            string ls_result=string.Empty;
            
            WriteMethod("GetSQLResult");
            Writer.Write(as_database);
            Writer.Write(ls_sql);
            Writer.Write(ls_window_name);
            Writer.Write(ls_QuickSearch);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return string.Empty;
            }	
            status=0;
            ls_result=Reader.ReadString();
            ls_result=(ls_result=="\n")?string.Empty:ls_result;
            return ls_result;
        }
        #endregion


        #region - GetProcResult
        public string GetProcResult(string ls_sql)
        {
            return GetProcResult(ls_sql,string.Empty);
        }
        public string GetProcResult(string ls_sql,string ls_window_name)
        {
            return GetProcResult(ls_sql,ls_window_name,DataBase);
        }
        /// <summary>
        /// The argument order here is window name then database, unlike the other families. The
        /// database is still written before the SQL on the wire. A bare "\n" reply is returned as
        /// it is, with no mapping to empty.
        /// </summary>
        public string GetProcResult(string ls_sql,string ls_window_name,string as_database)
        {

            WriteMethod("GetProcResult");
            Writer.Write(as_database);
            Writer.Write(ls_sql);
            Writer.Write(ls_window_name);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return string.Empty;
            }
            status=0;
            string ls_result=Reader.ReadString();
            return ls_result;
        }
        #endregion


        #region - GetRemoteSQLResult
        public string GetRemoteSQLResult(string ls_sql)
        {
            return GetRemoteSQLResult(ls_sql,DataBase);
        }
        public string GetRemoteSQLResult(string as_sql,string as_database)
        {
            return GetRemoteSQLResult(as_sql,as_database,string.Empty);
        }
        public string GetRemoteSQLResult(string ls_sql,string as_database,string ls_window_name)
        {
            return GetRemoteSQLResult(ls_sql,as_database,ls_window_name,string.Empty);
        }
        /// <summary>
        /// Identical to GetSQLResult apart from the method name "GetRemoteSQLResult", including the
        /// mapping of "\n" to string.Empty.
        /// </summary>
        public string GetRemoteSQLResult(string ls_sql,string as_database,string ls_window_name,string ls_QuickSearch)
        {
            string ls_result=string.Empty;
            
            WriteMethod("GetRemoteSQLResult");
            Writer.Write(as_database);
            Writer.Write(ls_sql);
            Writer.Write(ls_window_name);
            Writer.Write(ls_QuickSearch);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return string.Empty;
            }	
            status=0;
            ls_result=Reader.ReadString();
            ls_result=(ls_result=="\n")?string.Empty:ls_result;
            return ls_result;
        }
        #endregion

    
    
        #region - ExecuteSQL

        public bool ExecuteSQL(string ls_sql)
        {
            return ExecuteSQL(ls_sql,DataBase);
        }

        public bool ExecuteSQL(string as_sql,string as_database)
        {
            return ExecuteSQL(as_sql,as_database,string.Empty);
        }

        public bool ExecuteSQL(string ls_sql,string as_database,string ls_window_name)
        {
            return ExecuteSQL(ls_sql,as_database,ls_window_name,"NO");
        }
        /// <summary>
        /// Unlike RemoteExecuteSQL, this leaves status untouched on both success and failure and
        /// just returns the status check result.
        /// </summary>
        public bool ExecuteSQL(string ls_sql,string as_database,string ls_window_name,string as_trans)
        {
            WriteMethod("ExecuteSQL");
            Writer.Write(as_database);
            Writer.Write(ls_sql);
            Writer.Write(ls_window_name);
            Writer.Write(as_trans);
            bool ret=CheckStatus(ref Errmsg);
            return ret;
        }
        #endregion

        #region - ExecuteSQLTransaction
        public bool ExecuteSQLTransaction(string ls_sql)
        {
            return ExecuteSQLTransaction(ls_sql,DataBase);
        }

        public bool ExecuteSQLTransaction(string as_sql,string as_database)
        {
            return ExecuteSQLTransaction(as_sql,as_database,string.Empty);
        }
        /// <summary>
        /// The only difference from ExecuteSQL is the transaction flag "YES" in place of "NO".
        /// </summary>
        public bool ExecuteSQLTransaction(string as_sql,string as_database,string as_window_name)
        {
            return ExecuteSQL(as_sql,as_database,as_window_name,"YES");
        }
        #endregion

        #region - CheckRemoteLogon

        /// <summary>
        /// When ls_Guid is empty, a new GUID is generated locally and both sent and kept in the
        /// caller's variable. On success the reply overwrites the three ref arguments in order:
        /// corp id, depart code, guid. On failure they keep their current values and status becomes
        /// -1. ls_DepartCode is only received, never sent.
        /// </summary>
        public bool RegisterCorpInfo(ref string ls_CorpID,ref string ls_DepartCode,ref string ls_Guid,string ls_CorpName,string ls_Server,string ls_ServerIP,string ls_Mac,string ls_ServiceMac,string ls_Program,int li_Port)
        {
            WriteMethod("RegisterCorpInfo");
            //ls_CorpID=企业ID
            Writer.Write(ls_CorpID);
            if(ls_Guid==string.Empty)
                ls_Guid=base_function.GenerateGUID();
            Writer.Write(ls_Guid);
            Writer.Write(ls_CorpName);
            Writer.Write(ls_Server);
            Writer.Write(ls_ServerIP);
            Writer.Write(ls_Mac);
            Writer.Write(ls_ServiceMac);
            Writer.Write(ls_Program);
            Writer.Write(li_Port);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return false;
            }
            ls_CorpID=Reader.ReadString();
            ls_DepartCode=Reader.ReadString();
            ls_Guid=Reader.ReadString();
            return true;
        }

        /// <summary>
        /// Saves into the current directory under the bare file name by cutting text up to each
        /// backslash in turn: "a\b\c.txt" loses "a\" and then "b\", leaving "c.txt". A name whose
        /// only backslash is at position 0 is left unchanged, because the loop runs only while a
        /// backslash appears after the first character.
        /// </summary>
        public bool GetFile(string FileName)
        {
            string fname=FileName;
            while(fname.IndexOf('\\')>0)
                fname=fname.Substring(fname.IndexOf('\\')+1,fname.Length-fname.IndexOf('\\')-1);
            return GetFile(FileName,fname);
        }
        /// <summary>
        /// A first request with offset 0 and length 0 asks for the total length. Each later request
        /// then asks for the chunk at pos, at most bufsize = 64*1024*32 = 2,097,152 bytes. A
        /// 5,000,000-byte file arrives as 2,097,152 + 2,097,152 + 805,696 bytes. Failures throw
        /// MassException instead of returning false.
        /// </summary>
        public bool GetFile(string RemoteFile,string SaveFile)
        {
            WriteMethod("GetFile");
            Writer.Write(RemoteFile);
            Writer.Write(0);
            Writer.Write(0);
            if(!CheckStatus(ref Errmsg))
                throw new MassException("文件下载失败(获取长度):"+Errmsg);
            int length=Reader.ReadInt32();
            int bufsize=64*1024*32;
            byte[] buffer=new byte[bufsize];
            FileStream _s=new FileStream(SaveFile,FileMode.Create);
            int pos=0;
            // Each pass adds exactly one full chunk, so pos reaches length exactly and never
            // passes it. A length of 0 skips the loop and leaves an empty file.
            while(pos!=length)
            {	
                int reallength;
                WriteMethod("GetFile");
                Writer.Write(RemoteFile);
                Writer.Write(pos);
                if(length-pos>bufsize)
                    reallength=bufsize;
                else
                    reallength=length-pos;
                Writer.Write(reallength);
                if(!CheckStatus(ref Errmsg))
                    throw new MassException("文件下载失败(获取内容):"+Errmsg);
                // The network may hand over a chunk in parts, so reading goes on until the whole chunk
                // is in; a closed connection (0 bytes) ends the download with an error.
                int lenget=0;
                while(lenget<reallength)
                {
                    int li_read=Reader.Read(buffer,lenget,reallength-lenget);
                    if(li_read<=0)
                        throw new MassException("文件下载失败(获取内容):连接已断开");
                    lenget=lenget+li_read;
                }
                pos=pos+lenget;
                // The chunk is written only after it has fully arrived, so the file grows in whole
                // chunks.
                _s.Write(buffer,0,lenget);
            }
            _s.Close();
            return true;
        }
	
		#endregion

        #region 头文件,服务器填充

        public string GetServerBillid(string ls_Corpid,string ls_bill_code)
        {
            return GetServerBillid(ls_Corpid,ls_bill_code,"");
        }
        public string GetServerBillid(string ls_Corpid,string ls_bill_code,string ls_code_title)
        {
            return GetServerBillid(ls_Corpid,ls_bill_code,ls_code_title,-1);
        }
        public string GetServerBillid(string ls_Corpid,string ls_bill_code,string ls_code_title,int li_bill_len)
        {
            return GetServerBillid(ls_Corpid,ls_bill_code,ls_code_title,li_bill_len,DataBase);
        }

        /// <summary>
        /// Shorter overloads default the code title to "", the length to -1 and the database to
        /// DataBase. A failed status returns string.Empty and sets status -1; success returns the
        /// reply without changing status.
        /// </summary>
        public string GetServerBillid(string ls_Corpid,string ls_bill_code,string ls_code_title,int li_bill_len,string as_database)
        {
            WriteMethod("GetServerBillid");
            Writer.Write(as_database);
            Writer.Write(ls_Corpid);
            Writer.Write(ls_bill_code);
            Writer.Write(ls_code_title);
            Writer.Write(li_bill_len);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return string.Empty;
            }
            string ls_billid=Reader.ReadString();
            return ls_billid;
        }
        #endregion


        /// <summary>
        /// Sends one item name and returns the server's reply text. A failed status returns
        /// string.Empty and sets status to -1.
        /// </summary>
        public string GetServiceProperty(string as_item)
        {
            WriteMethod("GetServiceProperty");
            Writer.Write(as_item);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return string.Empty;
            }
            string result=Reader.ReadString();
            return result;
        }

        #region 单据交换服务器所有单据
        public string JerryDataDownload(string ls_corpid,string ls_organ,string ls_posid,string ls_item,string ls_lastdate)
        {
            return JerryDataDownload(ls_corpid,ls_organ,ls_posid,ls_item,ls_lastdate,DataBase);
        }

        /// <summary>
        /// Writes database, corp id, organ, pos id, item and last date in that order, and returns
        /// the reply string unchanged. A failed status returns string.Empty and sets status -1.
        /// </summary>
        public string JerryDataDownload(string ls_corpid,string ls_organ,string ls_posid,string ls_item,string ls_lastdate,string as_database)
        {
            WriteMethod("JerryDataDownload");
            Writer.Write(as_database);
            Writer.Write(ls_corpid);
            Writer.Write(ls_organ);
            Writer.Write(ls_posid);
            Writer.Write(ls_item); 
            Writer.Write(ls_lastdate);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return string.Empty;
            }
            string result=Reader.ReadString();
            return result;
           
        }
        #endregion

        #region 取得供应商单品进价和日期格式
        public double uf_GetProviderPrice(string ls_coprid,string ls_contractid,string ls_provider,string ls_organ,string ls_code,DateTime ldt_startdate,DateTime ldt_enddate)
        {
            return uf_GetProviderPrice(ls_coprid,ls_contractid,ls_provider,ls_organ,ls_code,ldt_startdate,ldt_enddate,DataBase);
        }

        /// <summary>
        /// Both dates go as yyyy-MM-dd text. The reply is parsed with double.Parse under the
        /// current culture, so a non-numeric reply throws FormatException. A failed status returns
        /// 0 and sets status to -1.
        /// </summary>
        public double uf_GetProviderPrice(string ls_coprid,string ls_contractid,string ls_provider,string ls_organ,string ls_code,DateTime ldt_startdate,DateTime ldt_enddate,string as_database)
        {
            WriteMethod("GetProviderPrice");
            Writer.Write(as_database);
            Writer.Write(ls_coprid);
            Writer.Write(ls_contractid);
            Writer.Write(ls_provider);
            Writer.Write(ls_organ);
            Writer.Write(ls_code);
            Writer.Write(ldt_startdate.ToString("yyyy-MM-dd"));
            Writer.Write(ldt_enddate.ToString("yyyy-MM-dd"));
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return 0;
            }
            double alreadyqty=double.Parse(Reader.ReadString());
            return alreadyqty;
        }
        
        #endregion

        #region 取得客户单品价格

        /// <summary>
        /// 取得客户单品价格
        /// </summary>
        /// <param name="ls_coprid">企业代码</param>
        /// <param name="ls_client">客户编号</param>
        /// <param name="ls_organ">部门</param>
        /// <param name="ls_code">商品编号</param>
        public double uf_GetClientPrice(string ls_coprid,string ls_client,string ls_organ,string ls_code)
        {
            return uf_GetClientPrice(ls_coprid, ls_client, ls_organ, ls_code, DataBase);
        }

        /// <summary>
        /// Failure returns 0, the same value a real zero price gives, so status (-1) is what marks
        /// the failure. On success the parsed reply replaces the initial -1.
        /// </summary>
        public double uf_GetClientPrice(string ls_coprid,string ls_client,string ls_organ,string ls_code,string as_database)
        {
            double ld_result=-1;
            
            WriteMethod("GetClientPrice");
            Writer.Write(as_database);
            Writer.Write(ls_coprid);
            Writer.Write(ls_client);
            Writer.Write(ls_organ);
            Writer.Write(ls_code);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
            {
                status=-1;
                return 0;
            }	
            ld_result=double.Parse(Reader.ReadString());
            return ld_result;
        }
        #endregion

        #region 打印处理

        public bool PrintBill(string ls_window_name,string ls_tbname,string ls_dataobjects,string ls_billid)
        {
            return PrintBill(ls_window_name,ls_tbname,ls_dataobjects,"",ls_billid);
        }
        public bool PrintBill(string ls_window_name,string ls_tbname,string ls_dataobjects,string ls_corpid,string ls_billid)
        {
            return PrintBill(ls_window_name,ls_tbname,ls_dataobjects,ls_corpid,ls_billid,DataBase);
        }

        /// <summary>
        /// The bill id becomes RepoPrint\&lt;id&gt;.psr, relative to the current directory. Ids
        /// that resolve outside RepoPrint are rejected: "..\x" gives RepoPrint\..\x.psr, which sits
        /// in the parent folder. The folder is created before the check because the check resolves
        /// full paths. Only after both checks, and only when status is 0, is the request sent, and
        /// its reply body is stored as that file.
        /// </summary>
        public bool PrintBill(string ls_window_name,string ls_tbname,string ls_dataobjects,string ls_corpid,string ls_billid,string as_database)
        {
            string targetfile="RepoPrint\\"+ls_billid+".psr";
            if(!Directory.Exists("RepoPrint")) Directory.CreateDirectory("RepoPrint");
            if(!IsInsideFolder(targetfile,"RepoPrint"))
            {
                Errmsg = "单据号无效！";
                return false;
            }
            if (status != 0)
			{
				Errmsg = "无法连接到网络服务器！";
				return false;
			}				
			WriteMethod("PrintBill");
			Writer.Write(as_database);
			Writer.Write(ls_corpid);
            Writer.Write(ls_window_name);
            Writer.Write(ls_tbname);
            Writer.Write(ls_dataobjects);
            Writer.Write(ls_billid);
			bool ret=CheckStatus(ref Errmsg);
			if (!ret)
			{
				status = -1;
				return false;
			}
            Reader.ReadFile(targetfile);
			return true;
        }

        /// <summary>
        /// Full paths are compared case-insensitively. One separator is added after trimming so
        /// that a sibling such as RepoPrint2 does not pass as inside RepoPrint.
        /// </summary>
        private static bool IsInsideFolder(string as_file,string as_folder)
        {
            string ls_folder=Path.GetFullPath(as_folder).TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar)+Path.DirectorySeparatorChar;
            string ls_file=Path.GetFullPath(as_file);
            return ls_file.StartsWith(ls_folder,StringComparison.OrdinalIgnoreCase);
        }
        #endregion


        public string GetModule(string shop,string CorpID)
        {
            string result=string.Empty;
            string ls_parameter="GetModule";
            ls_parameter+=";window_name;quick";
            return result;
        }


        /// <summary>
        /// Sends the Corpid field as the company id, followed by organ, code and password.
        /// Exceptions from the status check or from reading the reply are caught into Errmsg with
        /// status -1. The writes before the try are not covered, so their exceptions propagate. A
        /// successful reply sets status to 0.
        /// </summary>
        public string CheckLogin(string ls_corpid,string as_organ,string as_code,string as_password)
         {
            string ls_result=string.Empty;
            WriteMethod("CheckLogin");
            Writer.Write(this.Corpid);
            Writer.Write(as_organ);
            Writer.Write(as_code);
            Writer.Write(as_password);
            try
            {
                if(!CheckStatus(ref Errmsg))
                {
                    status=-1;
                    return string.Empty;
                }
                ls_result=Reader.ReadString();
            }
            catch(Exception e)
            {
                status=-1;
                Errmsg=e.Message;
                return string.Empty;
            }
            status=0;
            return ls_result;
        }

        /// <summary>
        /// Defaults to NoName.ApplicationPath + "\" + NoName.ModuleFileName + ".exe".
        /// </summary>
        public bool GetUpdatePackage()
        {
            return GetUpdatePackage(NoName.ApplicationPath+"\\"+NoName.ModuleFileName+".exe");
                
        }
        /// <summary>
        /// The package path is the program's zgFile path + "Update\" + Name + ".zip". If that file
        /// already exists, this returns true without contacting the server.
        /// </summary>
        public bool GetUpdatePackage(string ls_Program_File)
        {
            zgFile zgfileinfo= base_function.GetFileInfo(ls_Program_File);
            string TargetFile=zgfileinfo.path+"Update\\"+zgfileinfo.Name+".zip";
            if (File.Exists(TargetFile))
                return true;
            else
                return GetUpdatePackage(ls_Program_File,TargetFile);
        }
        /// <summary>
        /// Takes the local version and the modification time, formatted yyyy-MM-dd HH:mm:ss, from
        /// the program's file info.
        /// </summary>
        public bool GetUpdatePackage(string ls_Program_File,string ls_SaveFile)
        {
            zgFile zgfileinfo= base_function.GetFileInfo(ls_Program_File);
            return GetUpdatePackage(ls_Program_File,zgfileinfo.Version,zgfileinfo.moditime.ToString("yyyy-MM-dd HH:mm:ss"),ls_SaveFile);

        }

        /// <summary>
        /// The program argument is replaced by its zgFile Name, and the folder for TargetFile is
        /// created if missing. The request text has the form
        /// "Program=&lt;name&gt;&amp;LocalVersion=&lt;version&gt;&amp;Moditime=&lt;time&gt;" and is
        /// sent after Corpid, but only while status is 0. On success any existing TargetFile is
        /// deleted before the reply is written to it.
        /// </summary>
        public bool GetUpdatePackage(string ls_Program_File,string LocalVersion,string LocalModitime,string TargetFile)
        {


            zgFile zgfileinfo=base_function.GetFileInfo(ls_Program_File);
            if(zgfileinfo.Name!=ls_Program_File)
                ls_Program_File=zgfileinfo.Name;
            zgfileinfo=base_function.GetFileInfo(TargetFile);
            if(!Directory.Exists(zgfileinfo.path)) //临时文件目录
                Directory.CreateDirectory(zgfileinfo.path);
            string ls_parameter;
            ls_parameter="Program="+ls_Program_File+"&LocalVersion="+LocalVersion+"&Moditime="+LocalModitime;
            if (status != 0)
            {
                Errmsg = "无法连接到网络服务器！";
                return false;
            }				
            WriteMethod("GetUpdatePackage");
            Writer.Write(Corpid);
            Writer.Write(ls_parameter);
            bool ret = CheckStatus(ref Errmsg);
            if (!ret)
            {
                status = -1;
                return false;
            }

            status=0;
            if (File.Exists(TargetFile)) File.Delete(TargetFile);
            // The server's reply is the package, stored as TargetFile.
            Reader.ReadFile(TargetFile);
            return true;
        }

        /// <summary>
        /// Only the exact reply "true" counts as existing. A failed check returns false and leaves
        /// status alone.
        /// </summary>
        public bool ServerFileExists(string FileName)
        {
            WriteMethod("ServerFileExists");
            Writer.Write(FileName);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) return false;
            string result=Reader.ReadString();
            return result=="true";
        }




        /// <summary>
        /// Failure here throws an Exception carrying Errmsg instead of returning false. On success
        /// the server replies with the name of a file on its side, which ReadFileTemp then copies
        /// into TmpFile.
        /// </summary>
        public bool GetSmartDataChange(string ShopCode,string ls_lastdate,string TmpFile)
        {
            //1.向服务器发送数据下载请求
            WriteMethod("GetSmartDataChange");
            Writer.Write(ShopCode);
            Writer.Write(ls_lastdate);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret)
                throw new Exception(Errmsg);
            string serverfile=Reader.ReadString();// 2.获取服务器端更新包文件名
            ReadFileTemp(serverfile,TmpFile);//3. 获取文件
            return true;
        }

        /// <summary>
        /// Sends a remote file name and an item name and returns the reply text. A failed status
        /// returns string.Empty and sets status -1.
        /// </summary>
        public string GetServerFileInfo(string RemoteFile,string as_item)
        {
            WriteMethod("GetServerFileInfo");
            Writer.Write(RemoteFile);
            Writer.Write(as_item);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return string.Empty;
            }
            string result=Reader.ReadString();
            return result;
        }

        /// <summary>
        /// Sends the Corpid field and the program name, and returns the reply text or string.Empty
        /// on failure, with status -1.
        /// </summary>
        public string GetUpgradeFileList(string as_program)
        {
            WriteMethod("GetUpgradeFileList");
            Writer.Write(this.Corpid);
            Writer.Write(as_program);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return string.Empty;
            }
            string result=Reader.ReadString();
            return result;
        }

        /// <summary>
        /// Only the status is checked: failure sets status -1 and returns false, while success
        /// returns true and leaves status as it was.
        /// </summary>
        public bool UpdataToServer(string as_sql)
        {
            WriteMethod("UpdataToServer");
            Writer.Write(as_sql);

            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return false;
            }
            return true;
        }



        /// <summary>
        /// Sends only the bill id. Failure sets status -1; success leaves status unchanged.
        /// </summary>
        public bool DataExchangeProcess(string ls_billid)
        {
            WriteMethod("DataExchangeProcess");
            Writer.Write(ls_billid);//单号
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return false;
            }
            return true;
        }

        public bool ServerDbTableExists(string as_tbname)
        {
            return ServerDbTableExists(as_tbname,DataBase);
        }
        /// <summary>
        /// The database name is written before the table name. Line breaks are removed from the
        /// reply, and only an exact "YES" counts as existing.
        /// </summary>
        public bool ServerDbTableExists(string as_tbname,string as_dbname)
        {
            WriteMethod("ServerDbTableExists");
            Writer.Write(as_dbname);
            Writer.Write(as_tbname);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return false;
            }
            string result=Reader.ReadString().Replace("\r\n","").Replace("\n","");
            return result=="YES";
        }


        /// <summary>
        /// After line breaks are removed, the reply must equal one fixed status text for the result
        /// to be true. Any other reply returns false without touching status.
        /// </summary>
        public bool GetJerryStatus(string ls_cmd)
        {
            WriteMethod("GetJerryStatus");
            Writer.Write(ls_cmd);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return false;
            }
            
            string result=Reader.ReadString().Replace("\r\n","").Replace("\n","");
            if(result!="正常")
                return false;
            return true;
        }


        /// <summary>
        /// A first request with mode 0 fetches the length. Each later request uses mode 1 with pos
        /// and a chunk size of at most 1,048,576 bytes, so 2,500,000 bytes arrive as 1,048,576 +
        /// 1,048,576 + 402,848. ReadStatus stands in for CheckStatus here, so failure handling is
        /// left to the base class.
        /// </summary>
        public void ReadFileTemp(string serverfilename,string savefilename)
        {
            WriteMethod("ReadFileTemp");
            Writer.Write(serverfilename);
            Writer.Write(0); 
            ReadStatus();
            int len=Reader.ReadInt32();
            int bufsize=1024*1024;
            byte[] buffer=new byte[bufsize];
            FileStream _s=File.Open(savefilename,FileMode.Create);
            int pos=0;
            while(pos<len)
            {	
                int reallength;
                WriteMethod("ReadFileTemp");
                Writer.Write(serverfilename);
                Writer.Write(1);
                Writer.Write(pos);
                if(len-pos>bufsize)
                    reallength=bufsize;
                else
                    reallength=len-pos;
                Writer.Write(reallength);
                ReadStatus();
                buffer=Reader.ReadBytes();
                pos=pos+reallength;
                // pos advances by the requested size and that many bytes are written from the
                // array that Reader returns.
                _s.Write(buffer,0,reallength);
            }
            _s.Close();
        }


        public void GetRemoteFile(string SaveFile)
        {

        }

        /// <summary>
        /// 将指定的SQL语句执行结果，按SetDataInfo中的目标数据表格式生成ASCII文件，供同步程序使用
        /// </summary>
        /// <param name="ls_sql">数据查询语句</param>
        /// <param name="DBMS">数据库类型</param>
        /// <param name="ls_table">插入表</param>
        /// <param name="as_keys">主键</param>
        public string SQLToDeleteAndInsertIntoTable(string ls_sql,string DBMS,string ls_table,string as_keys)
        {
            // Same request as SQLToInsertIntoTable; only the type string sent after the method
            // name differs.
            return SQLToInsertIntoTable(ls_sql,DBMS,ls_table,as_keys,"SQLToDeleteAndInsertIntoTable");
        }

        public string SQLToInsertIntoTable(string ls_sql,string DBMS,string ls_table,string as_keys)
        {
            return SQLToInsertIntoTable(ls_sql,DBMS,ls_table,as_keys,"SQLToInsertIntoTable");
        }
        /// <summary>
        /// The method name on the wire is always "SQLToInsertIntoTable", and as_type carries which
        /// variant the server should build. The reply is a file name that the server produced. A
        /// failed status returns string.Empty and sets status -1.
        /// </summary>
        public string SQLToInsertIntoTable(string ls_sql,string DBMS,string ls_table,string as_keys,string as_type)
        {
            WriteMethod("SQLToInsertIntoTable");
            Writer.Write(as_type);
            Writer.Write(ls_sql);
            Writer.Write(DBMS);
            Writer.Write(ls_table);
            Writer.Write(as_keys);
            bool ret=CheckStatus(ref Errmsg);
            if(!ret) 
            {
                status=-1;
                return string.Empty;
            }
            string filename=Reader.ReadString();
            return filename;
        }

        public string SQLCreateTableSyntax(string ls_sql,string DBMS,string ls_table)
        {
            return string.Empty;
        }
		
		#endregion

	#endregion
    }
	#endregion
}
