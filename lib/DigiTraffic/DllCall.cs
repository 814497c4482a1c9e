/*
 * Declares the P/Invoke entry points of a native scale library and the fixed-layout records they
 * exchange. Connect yields an integer handle that every other call takes. The Send calls pass a
 * filled record by reference, the Read calls fill one by record number, and the Del calls remove
 * records. Each record struct is packed byte by byte and holds fixed-size byte arrays, so
 * Initialize has to allocate those arrays before a record is marshalled.
 */
using System;
using System.Runtime.InteropServices;

namespace DigiTraffic
{
    /// <summary>
    /// DIGI 秤通讯库 SMScaleAPI.dll: Connect 返回的句柄大于 0 表示已连接
    /// </summary>
    public static class DllCall
    {
        /// <summary>
        /// All imports name the library through this one constant, so the file name changes in one
        /// place.
        /// </summary>
        private const string LibraryName = "SMScaleAPI.dll";

        /// <summary>
        /// Only Connect declares CharSet.Ansi, so the ip string is passed as a single-byte
        /// character string.
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int Connect(string ip, int port);
        [DllImport(LibraryName)]
        public static extern int Disconnect(int handle);
        [DllImport(LibraryName)]
        public static extern int SendLabelPLU(int handle, ref PluFIle plu);
        [DllImport(LibraryName)]
        public static extern int SendDepartment(int handle, ref DeptFile dept);
        [DllImport(LibraryName)]
        public static extern int SendMainGroup(int handle, ref MGFile mg);
        [DllImport(LibraryName)]
        public static extern int DelAllDepts(int handle);
        [DllImport(LibraryName)]
        public static extern int DelAllMGs(int handle);
        [DllImport(LibraryName)]
        public static extern int DelAllPlus(int handle);
        [DllImport(LibraryName)]
        public static extern int DelPSKFile(int handle);
        [DllImport(LibraryName)]
        public static extern int SyncDateTime(int handle);
        /// <summary>
        /// The Read calls take a record number and write into the caller's struct through ref;
        /// calling Initialize on it first gives the array fields their declared lengths.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern int ReadPLUTTLTrans(int handle, int recordNo, ref PLUTotalTranFile item);
        [DllImport(LibraryName)]
        public static extern int DelPLUTTLTrans(int handle, int recordNo);
        [DllImport(LibraryName)]
        public static extern int ReadReceiptDetail(int handle, int recordNo, ref ReceiptDetail item);
        [DllImport(LibraryName)]
        public static extern int DelReceiptDetailRD(int handle, int recordNo);
        [DllImport(LibraryName)]
        public static extern int ReadReceiptTotal(int handle, int recordNo, ref ReceiptTotal item);
        [DllImport(LibraryName)]
        public static extern int DelReceiptTotalRD(int handle, int recordNo);
        [DllImport(LibraryName)]
        public static extern int ReadStock(int handle, int recordNo, ref StockOperation item);
        [DllImport(LibraryName)]
        public static extern int DelStockRD(int handle, int recordNo);
        [DllImport(LibraryName)]
        public static extern int ReadScaleData(int handle, int recordNo, ref ScaleDataFile item);
    }

    /// <summary>
    /// 发送给一台秤的状态
    /// </summary>
    public class DigiPluData
    {
        public string ip = string.Empty;
        public string Errmsg = string.Empty;
        public bool IsCommpleted = false;
        public int li_index = 0;
    }

    /// <summary>
    /// Pack = 1 lays the fields out with no padding, so this record is a 4-byte int followed by 48
    /// inline bytes, 52 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TextField
    {
        public int TwsFontSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] TxtValue;

        /// <summary>
        /// Allocates exactly the 48 bytes that SizeConst declares; a default TextField has a null
        /// TxtValue.
        /// </summary>
        public void Initialize()
        {
            TxtValue = new byte[48];
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EANData
    {
        /// <summary>
        /// ItemCode takes 10 inline bytes, so EANData is 10 + 4 + 4 = 18 bytes under Pack = 1.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] ItemCode;
        public int BarCodeType;
        public int BarRightData;
    }

    /// <summary>
    /// Under Pack = 1 this record is seven ints (28 bytes), EAN_Data (18), three more ints (12) and
    /// three two-element TextField arrays (312), 370 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PluFIle
    {
        public int PLUNo;
        public int WeightUnit;
        public int UPriceOverride;
        public int UPrice;
        public int LabelFormat1;
        public int BarFormat;
        public int EANFlags;
        /// <summary>
        /// EAN_Data is embedded by value, so its 18 bytes sit inline between EANFlags and MG.
        /// </summary>
        public EANData EAN_Data;
        public int MG;
        public int SBDate;
        public int UBDate;
        /// <summary>
        /// Each of SPMessage, Ingredient and Commodity holds two TextField records inline, 104
        /// bytes per array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public TextField[] SPMessage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public TextField[] Ingredient;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public TextField[] Commodity;

        /// <summary>
        /// Allocates every nested array: the EAN item code and the six TextField buffers spread
        /// over the three arrays.
        /// </summary>
        public void Initialize()
        {
            EAN_Data.ItemCode = new byte[10];
            SPMessage = NewText(2);
            Ingredient = NewText(2);
            Commodity = NewText(2);
        }

        private static TextField[] NewText(int ai_count)
        {
            TextField[] ltf = new TextField[ai_count];
            // ltf[i].Initialize() runs on the array element itself, because indexing an array of
            // structs yields a variable rather than a copy, so each element keeps its new buffer.
            for (int i = 0; i < ai_count; i++) ltf[i].Initialize();
            return ltf;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeptFile
    {
        public int RecordNo;
        /// <summary>
        /// Name is a 24-byte inline buffer, which Initialize must allocate before the record is
        /// sent.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] Name;

        public void Initialize()
        {
            Name = new byte[24];
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MGFile
    {
        public int RecordNo;
        public int LnDeptNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] Name;

        public void Initialize()
        {
            Name = new byte[24];
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PLUTotalTranFile
    {
        /// <summary>
        /// Eleven 4-byte integers come before the item code and name buffers, giving 44 + 10 + 48 =
        /// 102 bytes.
        /// </summary>
        public int RecordNo, PLUNo, UPrice, Weight, QTY, TPrice, Date, Time, ScaleNo, BPrice, APrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] ItemCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] ItemName;

        public void Initialize()
        {
            ItemCode = new byte[10];
            ItemName = new byte[48];
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiptDetail
    {
        /// <summary>
        /// Ten 4-byte integers come before the code and name buffers, giving 40 + 10 + 48 = 98
        /// bytes.
        /// </summary>
        public int RecordNo, PluNo, Uprice, NPrice, Weight, QTY, SaleDate, SaleTime, ScalePtNo, ItemStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] ItemCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] ItemName;

        public void Initialize()
        {
            ItemCode = new byte[10];
            ItemName = new byte[48];
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiptTotal
    {
        public int RecordNo, PriceWTax, Weight, QTY;

        /// <summary>
        /// This record has no array fields, so there is nothing to allocate and the call does
        /// nothing.
        /// </summary>
        public void Initialize()
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StockOperation
    {
        public int RecordNo, Date, Time, ScaleNo, PluNo, WeightOrQTY, StockType, ItemType, Status;

        public void Initialize()
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ScaleDataFile
    {
        public int Number_Plu;

        public void Initialize()
        {
        }
    }
}
