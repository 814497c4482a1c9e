/*
 * Turns product rows into comma-separated PLU lines and sends a PLU file to network scales through
 * SyncSDK.dll. StartTraffic converts each scale's dotted IP into a 32-bit address with
 * MakeHostToDWord and queries the device with SDK_GetDevicesInfo. Only when that query returns
 * true does it start SDK_ExecTaskA, using the address the device reported, the fixed PLU.txt path
 * and OnProgressEvent as the callback. GetTrafficObject separately reads the shared ReTable list
 * and returns one line per product.
 */
using System;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;

using Jalmevik.Data;

namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// Talks to scales through SyncSDK.dll, using its device-info query and file task call.
    /// </summary>
    public class objtraffic_yjy : objtraffic
    {
        /// <summary>
        /// One library name is shared by both DllImport declarations below, so the two calls always
        /// bind to the same DLL.
        /// </summary>
        const string LibraryName = "SyncSDK.dll";
        /// <summary>
        /// StdCall must match the SDK's callback convention, or the stack is unbalanced when the
        /// DLL calls back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TASSDKOnProgressEvent(UInt32 nErrorCode, UInt32 Index, UInt32 Total, IntPtr lpUserData);

        /// <summary>
        /// The layout must match the SDK struct, including the fixed array sizes, or marshalling
        /// will misread the fields after them.
        /// </summary>
        public struct TASSDKDeviceInfo
        {
            public UInt32 Addr;
            public UInt32 Port;
            public UInt32 ProtocolType;
            /// <summary>
            /// DeviceNo is marshalled as exactly 16 bytes inline. A different size shifts every
            /// later field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] DeviceNo;
            public UInt32 Version;
            public byte LanguageID;
            public byte KeyID;
            public UInt16 PLUStorage;
            public UInt16 Note1Storage;
            public UInt16 Note2Storage;
            public UInt16 Note3Storage;
            public UInt16 Note4Storage;
            public byte BoardType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] PrintEnableDate;
            public double PrinterKm;
            public UInt32 PrinterPaperCount;
            /// <summary>
            /// The 192 reserved bytes keep the managed struct the same size as the native one.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
            public byte[] Reserve;
        }

        /// <summary>
        /// The bool result is the only success test StartTraffic uses before sending.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "SDK_GetDevicesInfo", CharSet = CharSet.Ansi)]
        public static extern bool SDK_GetDevicesInfo(UInt32 Addr, ref TASSDKDeviceInfo DeviceInfo);

        [DllImport(LibraryName)]
        public static extern IntPtr SDK_ExecTaskA(UInt32 Addr, UInt32 ProcType, UInt32 DataType, string FileName,
                                                        TASSDKOnProgressEvent OnProgress, System.Reflection.Pointer lpUserData);

        /// <summary>
        /// The callback body is empty, so progress and error codes reported by the SDK are ignored.
        /// </summary>
        public void OnProgressEvent(UInt32 nErrorCode, UInt32 Index, UInt32 Total, System.IntPtr lpUserData)
        {
        }

        /// <summary>
        /// 将形如 192.168.9.4 的 ip 字符串转换为 Integer 值
        /// </summary>
        /// <param name="sHost"></param>
        /// <returns></returns>
        public UInt32 MakeHostToDWord(string sHost)
        {
            Int32 i;
            String[] sSub;
            UInt32 iRet = 0;

            sSub = sHost.Split(new char[] { '.' });          //字符类数组转字符串数组
            // Anything other than four dot-separated parts returns 0, so "10.0.0" gives address 0.
            if (sSub.Length != 4) return iRet;
            for (i = 0; i < sSub.Length; i++)
            {
                // Convert.ToUInt32 throws on non-numeric or negative parts before this check can
                // reject them. Only values above 255 return 0.
                if (Convert.ToUInt32(sSub[i]) < 0 || Convert.ToUInt32(sSub[i]) > 255)
                    return iRet;
                iRet = iRet + (Convert.ToUInt32(sSub[i]) << ((3 - i) * 8));
            }
            return iRet;
        }

        public override object GetTrafficObject()
        {
            string ls_syspc = string.Empty;
            string ls_name = string.Empty;
            int li_syssort = 0;
            double lm_price = 0;
            double lm_specprice = 0;

            int li_pz = 0;
            int li_pno = 0;
            int li_bzq = 0;
            int li_tjq = 0;
            double lm_aprice = 0;
            int li_jjfs = 0;
            int li_dzbz = 0;
            int li_gjbz = 0;
            int li_bqh = 0;
            string ls_bcode = string.Empty;

            StringBuilder stb_new = new System.Text.StringBuilder();

            for (int i = 0; i < ReTable.Count; i++)
            {
                ls_name = ReTable[i].GetString("name");
                // Commas and line breaks are removed because the name is a field of one
                // comma-separated line.
                ls_name = ls_name.Replace("'", "#").Replace("'", "#").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace(",", "").Replace("\a", "").Replace("\b", "").Replace("\v", "");
                ls_bcode = ReTable[i].GetString("code");

                li_syssort = ReTable[i].GetInt32("sort");
                lm_price = ReTable[i].GetDouble(PriceColumn);
                lm_specprice = ReTable[i].GetDouble("spec_price");
                // Price 5.00 with special price 4.50 sends 4.50. A special price of 0 keeps 5.00.
                if (lm_specprice > 0 && lm_specprice < lm_price) lm_price = lm_specprice;
                li_pz = ReTable[i].GetInt32("pz");
                li_pno = ReTable[i].GetInt32("plu");
                // By product code, code "12345" pads to "0012345" and gives "012345". Otherwise
                // code "2301" with PLU 42 gives "100042". An empty code makes Substring throw.
                ls_bcode = hjtm_fs == "商品编号" ? ls_bcode.PadLeft(7, '0').Substring(1, 6) : ls_bcode.Substring(ls_bcode.Length - 1) + li_pno.ToString().PadLeft(5, '0');
                li_bzq = ReTable[i].GetInt32("bzq");
                li_tjq = ReTable[i].GetInt32("tjq");
                lm_aprice = ReTable[i].GetDouble("gdzl");
                li_jjfs = ReTable[i].GetInt32("jjfs");
                li_gjbz = ReTable[i].GetInt32("gjbz");
                li_dzbz = ReTable[i].GetInt32("dzbz");
                li_bqh = ReTable[i].GetInt32("bqh");

                ls_syspc = li_pno.ToString() + ",";		//plu
                ls_syspc = ls_syspc + ls_bcode + ",";		//商品代码
                // The Key number is taken from the sort column.
                ls_syspc = ls_syspc + li_syssort.ToString() + ",";		//Key号
                ls_syspc = ls_syspc + lm_price.ToString("0.00") + ",";	//单价
                ls_syspc = ls_syspc + li_pz.ToString() + ",";
                // The PLU number is written a second time as the 货位码 field.
                ls_syspc = ls_syspc + li_pno.ToString() + ",";	//货位码
                // A label number of 0 or less leaves this field empty.
                ls_syspc = ls_syspc + (li_bqh > 0 ? li_bqh.ToString() : string.Empty) + ",";	//标签号
                ls_syspc = ls_syspc + li_bzq.ToString() + ",";	//保质期
                ls_syspc = ls_syspc + li_tjq.ToString() + ",";		//退价期
                ls_syspc = ls_syspc + lm_aprice.ToString("0.00") + ",";	//加工单耗重量
                ls_syspc = ls_syspc + li_jjfs.ToString() + ",";	//计价方式
                ls_syspc = ls_syspc + li_gjbz.ToString() + ",";
                ls_syspc = ls_syspc + li_dzbz.ToString() + ",";	//对重标志
                ls_syspc = ls_syspc + ls_name + ",";
                // Every line ends with a comma after the name, then CRLF.
                ls_syspc += "\r\n";
                stb_new.Append(ls_syspc);
            }
            return stb_new.ToString();
        }

        /// <summary>
        /// Each configured scale is asked about at its own address and sent PLU.txt.
        /// </summary>
        public override void StartTraffic()
        {
            UInt32 lAddr, lTransType;
            UInt32 lProType = 0;
            UInt32 iport = 0;
            string ip = string.Empty;
            // Both the process type and the data type passed to SDK_ExecTaskA are 0.
            lTransType = iport;

            // Every scale is sent the same PLU.txt from the application folder.
            string PluFile = NoName.ApplicationPath + "\\PLU.txt";

            foreach (str_scale scale in scales)
            {
                ip = scale.ipaddress;
                // An address with the wrong number of parts, or a part above 255, becomes 0, and a
                // non-numeric part throws.
                lAddr = MakeHostToDWord(ip);
                TASSDKDeviceInfo DeviceInfo = new TASSDKDeviceInfo();
                // A scale whose info query fails is skipped, and its Result is left untouched.
                if (SDK_GetDevicesInfo(lAddr, ref DeviceInfo))
                {
                    // The returned handle is not read, so the outcome of the send is not recorded.
                    TASSDKOnProgressEvent OnProgress = new TASSDKOnProgressEvent(OnProgressEvent);
                    // The delegate is held only in a local variable for the length of this call.
                    IntPtr retcode = SDK_ExecTaskA(DeviceInfo.Addr, lProType, lTransType, PluFile, OnProgress, null);
                }
            }
        }
    }
}
