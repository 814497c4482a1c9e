/*
 * Mirrors the record layout that the scale driver expects, so field order and sizes must not
 * change. Sequential layout with ANSI strings puts Name in a 40-byte inline buffer and Code in a
 * 10-byte one, with 4-byte ints between and after them.
 */
using System.Runtime.InteropServices;

namespace Jalmevik.Forest.solriVia
{
    /// <summary>
    /// 容大秤的 PLU 记录(rtscaledrv.dll)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PLU
    {
        /// <summary>
        /// ByValTStr keeps room for the terminating null, so at most 39 characters of a name reach
        /// the driver and longer names are cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string Name;
        public int LFCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string Code;
        public int BarCode;
        public int UnitPrice;
        public int WeightUnit;
        public int Deptment;
        public int Tare;
        public int ShlefTime;
        public int PackageType;
        public int PackageWeight;
        public int Tolerance;
        public int Message1;
        public int Reserved;
        public int Reserved1;
        public int Message2;
        public int Reserved2;
        public int MultiLabel;
        public int Rebate;
        public int Account;
    }
}
