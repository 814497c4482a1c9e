/*
 * Gathers static helpers for a Windows Forms client: Win32 imports for ARP lookup, synthetic
 * keystrokes, INI access and setting the clock, a native MD5 export, input checks, bill-number
 * increments, connection-string assembly from an INI section, SQL filter injection, file and
 * network utilities, and barcode check digits. The methods share no state. Connection strings flow
 * from GenarateOdbcConnectionString or GenarateConnectionString through the INI-reading overload
 * to the ODBC or OLE DB builder, and gf_add_where and gf_add_where_union call each other for
 * unions. Many helpers catch exceptions and return false or an empty string, so callers must check
 * results.
 */
using System;
using System.Runtime.InteropServices;//此为导入dll所需的命名空间
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;

namespace Jalmevik.Forest
{
    /// <summary>
    ///  通用基础函数。
    /// </summary>
    public class base_function
    {
        #region 获得mac地址
        /// <summary>
        /// Win32 ARP lookup used by GetMac(string): dest is an IPv4 address as produced by
        /// inet_addr, host 0 lets the system pick the source interface, mac receives the hardware
        /// address, and length carries the buffer size in and the byte count out; a return of 0
        /// means success.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        /// <summary>
        /// 该方法可依据IP地址以获得这台计算机的Mac地址，特别适用于Internet间的联机。
        /// 该方法传回计算机名称与Mac地址的字典，可以此Mac地址（字符串）做为Proxy Server
        /// 的连机管制。
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="host"></param>
        /// <param name="mac"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static extern int SendARP(Int32 dest, Int32 host, Byte[] mac, ref Int32 length);

        /// <summary>
        /// Turns dotted IPv4 text into the network-byte-order Int32 that SendARP expects as its
        /// dest argument.
        /// </summary>
        [DllImport("Ws2_32.dll")]
        public static extern Int32 inet_addr(string ip);

        #endregion
        #region 导入win32 API
        /// <summary>
        /// Injects a synthetic key event into the input stream; KeyPress pairs each press (flags 0)
        /// with a release (flags 2) so no key is left held down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void keybd_event(
            uint bVk, //虚拟键值
            uint bScan,// 一般为0
            uint dwFlags, //这里是整数类型 0 为按下，2为释放
            uint dwExtraInfo // 这里是整数类型 一般情况下设成为 0
        );
        #endregion

        #region md5
        /// <summary>
        /// C++ MD5加密函数导入
        /// </summary>
        /// <param name="source"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        [DllImport("zgcrypt.dll", CharSet = CharSet.Ansi)]
        public static extern int md5(StringBuilder source, StringBuilder output);
        #endregion


        #region 配置文件读写
        /// <summary>
        /// Copies at most nSize-1 characters of the value into lpReturnedString and returns how
        /// many it copied, which ProFileString uses to decide whether anything was found.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        /// <summary>
        /// Writes or creates a key in an INI section, creating the section if needed; its boolean
        /// result is passed straight back by SetProFileString.
        /// </summary>
        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);


        /// <summary>
        /// Same lookup with an empty default, so a missing key comes back as string.Empty.
        /// </summary>
        public static string ProFileString(string filename, string section, string key)
        {
            return ProFileString(filename, section, key, string.Empty);
        }

        /// <summary>
        /// 从INI文件中读取一字符串
        /// </summary>
        /// <param name="section">段落(如[TypeName])</param>
        /// <param name="key">键</param>
        /// <param name="sDefault">无数值时默认值</param>
        /// <param name="filename">INI文件名</param>
        /// <returns>返回读到的字符串</returns>
        public static string ProFileString(string filename, string section, string key, string sDefault)
        {
            // Values longer than 255 characters come back cut off, since the API copies at most
            // MAX_LENGTH-1 characters plus a terminator.
            int MAX_LENGTH = 256;
            StringBuilder temp = new StringBuilder(MAX_LENGTH);
            string val = string.Empty;
            // A zero count means nothing was copied (key absent with an empty default, or an empty
            // value) and val stays string.Empty; when the key is missing but sDefault is
            // non-empty, the API copies sDefault and that is returned.
            if (GetPrivateProfileString(section, key, sDefault, temp, MAX_LENGTH, filename) != 0)
            {
                val = temp.ToString();
            }
            return val;

        }

        /// <summary>
        /// 写一字符串到Ini文件中(用于写时间等)
        /// </summary>
        /// <param name="section">INI文件中的段落名称</param>
        /// <param name="key">INI文件中的关键字</param>
        /// <param name="sValue">INI文件中关键字的名称</param>
        public static bool SetProFileString(string filename, string section, string key, string sValue)
        {
            // The API takes section, key and value first and the file last, the reverse of this
            // wrapper's parameter order.
            return WritePrivateProfileString(section, key, sValue, filename);
        }
        #endregion

        #region 按键
        /// <summary>
        /// 模拟按键
        /// </summary>
        /// <param name="key">键的文字描述</param>
        public static void KeyPress(string key)
        {
            // Key names match case-insensitively, so "TAB" works; any other name falls through the
            // switch and sends nothing.
            switch (key.ToLower())
            {
                case "tab":
                    keybd_event(9, 0, 0, 0);   //Tab键被压下。
                    keybd_event(9, 0, 2, 0);        //Tab键被释放。
                    break;
                case "shift+tab":
                    // Shift (virtual key 16) goes down before the Tab stroke and comes up after
                    // it, so the system sees Shift held while Tab is pressed.
                    keybd_event(16, 0, 0, 0);
                    keybd_event(9, 0, 0, 0);
                    keybd_event(9, 0, 2, 0);        //Tab键被释放。
                    keybd_event(16, 0, 2, 0);
                    break;
                case "down":
                    keybd_event(40, 0, 0, 0);   //向下箭头键被压下。
                    keybd_event(40, 0, 2, 0);        //向下箭头键被释放。
                    break;
            }
        }
        #endregion

        /// <summary>
        /// md5 加密
        /// </summary>
        /// <param name="as_source">要进行md5加密的文本-可以为汉字等任何文本</param>
        /// <returns></returns>
        public static string ComputeMd5Hex(string as_source)
        {
            // The native export takes its text as ANSI (CharSet.Ansi), so the digest is computed
            // over the ANSI byte form of as_source.
            StringBuilder WSource = new StringBuilder();
            WSource.Append(as_source);
            // Capacity 33 leaves room for 32 hex characters plus the native terminator.
            StringBuilder Woutput = new StringBuilder(33);
            md5(WSource, Woutput);
            // Relies on the native call writing at least 32 characters; a shorter output makes
            // Substring throw ArgumentOutOfRangeException.
            return Woutput.ToString().Substring(0, 32);
        }

        #region 设置系统日期时间
        /// <summary>
        /// Sets the local clock from a SYSTEMTIME; it returns false when the process lacks the
        /// right to change the time, and SetDateTime hands that result back.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetLocalTime(out SYSTEMTIME lpSystemTime);
        /// <summary>
        /// Field order and ushort widths mirror the Win32 SYSTEMTIME layout; reordering them would
        /// shift every value the API reads.
        /// </summary>
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }
        /// <summary>
        /// 设定系统时间
        /// </summary>
        /// <param name="dt">日期时间</param>
        /// <returns></returns>
        public static bool SetDateTime(DateTime dt)
        {
            SYSTEMTIME st = new SYSTEMTIME();
            st.wYear = Convert.ToUInt16(dt.Year);
            st.wMonth = Convert.ToUInt16(dt.Month);
            st.wDay = Convert.ToUInt16(dt.Day);
            // DayOfWeek converts as Sunday = 0 through Saturday = 6, the same numbering SYSTEMTIME
            // uses.
            st.wDayOfWeek = Convert.ToUInt16(dt.DayOfWeek);
            st.wHour = Convert.ToUInt16(dt.Hour);
            st.wMinute = Convert.ToUInt16(dt.Minute);
            st.wSecond = Convert.ToUInt16(dt.Second);
            st.wMilliseconds = Convert.ToUInt16(dt.Millisecond);
            // A marshalling failure or missing entry point becomes false instead of an exception.
            try
            {
                return SetLocalTime(out st);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 设定系统时间
        /// </summary>
        /// <param name="as_date">可以是任意日期格式</param>
        /// <returns></returns>
        public static bool SetDateTime(string as_date)
        {
            // Dots become hyphens so "2010.09.20 08:00" parses; unlike SetDate and SetTime, text
            // that still cannot parse throws FormatException out of this overload.
            DateTime w_date = DateTime.Parse(as_date.Replace('.', '-'));
            return SetDateTime(w_date);
        }
        /// <summary>
        /// 设定系统日期
        /// </summary>
        /// <param name="ad_date">日期文本:可以是2010-09-20或2010.09-20</param>
        /// <returns></returns>
        public static bool SetDate(string ad_date)
        {
            string as_date = string.Empty;
            try
            {
                // Only the date part of ad_date is kept and the current time of day is appended,
                // so the clock's time is preserved: "2010.09.20" at 14:05:30 becomes "2010-09-20
                // 14:05:30".
                as_date = DateTime.Parse(ad_date.Replace('.', '-')).ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss");
                return SetDateTime(as_date);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 设定系统时间
        /// </summary>
        /// <param name="as_time">如22:15:20</param>
        /// <returns></returns>
        public static bool SetTime(string as_time)
        {
            string as_date = string.Empty;
            try
            {
                // Today's date is prefixed, so "22:15:20" becomes today's date at 22:15:20.
                as_date = DateTime.Now.ToString("yyyy-MM-dd") + " " + as_time;
                // Parsing here first sends a malformed time into the catch below, which returns
                // false; SetDateTime(string) then parses the same text again.
                DateTime w_date = DateTime.Parse(as_date);
                return SetDateTime(as_date);
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region 字符串验证
        /// <summary>
        /// 验证 是否为数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNumber(string str)
        {
            double dis = 0;
            // Commas are refused up front because Double.Parse under the current culture accepts
            // thousands separators such as "1,000".
            if (str.IndexOf(",") >= 0) return false;
            try
            {
                // Double.Parse also accepts surrounding spaces, a sign and exponent form, so "
                // -1e3 " counts as a number, while an empty string fails; a null str throws from
                // IndexOf before the try.
                dis = Double.Parse(str);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 验证 是否为日期时间类型 2010-02-01 or 2010.02.01 都可以
        /// 但是不能有别的分隔符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsDateTime(string str)
        {
            // Only dots are mapped to hyphens; everything else is left to culture-dependent
            // DateTime.Parse, and any exception means false.
            str = str.Replace(".", "-");
            try
            {
                DateTime dt = DateTime.Parse(str);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 验证是否为邮箱地址
        /// 返回值：成功返回ture，失败返回falae
        /// </summary>
        /// <param name="ls_email">须验证的邮箱地址</param>
        public static bool IsEmailAddress(string ls_email)
        {
            string emailString = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(emailString);
            return re.IsMatch(ls_email);

        }

        /// <summary>
        /// 检查手机号
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsMobilePhone(string input)
        {
            // Exactly eleven digits with a leading 1: "13800000000" passes, while "+8613800000000"
            // or a number with spaces fails.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^1\\d{10}$");
            return regex.IsMatch(input);
        }
        /// <summary>
        /// 验证IP地址是否合法
        /// 返回值：成功返回ture，失败返回falae
        /// </summary>
        /// <param name="ls_ip">须验证的IP地址</param>
        public static bool IsIpAddress(string ls_ip)
        {
            // Exactly four dot-separated parts are required, so "1.2.3" and "1.2.3.4.5" fail
            // before any parsing.
            string[] split_ip = ls_ip.Split('.');
            if (split_ip.Length != 4)
                return false;
            foreach (string ip in split_ip)
            {
                try
                {
                    // int.Parse allows leading zeros, so "010" counts as 10; empty or non-numeric
                    // parts throw and give false.
                    int value = int.Parse(ip);
                    if (value > 255 || value < 0)
                        return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
        /// <summary>
        /// 获得下一个单据编号 2010-09-30 解决重号问题
        /// </summary>
        /// <param name="billid">单据编号</param>
        /// <returns></returns>
        public static string GetNextBillid(string billid)
        {
            // li_pos ends just after the last non-digit, so the text from there on is the numeric
            // tail. An id whose last character is not a digit leaves an empty tail, and int.Parse
            // then throws.
            int li_pos = 0;  //标识P位置
            int li_newid = 0;  //新
            string ls_idx = string.Empty;
            //1.找回P字符
            for (int i = 0; i < billid.Length; i++)
            {
                // Each single character is tested with IsNumber, so letters, hyphens and other
                // symbols all count as non-digits.
                if (!base_function.IsNumber(billid.Substring(i, 1)))
                {
                    li_pos = i + 1;
                }
            }

            //2.截断整数部分+1
            li_newid = int.Parse(billid.Substring(li_pos)) + 1;
            //3.截断长度
            ls_idx = "0000000000" + li_newid.ToString();
            // The padded number is cut back to the tail's original width, so the id keeps its
            // length. For example, "P0009" gives li_pos 1, then 9 + 1 = 10, then "P0010". When the
            // increment adds a digit, only the low digits remain: "P9999" gives "P0000".
            ls_idx = ls_idx.Substring(ls_idx.Length - (billid.Length - li_pos));
            // With no prefix (li_pos 0) the whole id is numeric and is replaced by the padded
            // number alone.
            if (li_pos > 0)
            {
                billid = billid.Substring(0, li_pos) + ls_idx; //带P则采用前部加数字
            }
            else
            {
                billid = ls_idx;
            }
            return billid;
        }

        /// <summary>
        /// 判定ip地址是否可以ping通
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static bool ping(string ip)
        {

            // Sends one ICMP echo per call, with a 1000 ms wait for the reply.
            System.Net.NetworkInformation.Ping objPingSender = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingOptions objPinOptions = new System.Net.NetworkInformation.PingOptions();
            // The echo may not be fragmented, so a payload larger than the path allows is reported
            // as a failure status rather than split.
            objPinOptions.DontFragment = true;
            string objPingData = "Test Data!";
            // The payload is the fixed text's ASCII bytes.
            byte[] objPingDataBuffer = System.Text.Encoding.ASCII.GetBytes(objPingData);//使用ASCI编码将objPingData转化为字节数组
            int intPingTimeOut = 1000;         //超时
            System.Net.NetworkInformation.PingReply objPingReply = null;
            try
            {
                // Send throws for unresolvable names or invalid arguments, and those count as
                // unreachable; a timeout comes back as a reply with a TimedOut status instead of
                // an exception.
                objPingReply = objPingSender.Send(ip, intPingTimeOut, objPingDataBuffer, objPinOptions);
            }
            catch
            {
                return false;
            }
            // Any status other than Success, including TimedOut, gives false.
            if (objPingReply.Status == System.Net.NetworkInformation.IPStatus.Success)
                return true;
            else
                return false;

        }

        /// <summary>
        /// 拼装连接字符串
        /// 从默认数据库文件读取
        /// </summary>
        /// <returns></returns>
        public static string GenarateOdbcConnectionString()
        {
            // The INI lives in NoName.ApplicationPath, named after NoName.ModuleFileName with
            // ".ini"; section "Main" is read and the ODBC type is forced, overriding the file's
            // ConnectionType key.
            string iniFile = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            return GenarateConnectionString(iniFile, "Main", "ODBC");
        }

        /// <summary>
        /// 拼装连接字符串
        /// 从默认数据库文件读取
        /// </summary>
        /// <returns></returns>
        public static string GenarateConnectionString()
        {
            // Same INI location as the ODBC variant, but the connection type comes from the file's
            // ConnectionType key.
            string iniFile = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            return GenarateConnectionString(iniFile);
        }
        /// <summary>
        /// 拼装连接字符串
        /// </summary>
        /// <param name="iniFile">数据配置文件ini</param>
        /// <returns></returns>
        public static string GenarateConnectionString(string iniFile)
        {
            // The section defaults to "Main".
            return GenarateConnectionString(iniFile, "Main");
        }
        /// <summary>
        /// 拼装连接字符串
        /// </summary>
        /// <param name="iniFile">数据配置文件ini</param>
        /// <param name="setion">ini文件的标识段X</param>
        /// <returns></returns>
        public static string GenarateConnectionString(string iniFile, string setion)
        {
            // An empty type means the INI's ConnectionType key decides.
            return GenarateConnectionString(iniFile, setion, "");
        }
        /// <summary>
        /// 拼装连接字符串
        /// </summary>
        /// <param name="iniFile">数据配置文件ini</param>
        /// <param name="setion">ini文件的标识段X</param>
        /// <param name="as_ConnectionType">指定连接类型-特殊情况下优先指定</param>
        /// <returns></returns>
        /// 
        public static string GenarateConnectionString(string iniFile, string setion, string as_ConnectionType)
        {
            // OptionCarry reads the INI; the third GetString argument is the value used when the
            // key is missing.
            OptionCarry opt = new OptionCarry(iniFile);
            string DBMS = opt.GetString(setion, "DBMS");// "MSS";
            // "Server" takes precedence; when it is absent, the "ServerName" key is read instead.
            string ServerName = opt.GetString(setion, "Server", opt.GetString(setion, "ServerName"));
            string Database = opt.GetString(setion, "Database", "wumis");
            string Logid = opt.GetString(setion, "LogID", "sa");
            string LogPass = opt.GetString(setion, "LogPass", "<db-password>");
            string DBParm = opt.GetString(setion, "DBParm");
            string ServerIP = opt.GetString(setion, "ServerIP");
            string ServerPort = opt.GetString(setion, "ServerPort");
            string ConnectionType = opt.GetString(setion, "ConnectionType", "OLEDB");//ODBC或OLEDB，默认OLEDB
            // A non-empty caller type overrides the INI; GenarateOdbcConnectionString uses this to
            // force "ODBC".
            if (as_ConnectionType != string.Empty)
                ConnectionType = as_ConnectionType;

            // Only "OLEDB", in any case, selects the OLE DB builder; every other value, including
            // "ODBC" or an unknown word, falls through to the ODBC-style builder.
            switch (ConnectionType.ToUpper())
            {
                case "OLEDB":
                    return GenarateOleDbConnectionString(DBMS, ServerName, Database, Logid, LogPass, DBParm, ServerIP, ServerPort);
            }
            return GenarateConnectionString(DBMS, ServerName, Database, Logid, LogPass, DBParm, ServerIP, ServerPort);
        }

        /// <summary>
        /// 拼装连接字符串
        /// </summary>
        /// <param name="DBMS">数据库品牌：MSS,SYC,ASE,ASA</param>
        /// <param name="ServerName">服务器登记名称</param>
        /// <param name="Database">应用数据库名称</param>
        /// <param name="Logid">登记用户名</param>
        /// <param name="LogPass">登记密码</param>
        /// <param name="DBParm">链接参数</param>
        /// <returns></returns>
        public static string GenarateConnectionString(string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm)
        {
            // ServerIP and ServerPort default to empty. Only the "ASA" branch uses them, so its
            // LINKS clause then carries an empty host and port.
            return GenarateConnectionString(DBMS, ServerName, Database, Logid, LogPass, DBParm, "", "");
        }
        /// <summary>
        /// 拼装连接字符串
        /// </summary>
        /// <param name="DBMS">数据库品牌：MSS,SYC,ASE,ASA</param>
        /// <param name="ServerName">服务器登记名称</param>
        /// <param name="Database">应用数据库名称</param>
        /// <param name="Logid">登记用户名</param>
        /// <param name="LogPass">登记密码</param>
        /// <param name="DBParm">链接参数</param>
        /// <param name="ServerIP">服务器IP</param>
        /// <param name="ServerPort">服务器端口</param>
        /// <returns></returns>
        /// 
        public static string GenarateConnectionString(string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm, string ServerIP, string ServerPort)
        {
            // An empty DBMS gives an empty string; a DBMS of one or two characters would throw in
            // the next Substring.
            if (DBMS == string.Empty) return string.Empty;
            string ls_connect = string.Empty;
            // Only the first three letters choose the driver, so "mssql", "MSS2008" and "ODBC" map
            // to MSS, MSS and ODB; an unmatched prefix returns string.Empty.
            string ls_odbc = DBMS.Substring(0, 3).ToUpper();
            switch (ls_odbc)
            {
                case "SYC":
                    ls_connect = "Driver={Sybase System 11};"
                    + "Srvr=" + ServerName + ";"
                    + "database=" + Database + ";"
                    + "uid=" + Logid + ";"
                    + "pwd=" + LogPass;
                    break;
                case "MSS":
                    ls_connect = "Driver={SQL Server};"
                    + "Server=" + ServerName + ";Database=" + Database + ";Uid=" + Logid + ";Pwd=" + LogPass;
                    break;
                case "ASE":
                    ls_connect = "Driver={SYBASE ASE ODBC Driver};"
                    + "NA=" + ServerName + ";Db=" + Database + ";Uid=" + Logid + ";Pwd=" + LogPass;
                    break;
                case "ASA":
                    ls_connect = "Driver={SQL Anywhere 11};"
                    + "ENG=" + ServerName + ";"
                    + "DBN=" + Database + ";"
                    + "LINKS=tcpip(host=" + ServerIP + ";port=" + ServerPort + ");"
                    + "Uid=" + Logid + ";"
                    + "Pwd=" + LogPass + ";log=";
                    break;
                // "ODB" uses ServerName as a DSN and leaves out the database name.
                case "ODB":
                    ls_connect = "DSN=" + ServerName + ";Uid=" + Logid + ";Pwd=" + LogPass
                       ;
                    break;
            }
            return ls_connect;
        }
        /// <summary>
        /// 拼装基础OLEDB格式连接字符串
        /// </summary>
        /// <param name="DBMS">数据库品牌：MSS,SYC,ASE,ASA</param>
        /// <param name="ServerName">服务器登记名称</param>
        /// <param name="Database">应用数据库名称</param>
        /// <param name="Logid">登记用户名</param>
        /// <param name="LogPass">登记密码</param>
        /// <param name="DBParm">链接参数</param>
        /// <param name="ServerIP">服务器IP</param>
        /// <param name="ServerPort">服务器端口</param>
        /// <returns></returns>
        /// 
        public static string GenarateOleDbConnectionString(string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm, string ServerIP, string ServerPort)
        {
            if (DBMS == string.Empty) return string.Empty;
            string ls_connect = string.Empty;
            // Unlike the ODBC builder, this matches the whole DBMS name: "MSS" and "SQLSERVER"
            // both work, but "mssql2008" returns string.Empty.
            switch (DBMS.ToUpper())
            {
                case "MYSQL":
                case "MARIADB":
                case "MariaDB":
                    ls_connect =
                        "Data Source=" + ServerName + ";"
                        + "Port=" + ServerPort + ";"
                        + "User ID=" + Logid + ";"
                        + "Password=" + LogPass + ";"
                        + "Database=" + Database;
                    break;
                case "MSSQL":
                case "SQLSERVER":
                case "MSS":
                    ls_connect = "Provider=SQLOLEDB;Server=" + ServerName + ";uid=" + Logid + ";pwd=" + LogPass + ";database=" + Database;
                    break;
                case "SYBASE":
                case "ASE":
                case "SYC":
                    ls_connect = "Provider=Sybase.ASEOLEDBProvider;"
                    + "Data Source=" + ServerName + ";" + "Initial Catalog=" + Database + ";"
                    + "User ID=" + Logid + ";" + "Password=" + LogPass;
                    break;
                // Names ending in "1" select the alternate provider string, which uses the keys
                // "DataSource" and a lower-case "database".
                case "ASE1":
                case "SYBASE1":
                case "SYC1":
                    ls_connect = "Provider=Sybase ASE OLE DB Provider;"
                    + "DataSource=" + ServerName + ";" + "User ID=" + Logid + ";"
                    + "Password=" + LogPass + ";" + "database=" + Database;
                    break;
            }
            return ls_connect;
        }




        /// <summary>
        /// 删除非空目录
        /// </summary>
        /// <param name="ls_path">路径</param>
        public static bool DeleteDirectory(string ls_path)
        {
            // Works depth-first: subdirectories are cleared and removed before this directory's
            // files, because Directory.Delete without the recursive flag needs an empty directory.
            String[] directories = Directory.GetDirectories(ls_path);//获取当前目录中的子目录
            String[] files;
            foreach (String directory in directories)//递归删除子文件和文件夹
            {
                DeleteDirectory(directory);
            }
            files = Directory.GetFiles(ls_path);//获取目录中的文件
            foreach (String file in files)//逐个删除文件
            {
                File.Delete(file);
            }
            Directory.Delete(ls_path);//删除空目录
            // Any IO or access error throws out of the recursion, so a returned true means the
            // whole tree is gone.
            return true;
        }
        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static zgFile GetFileInfo(string FileName)
        {
            // The name fields are filled from the path text alone, so they are set even when the
            // file does not exist.
            zgFile o = new zgFile();
            o.Fullname = FileName;
            // path keeps a trailing backslash so a file name can be appended directly, as
            // GetUpdatePackage does with "Update\\".
            o.path = Path.GetDirectoryName(o.Fullname) + "\\";
            o.FileName = Path.GetFileName(FileName);
            o.extension = Path.GetExtension(FileName);
            o.WithoutExtension = Path.GetFileNameWithoutExtension(FileName);
            o.Name = o.WithoutExtension;
            if (File.Exists(FileName))
            {
                FileInfo fi = new FileInfo(FileName);
                o.CreateTime = fi.CreationTime;
                o.moditime = fi.LastWriteTime;
            }
            else
            {
                // A missing file gets the fixed date 1990-01-01 for both its creation and
                // modification times.
                o.CreateTime = DateTime.Parse("1990-01-01");
                o.moditime = DateTime.Parse("1990-01-01");
            }

            // Only lower-case ".exe", ".dll" or ".com" files that exist have their version read
            // from the version resource; anything else reports "0.0".
            if ((o.extension == ".exe" || o.extension == ".dll" || o.extension == ".com") && File.Exists(FileName))
            {
                FileVersionInfo file = FileVersionInfo.GetVersionInfo(FileName);
                o.Version = file.FileVersion;
            }
            else
            {
                o.Version = "0.0";
            }
            return o;
        }

        public static string GetRemoteVersion(string UpgradeServer, int ServerPort, string ProgramName)
        {
            return "0.00";

        }
        /// <summary>
        /// 检测是否需要更新
        /// </summary>
        /// <param name="UpgradeServer">升级服务器地址</param>
        /// <param name="ServerPort">端口</param>
        /// <param name="ExeFile">需要升级的应用</param>
        /// <returns>不需要升级，返回0；需要升级，返回1</returns>
        public static int CheckUpdate(string UpgradeServer, int ServerPort, string ExeFile)
        {
            // A missing executable is treated as needing no update.
            if (!File.Exists(ExeFile))
            {
                return 0;
            }
            zgFile o = GetFileInfo(ExeFile);
            string LocalVersion = o.Version;
            string RemoteVersion = GetRemoteVersion(UpgradeServer, ServerPort, o.Name);

            // string.Compare orders the two versions as culture-aware text, not as parsed numbers;
            // only a remote string that sorts after the local one returns 1.
            if (string.Compare(RemoteVersion, LocalVersion) > 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// 获取更新包
        /// </summary>
        /// <param name="UpgradeServer">服务器地址</param>
        /// <param name="ServerPort">端口</param>
        /// <param name="ProgramName">服务名称[直接写文件夹名称]</param>
        /// <param name="LocalVersion">当前版本</param>
        /// <param name="SaveFile">保存到哪里</param>
        /// <returns></returns>
        public static int GetUpdatePack(string UpgradeServer, int ServerPort, string ProgramName, string LocalVersion, string SaveFile)
        {
            zgFile o = GetFileInfo(ProgramName);

            return 1;

        }
        /// <summary>
        /// 检测升级: 需要升级时取得升级包，返回 false 让调用方退出；不需要升级返回 true
        /// </summary>
        public static bool AutoUpdate()
        {
            // Builds the running module's executable path the same way the INI path is built.
            string ls_exe = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".exe";
            // A 0 from CheckUpdate means no update is needed, and true lets the caller carry on.
            if (CheckUpdate(string.Empty, 0, ls_exe) == 0) return true;
            // When an update is due, a GetUpdatePackage result of 1 yields false, telling the
            // caller to exit; any other result yields true.
            return GetUpdatePackage() != 1;
        }

        /// <summary>
        /// 取得本程序的升级包，保存到程序目录的 Update 下
        /// </summary>
        public static int GetUpdatePackage()
        {
            zgFile o = GetFileInfo(NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".exe");
            // Passes the full exe path as ProgramName and names the package after the exe, with
            // ".zip", inside an Update folder next to it.
            return GetUpdatePack(string.Empty, 0, o.Fullname, o.Version, o.path + "Update\\" + o.Name + ".zip");
        }
        #region 本机物理地址
        /// <summary>
        /// 本机第一块在用网卡的 Mac 地址，格式同 GetMac(ip)
        /// </summary>
        public static string GetMac()
        {
            // Interfaces are walked in the order the system lists them, without checking their
            // operational status; loopback is skipped and the first one with a six-byte address
            // wins.
            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;
                byte[] MacAddr = ni.GetPhysicalAddress().GetAddressBytes();
                // BitConverter.ToString gives upper-case hex pairs joined by hyphens, such as
                // "00-1A-2B-3C-4D-5E"; interfaces with empty or other-length addresses are passed
                // over, and if none qualifies the result is string.Empty.
                if (MacAddr.Length == 6) return BitConverter.ToString(MacAddr, 0, 6);
            }
            return string.Empty;
        }

        /// <summary>
        /// 是否以管理员身份运行
        /// </summary>
        public static bool IsRunAsAdmin()
        {
            System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
            // Tests the current token for the built-in Administrators role; under UAC an
            // unelevated process reports false.
            return new System.Security.Principal.WindowsPrincipal(id).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// 获取 远程计算机的Mac地址
        /// as_ip:针对IP地址，获取Mac地址
        /// 返回 空串表示 获取Mac发生异常==>如目标IP不存在
        /// </summary>
        public static string GetMac(string ip)
        {
            try
            {
                if (ip == string.Empty)
                {
                    return string.Empty;
                }
                Byte[] MacAddr = new Byte[6];
                Int32 DestAddr = inet_addr(ip);
                Int32 TheLength = 6;
                // Host 0 lets Windows choose the source interface, and TheLength tells it the
                // buffer holds six bytes.
                Int32 ARP = SendARP(DestAddr, 0, MacAddr, ref TheLength);
                // Any non-zero code, such as no reply from the target, gives an empty string, and
                // exceptions are handled the same way.
                if (ARP != 0) return string.Empty;
                return BitConverter.ToString(MacAddr, 0, 6);
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// 动态密码加密算法
        /// </summary>
        /// <param name="ls_op_code">操作员ID</param>
        /// <param name="as_keyword">密码</param>
        /// <param name="ai_operation_type">-1加密，2解密文本</param>
        /// <returns></returns>
        public static string SetCryption(string ls_op_code, string as_keyword, int ai_operation_type)
        {
            int i = 0;
            int i_len = 0;
            string ls_newpass = string.Empty;
            long ll_pass = 0;
            Random rd = new Random();
            int ai_key1 = rd.Next(1, 32767);
            int ai_key2 = rd.Next(1, 32767);

            char ls_char1, ls_char2;
            byte[] ch;

            // Only types -1 and 2 do anything; any other type returns string.Empty.
            switch (ai_operation_type)
            {
                case -1:
                    // The loop runs to the longer of the two lengths, and positions past a
                    // string's end contribute (char)0.
                    i_len = as_keyword.Length > ls_op_code.Length ? as_keyword.Length : ls_op_code.Length;
                    i = 0;
                    while (i < i_len)
                    {
                        ls_char1 = i < as_keyword.Length ? as_keyword[i] : (char)0;
                        ls_char2 = i < ls_op_code.Length ? ls_op_code[i] : (char)0;
                        // Each position adds both character codes, weighted by 333 and 199 and by
                        // position i+1. For keyword "ab" and op code "x": 97·333 + 120·199 =
                        // 56181, then 98·333·2 = 65268, for a total of "121449".
                        ll_pass += ls_char1 * 333 * (i + 1) + ls_char2 * 199 * (i + 1);
                        i++;
                    }
                    ls_newpass = ll_pass.ToString();
                    break;
                case 2:
                    // Bytes come from Encoding.Default, the ANSI code page on .NET Framework, so
                    // one non-ASCII character may take two bytes.
                    ch = System.Text.Encoding.Default.GetBytes(as_keyword);
                    i_len = ch.Length;
                    i = 0;
                    while (i < i_len)
                    {
                        // Only bytes at even indexes are used, each becoming 255 − b + (i+1)/2 + 1
                        // with integer division; byte 65 gives char 191 at i = 0 and char 192 at i
                        // = 2.
                        ls_newpass = ls_newpass + (char)(255 - ch[i] + (i + 1) / 2 + 1);
                        i += 2;
                    }
                    break;
            }

            return ls_newpass;
        }

        /// <summary>
        /// 短信端口对应设备序列号
        /// </summary>
        /// <param name="as_source">ipc序列号</param>
        /// <returns></returns>
        public static string get_keyPress(string as_source)
        {
            string ls_newsrc = string.Empty;
            string vc_dest = string.Empty;
            string vc_sum1 = string.Empty;
            string vc_sum2 = string.Empty;
            string vc_check = string.Empty;

            int i = 0;
            int li_chr = 0;

            vc_sum1 = "";
            vc_sum2 = "";
            li_chr = 0;

            // Keeps only the digits, so "AB-1234-0" becomes "12340".
            for (i = 0; i < as_source.Length; i++)
            {
                vc_check = as_source.Substring(i, 1);
                if (!IsNumber(vc_check))
                {
                    continue;
                }
                else
                    ls_newsrc = ls_newsrc + vc_check;
            }

            as_source = ls_newsrc;
            // The last digit is set aside as a check digit; an input with no digits makes this
            // Substring throw.
            ls_newsrc = ls_newsrc.Substring(0, ls_newsrc.Length - 1);
            for (i = 0; i < ls_newsrc.Length; i++)
            {
                vc_check = ls_newsrc.Substring(i, 1);
                // li_chr sums the remaining digits for the check below.
                li_chr = li_chr + int.Parse(vc_check);
                // The 1st, 3rd, 5th… digits are appended to vc_sum1 in order, while the 2nd, 4th…
                // are prepended to vc_sum2, so those end up reversed.
                if ((i + 1) % 2 == 1)
                {
                    vc_sum1 = vc_sum1 + vc_check;
                }
                else
                {
                    vc_sum2 = vc_check + vc_sum2;
                }
            }
            vc_check = ls_newsrc.Substring(ls_newsrc.Length - 1);
            // The digit sum modulo 10 must equal the check digit, or the result is empty. For
            // "12340", 1+2+3+4 = 10 gives 0, which matches, so the result is "13" + "42" = "1342";
            // "12345" gives string.Empty.
            if (!((li_chr % 10) == int.Parse(as_source.Substring(as_source.Length - 1))))
            {
                ls_newsrc = string.Empty;
            }
            else
            {
                ls_newsrc = vc_sum1 + vc_sum2;
            }

            return ls_newsrc;
        }

        /// <summary>
        /// 查以统计定字符串在另一串中出现的个数
        /// </summary>
        /// <param name="as_str1">字符串1</param>
        /// <param name="as_str2">字符串2</param>
        /// <returns>返回值</returns>
        public static int gf_posdegree(string as_str1, string as_str2)
        {
            int li_len, li_ipos, li_posdegree;
            li_posdegree = 0;
            // An empty needle would be found at 0 forever without the cut ever advancing, so empty
            // input on either side returns 0.
            if (as_str1 == "" || as_str1 == string.Empty || as_str2 == "" || as_str2 == string.Empty)
            {
                return 0;
            }
            li_len = as_str2.Length;
            // Counting is non-overlapping because each match is cut off by its full length, so
            // "aaaa" contains "aa" twice; IndexOf here is culture-sensitive.
            li_ipos = as_str1.IndexOf(as_str2);
            while (li_ipos >= 0)
            {
                li_posdegree = li_posdegree + 1;
                // Keeps only the text after the current match before searching again.
                as_str1 = as_str1.Substring(li_ipos + li_len, as_str1.Length - li_ipos - li_len);
                li_ipos = as_str1.IndexOf(as_str2);
            }
            return li_posdegree;
        }

        /// <summary>
        /// 处理含有加工过滤条件的SQL (主要是针多union)
        /// </summary>
        /// <param name="as_sql">添加过滤哪的的查询存储语句</param>
        /// <param name="as_where">过滤条件</param>
        /// <param name="ai_part">第几部分添加过滤条件【0为每个查询语句都添加过滤，1为第一个查询语句添加过滤条件，2为第二个...，以此类推】</param>
        /// <returns>返回处理后的SQL</returns>
        public static string gf_add_where_union(string as_sql, string as_where, int ai_part)
        {
            string ls_tmp = string.Empty;
            string[] as_arr;
            string ls_union = "union all";
            int i;
            // The split on "union all" is case-sensitive; only when it finds nothing is plain
            // "union" tried, and ls_union records which keyword to put back.
            as_arr = as_sql.Split(new string[] { "union all" }, StringSplitOptions.None);
            if (as_arr.Length == 1)
            {
                ls_union = "union";
                as_arr = as_sql.Split(new string[] { "union" }, StringSplitOptions.None);
            }

            if (as_arr.Length > 1)
            {
                as_sql = "";
                for (i = 0; i < as_arr.Length; i++)
                {
                    // ai_part is 1-based: 0 filters every branch, and a number past the last
                    // branch filters none.
                    if (ai_part == 0 || ai_part == i + 1)
                    {
                        ls_tmp = gf_add_where(as_arr[i], as_where);
                    }
                    else
                    {
                        ls_tmp = as_arr[i];
                    }

                    if (i < as_arr.Length - 1)
                    {
                        // Branches are rejoined with the same keyword on its own line.
                        as_sql = as_sql + ls_tmp + "\r\n" + ls_union + "\r\n";
                    }
                    else
                    {
                        as_sql = as_sql + ls_tmp;
                    }
                }
            }
            else
            {
                // Without a union, the whole statement goes to gf_add_where.
                as_sql = gf_add_where(as_sql, as_where);
            }

            return as_sql;
        }

        /// <summary>
        /// 添加SQL的过滤条件
        /// </summary>
        /// <param name="as_sql">添加过滤哪的的查询存储语句</param>
        /// <param name="as_where">过滤条件</param>
        /// <returns>返回处理后的SQL</returns>
        public static string gf_add_where(string as_sql, string as_where)
        {
            int li_pos, li_pos1, li_pos2;
            string as_sqlnew = "";

            //关键字按小写查找, 语句与条件本身保持原样
            as_sql = as_sql.Trim();
            as_where = as_where.Trim();
            // An empty condition returns the trimmed SQL unchanged.
            if (as_where == "" || as_where == string.Empty)
            {
                return as_sql;
            }

            // Every "union", in any case, is rewritten in lower case on its own line so the
            // case-sensitive split in gf_add_where_union finds it. "UNION ALL" becomes "union"
            // followed by " ALL", and that leftover stays at the head of the next branch, so
            // rejoining puts it back after "union".
            as_sql = System.Text.RegularExpressions.Regex.Replace(as_sql, "union", "\r\nunion\r\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            li_pos = as_sql.ToLower().IndexOf("union");
            // Unions go to gf_add_where_union with part 0. The branches it passes back hold no
            // "union", so the mutual calls stop after one level.
            if (li_pos >= 0)
            {
                as_sql = gf_add_where_union(as_sql, as_where, 0);
                return as_sql;
            }

            as_where = as_where.Trim();
            // A condition shorter than three characters throws here; a leading "and" is dropped so
            // callers may pass "and x = 1".
            if (as_where.Substring(0, 3).ToLower() == "and")
            {
                as_where = as_where.Substring(3, as_where.Length - 3);
            }

            as_where = as_where.Trim();
            // A trailing "and" is dropped as well.
            if (as_where.Substring(as_where.Length - 3, 3).ToLower() == "and")
            {
                as_where = as_where.Substring(0, as_where.Length - 3);
            }

            // The parentheses keep an OR inside the condition from mixing with the existing
            // clauses.
            as_where = " ( " + as_where + " ) ";

            li_pos = as_sql.ToLower().IndexOf("where");
            while (li_pos >= 0)
            {
                // A "where" counts as the outer one only when the text from it to the end holds as
                // many ")" as "("; a where inside a subquery has more ")" after it.
                li_pos1 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                li_pos2 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");

                if (li_pos1 == li_pos2)
                {
                    // The new condition goes first and is joined to the old one with "and". For
                    // example, "select a from t where x=1" with "and b=2" gives "select a from t
                    // where  ( b=2 )  and  x=1".
                    as_sqlnew = as_sql.Substring(0, li_pos) + " where " + as_where + " and " + as_sql.Substring(li_pos + 5, as_sql.Length - li_pos - 5);
                    return as_sqlnew;
                }
                // Searching from li_pos+4 moves past the "where" just rejected.
                li_pos = as_sql.ToLower().IndexOf("where", li_pos + 4);
            }

            // With no outer where, a new one is placed before the first outer "group": "select a
            // from t group by a" becomes "select a from t  where  ( cond ) group by a".
            li_pos = as_sql.ToLower().IndexOf("group");
            while (li_pos >= 0)
            {
                li_pos1 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                li_pos2 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_pos1 == li_pos2)
                {
                    as_sqlnew = as_sql.Substring(0, li_pos) + " where " + as_where + as_sql.Substring(li_pos, as_sql.Length - li_pos);
                    return as_sqlnew;
                }
                li_pos = as_sql.ToLower().IndexOf("group", li_pos + 4);
            }
            // Extra spaces after "order" are removed one at a time until "order by" appears with a
            // single space and the search below can find it.
            li_pos = as_sql.ToLower().IndexOf("order  ");
            while (li_pos >= 0)
            {
                as_sql = as_sql.Remove(li_pos + 5, 1);
                li_pos = as_sql.ToLower().IndexOf("order  ");
            }

            // The same outer-level test places the where before "order by".
            li_pos = as_sql.ToLower().IndexOf("order by");
            while (li_pos >= 0)
            {
                li_pos1 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                li_pos2 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_pos1 == li_pos2)
                {
                    as_sqlnew = as_sql.Substring(0, li_pos) + " where " + as_where + as_sql.Substring(li_pos, as_sql.Length - li_pos);
                    return as_sqlnew;
                }
                li_pos = as_sql.ToLower().IndexOf("order by", li_pos + 4);
            }

            // A statement with none of these clauses gets the condition appended at the end.
            as_sqlnew = as_sql + " where " + as_where;
            return as_sqlnew;

        }

        /// <summary>
        /// 从SQL中提取表名称
        /// 仅取待过滤的主表
        /// </summary>
        /// <param name="as_sql">系统sql</param>
        /// <returns></returns>
        public static string gf_get_sqltable(string as_sql)
        {
            string ls_ret = string.Empty;
            // The SQL is lower-cased, so the returned name is lower-case too.
            as_sql = as_sql.ToLower();
            // Finds the first outer-level where, using the same parenthesis balance test as
            // gf_add_where; the text from it onward is dropped.
            int li_pos = as_sql.IndexOf("where");
            while (li_pos >= 0)
            {
                int li_pos1 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                int li_pos2 = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_pos1 == li_pos2)
                {
                    break;
                }
                li_pos = as_sql.IndexOf("where", li_pos + 4);
            }

            if (li_pos >= 0)
                as_sql = as_sql.Substring(0, li_pos);

            // The last "from" before the cut is taken; with none, the result is string.Empty.
            li_pos = as_sql.LastIndexOf("from");
            if (li_pos < 0) return ls_ret;
            as_sql = as_sql.Substring(li_pos + 4).Trim();
            string[] ls_arr, ls_arr1;

            // Only the first comma-separated table is kept, and its last space-separated word is
            // returned: "select * from t_bill where id=1" gives "t_bill", while "from orders o"
            // gives "o".
            ls_arr = as_sql.Split(new string[] { "," }, StringSplitOptions.None);
            if (ls_arr.Length > 0)
            {
                as_sql = ls_arr[0].Trim();
                ls_arr1 = as_sql.Split(' ');
                ls_ret = ls_arr1[ls_arr1.Length - 1];
            }
            return ls_ret;
        }

        /// <summary>
        /// 按文件自身的编码读取全部文本
        /// </summary>
        public static string ReadAllFormatText(string filename)
        {
            // Forwards to readFile.
            return readFile(filename);
        }

        /// <summary>
        /// 读使用gb2312编码的文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string readFile(string filename)
        {
            // When NoName.GetType(filename) returns Encoding.Default, the file is read in that
            // code page; otherwise ReadAllText detects a byte-order mark and falls back to UTF-8.
            if (NoName.GetType(filename) == Encoding.Default)
            {
                return System.IO.File.ReadAllText(filename, Encoding.Default);
            }
            else
                return System.IO.File.ReadAllText(filename);
        }


        /// <summary>
        /// 获取本机电脑名
        /// </summary>
        /// <returns></returns>
        public static string GetLocalComputerName()
        {
            // Returns the DNS host name of this machine, which GetLocalIPAddress then resolves.
            return System.Net.Dns.GetHostName();
        }


        /// <summary>
        /// 本机全部 IPv4 地址，格式为 ",ip1,ip2,"
        /// </summary>
        public static string GetLocalIPAddressList()
        {
            StringBuilder sb = new StringBuilder(",");
            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                    if (ua.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) sb.Append(ua.Address.ToString()).Append(",");
            return sb.ToString();
        }

        /// <summary>
        /// 目录下符合条件的文件，目录不存在时为空
        /// </summary>
        public static string[] GetDirectoryFileList(string as_path, string as_pattern, SearchOption as_option)
        {
            // A missing directory gives an empty array instead of DirectoryNotFoundException.
            if (!Directory.Exists(as_path)) return new string[0];
            return Directory.GetFiles(as_path, as_pattern, as_option);
        }

        /// <summary>
        /// 获取本机IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIPAddress()
        {
            string strComputerName = string.Empty;
            strComputerName = GetLocalComputerName();
            // The host name is resolved through DNS, so the result is whichever address DNS lists
            // first, IPv4 or IPv6.
            return GetIPAddressByName(strComputerName);

        }

        /// <summary>
        /// 通过名称获取IP地址
        /// </summary>
        /// <param name="ComputerName">计算名称</param>
        /// <returns></returns>
        public static string GetIPAddressByName(string ComputerName)
        {
            try
            {
                IPHostEntry myEntry = Dns.GetHostEntry(ComputerName);
                // A failed lookup or an empty AddressList throws, and both map to string.Empty.
                return myEntry.AddressList[0].ToString();
            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// 产生GUID
        /// </summary>
        /// <returns></returns>
        public static string GenerateGUID()
        {
            // Produces the upper-case 36-character form with hyphens, such as
            // "3F2504E0-4F89-11D3-9A0C-0305E82C3301".
            return Guid.NewGuid().ToString().ToUpper();
        }

        /// <summary>
        /// 写文件的最简单方法
        /// </summary>
        /// <param name="ls_FileName">文件名</param>
        /// <param name="ls_value">文本内容</param>
        /// <returns></returns>
        public static bool ue_WriteFile(string ls_FileName, string ls_value)
        {
            // Behaves exactly like ue_writeFile.
            return ue_writeFile(ls_FileName, ls_value);
        }

        /// <summary>
        /// 写文件的最简单方法
        /// </summary>
        /// <param name="ls_FileName">文件名</param>
        /// <param name="ls_value">文本内容</param>
        /// <returns></returns>
        public static bool ue_writeFile(string ls_FileName, string ls_value)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            bool ret = false;
            try
            {
                // Deleting first matters because FileMode.OpenOrCreate does not truncate; without
                // it, shorter text would leave the old file's tail behind.
                if (File.Exists(ls_FileName))
                    File.Delete(ls_FileName);
                fs = new FileStream(ls_FileName, FileMode.OpenOrCreate);
                // StreamWriter defaults to UTF-8 without a byte-order mark.
                sw = new StreamWriter(fs);
                sw.Write(ls_value);
                sw.Flush();
                ret = true;
            }
            catch
            {
                // Any IO or access failure, including a failed delete, gives false.
                ret = false;
            }
            finally
            {
                // Closing sw also closes fs, so the second Close has no further effect.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
            return ret;
        }
        /// <summary>
        /// 尾部增加记录
        /// </summary>
        /// <param name="ls_FileName"></param>
        public static bool AppendFile(string ls_FileName, string ls_value)
        {
            // A missing file is first created empty.
            if (!File.Exists(ls_FileName))
            {
                FileStream fs = null;
                fs = new FileStream(ls_FileName, FileMode.OpenOrCreate);
                fs.Close();
            }

            if (File.Exists(ls_FileName))
            {
                System.IO.StreamWriter srOutput = System.IO.File.AppendText(ls_FileName);
                // A line break is written before the value, so each record starts on its own line
                // and a new file begins with an empty line.
                srOutput.WriteLine();
                srOutput.Write(ls_value);
                srOutput.Close();
            }
            // Always returns true; IO errors propagate as exceptions.
            return true;
        }
        /// <summary>
        /// 获得13位条码(EAN-13)
        /// </summary>
        /// <param name="sCode">12位或8位的不带校验位的条码号</param>
        /// <returns>返回13位条码</returns>
        public static string GetBarcode(string sCode)
        {
            int Code_Length = 0;
            // Inputs of 7 or 8 characters are treated as an 8-digit code and 12 or 13 as a
            // 13-digit code. Any existing last digit is dropped and recomputed, and other lengths
            // give string.Empty.
            if ((sCode.Length == 7) || (sCode.Length == 8))
            {
                Code_Length = 7;
            }
            else if ((sCode.Length == 12) || (sCode.Length == 13))
            {
                Code_Length = 12;
            }
            else
            {
                return string.Empty;
            }
            // For example, "690123456789" yields check digit 2, giving "6901234567892".
            return sCode.Substring(0, Code_Length) + base_function.GetBarcodeFlag(sCode);

        }
        /// <summary>
        /// 获取一维码校验位，返回校验位，连接到条码后面就可以组成相应的编码
        /// </summary>
        /// <param name="sCode">12位或8位条码号</param>
        /// <returns>校验值</returns>
        public static string GetBarcodeFlag(string sCode)
        {
            // Defaults to the type string "ena13".
            return GetBarcodeFlag(sCode, "ena13");
        }

        /// <summary>
        /// 获取一维码校验位，返回校验位，连接到条码后面就可以组成相应的编码
        /// </summary>
        /// <param name="sCode">条码号</param>
        /// <param name="sCodeType">条码类型：ena13- ENA-13条码;itf14- ITF-14条码</param>
        /// <returns>校验位</returns>
        public static string GetBarcodeFlag(string sCode, string sCodeType)
        {
            int length = 0;
            string strpro = "";
            string strcode = "";
            int intevensum = 0;
            int intoddsum = 0;
            int inttotal = 0;
            int intlastnum = 0;
            // Any other type string leaves strpro empty, the total stays 0, and the result is "0".
            switch (sCodeType)
            {
                case "ena13":
                    length = 12;
                    // Codes shorter than 10 characters use their first 7 digits.
                    if (sCode.Length < 10) //对7位的商品编码 生成13位的条码进行处理

                        length = 7;
                    strpro = sCode.Substring(0, length);
                    break;
                case "itf14":
                    length = 13;
                    // itf14 takes the first 13 digits.
                    strpro = sCode.Substring(0, length);

                    break;
            }
            string strRev = "";
            // Reversing puts the rightmost digit at index 0, so weight 3 always falls on the digit
            // next to the check digit, whatever the length.
            for (int i = strpro.Length; i > 0; i--)
            {
                strRev += strpro.Substring(i - 1, 1);
            }
            strpro = strRev;
            for (int i = 0; i < strpro.Length; i++)
            {
                if (i % 2 == 0)
                    intevensum += Convert.ToInt32(strpro.Substring(i, 1));
                if (i % 2 == 1)
                    intoddsum += Convert.ToInt32(strpro.Substring(i, 1));
            }
            // Even indexes of the reversed string are weighted 3 and odd ones 1. For
            // "690123456789", reversed to "987654321096": (9+7+5+3+1+9)·3 = 102, plus 8+6+4+2+0+6
            // = 26, totals 128, so the check digit is 10 − 8 = 2.
            intevensum = intevensum * (3);
            inttotal = intevensum + intoddsum;
            intlastnum = (10 - inttotal % 10);
            // A total already divisible by 10 gives check digit 0, not 10.
            if (intlastnum == 10) intlastnum = 0;
            strcode = intlastnum.ToString();
            return strcode;
        }
        /// <summary>
        /// 获取国标13位条码的校验值
        /// </summary>
        /// <param name="s">条码12位前缀</param>
        /// <returns>校验值</returns>
        public static string GetBarcodeFlagGB(string s)
        {
            int szh = 0;
            int odd = 0;
            for (int i = 0; i < s.Length; i += 2)
            {
                // Weights run from the left: indexes 0, 2, … get 1 and indexes 1, 3, … get 3. This
                // matches GetBarcodeFlag for 12-digit input but not for 7-digit input, where
                // GetBarcodeFlag gives the first digit weight 3.
                szh += s[i] - '0';
            }
            for (int i = 1; i < s.Length; i += 2)
            {
                odd += s[i] - '0';
            }
            int sum = szh + odd * 3;
            sum %= 10;
            // For "690123456789": 26 + 34·3 = 128, which leaves 8, so the check digit is 2.
            return (sum == 0 ? 0 : (10 - sum)).ToString();

        }

        /// <summary>
        /// 把字符中的单引号转换成两个单引号，以方便写入数据库
        /// </summary>
        /// <param name="obj">需要写入数据库的字符串</param>
        /// <returns>转换后的字符</returns>
        public static string EscapeSqlQuote(object obj)
        {
            // Doubles every single quote, so "it's" becomes "it''s"; a null obj throws.
            return obj.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 枚举INI文件的所有段落
        /// </summary>
        /// <param name="Filename">INI文件名称</param>
        /// <returns></returns>
        public static List<string> ProFileSection(string Filename)
        {
            List<string> o = new List<string>();
            string as_item = string.Empty;
            string as_file = Filename;
            // Scans the file as plain text, line by line, instead of through the INI API.
            System.IO.StreamReader sr = new System.IO.StreamReader(as_file);
            while (!sr.EndOfStream)
            {
                as_item = sr.ReadLine().Trim();
                // Lines shorter than three characters, such as "[]", cannot hold a section name
                // and are skipped.
                if (as_item.Length < 3)
                    continue;
                // Only trimmed lines that start with "[" and end with "]" count. The brackets are
                // removed, and duplicates are kept in file order.
                if ((as_item.StartsWith("[")) && (as_item.EndsWith("]")))
                    o.Add(as_item.Substring(1, as_item.Length - 2));
            }
            sr.Close();
            return o;
        }

        #region   下载文件  
        /// <summary>  
        /// 下载文件  
        /// </summary>  
        /// <param name="URL">下载文件地址</param>  
        /// <param name="filename">存放本地路径(包括Attachment本地路径)</param>  
        /// <returns>返回true,表示下载成功</returns>  
        public static bool DownloadFile(string URL, string filename)
        {
            // Downloads without a progress bar.
            return DownloadFile(URL, filename
                , null);
        }

        /// <summary>  
        /// 下载文件  
        /// </summary>  
        /// <param name="URL">下载文件地址</param>  
        /// <param name="filename">存放本地路径(包括Attachment本地路径)</param>  
        /// <param name="prog">用来显示进度的ProgressBar控件 </param>  
        /// <returns>返回true,表示下载成功</returns>  
        public static bool DownloadFile(string URL, string filename, ProgressBar prog)
        {
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(URL);
                // GetResponse throws for non-success HTTP status codes, and the catch below
                // rethrows it.
                HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse();
                long length = httpRes.ContentLength;
                //服务器未给出长度(-1)时不显示进度
                if (length < 0) prog = null;
                if (prog != null)
                {
                    // Maximum is set to the byte count, so Value can track the bytes received.
                    prog.Maximum = (int)length;
                }
                Stream netStream = httpRes.GetResponseStream();
                // FileMode.Create overwrites an existing file.
                Stream fileStream = new FileStream(filename, FileMode.Create);

                long totalDownloadedByte = 0;
                byte[] by = new byte[1024];
                // Reads in 1 KB blocks until Read returns 0.
                int osize = netStream.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    // DoEvents lets the form repaint and handle input between blocks when this
                    // runs on the UI thread.
                    System.Windows.Forms.Application.DoEvents();

                    fileStream.Write(by, 0, osize);
                    if (prog != null)
                    {
                        prog.Value = (int)totalDownloadedByte;
                    }
                    osize = netStream.Read(by, 0, by.Length);
                }
                fileStream.Close();
                netStream.Close();
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the message, so the original
                // exception type and stack trace are lost to the caller.
                throw new System.Exception(e.Message);
            }
            // Reached only after the whole body is written, so every failure surfaces as an
            // exception and never as false.
            return true;
        }
        #endregion
        #region  实现方法

        /// <summary>
        /// 返回汉字字符的实际长度，汉字按两位计算</summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int GetChineseStringLength(string str)
        {
            int strlength = 0;
            char[] WordArray = str.ToCharArray();
            foreach (char Word in WordArray)
            {
                strlength++;
                // Any char above 127 counts as two, so "ab" plus one Chinese character gives 4.
                if (Word > 127) strlength++;    //如果是汉字则再加上一个
            }
            return strlength;                   //返回值
        }
        /// <summary>
        /// 按实际长度截取字符串，汉字按两位计算</summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string GetChineseSubstring(string str, int len)
        {

            System.Text.StringBuilder result = new System.Text.StringBuilder();
            int n = 0;
            char[] WordArray = str.ToCharArray();
            foreach (char Word in WordArray)
            {
                {
                    // A wide char that would overshoot len by one is not added, and the loop ends
                    // there; "a" followed by a wide char, with len 2, returns "a".
                    if (Word > 127)
                    {
                        if (len - n == 1)
                        {
                            break;
                        }
                        result.Append(Word);
                        n += 2;
                    }
                    else
                    {
                        result.Append(Word);
                        n += 1;
                    }
                    // Only an exact hit on len stops the loop, so a len of zero or less returns
                    // the whole string.
                    if (n == len)
                    {
                        break;
                    }

                }
            } return result.ToString();


        }
        #endregion

        /// <summary>
        /// 设置工具栏属性
        /// </summary>
        /// <param name="toolBar1"></param>
        /// <param name="MenuName"></param>
        /// <param name="as_Prop">visible enable text 三种</param>
        /// <param name="as_value">true false</param>
        public static bool ue_SetToolBarProp(ToolStrip toolBar1, string MenuName, string as_Prop, string as_value)
        {
            // Every item whose Name matches is changed, not just the first; if no name matches,
            // nothing changes and the result is true.
            for (int i = 0; i < toolBar1.Items.Count; i++)
            {
                if (toolBar1.Items[i].Name == MenuName)
                {
                    try
                    {
                        switch (as_Prop.ToLower())
                        {
                            case "visible":
                                {
                                    // Any text other than "true" (case-insensitive) hides the
                                    // item.
                                    toolBar1.Items[i].Visible = as_value.ToLower() == "true";
                                    break;
                                }
                            case "enabled":
                            case "enable":
                                {
                                    // Enabled and Text change only for items that are visible; a
                                    // hidden item keeps its old state.
                                    if (toolBar1.Items[i].Visible)
                                    {
                                        toolBar1.Items[i].Enabled = as_value.ToLower() == "true";
                                    }
                                }
                                break;
                            case "text":
                                {
                                    if (toolBar1.Items[i].Visible) toolBar1.Items[i].Text = as_value;
                                    break;
                                }
                        }
                    }
                    catch
                    {
                        // An exception while setting the property stops the loop and returns
                        // false.
                        return false;
                    }
                }
            }
            // Unknown property names fall through the switch, and the method still returns true.
            return true;
        }
    }
}
