/*
 * Holds the start and end dates as shared static state; both default to the day the class is first
 * used.
 */
using System;

namespace Jalmevik.Forest.Elritec
{
    /// <summary>
    /// Elritec 程序的全局设置: 数据检查的日期范围，由主程序设定
    /// </summary>
    public static class Program
    {
        public static DateTime ad_startdate = DateTime.Today;
        public static DateTime ad_enddate = DateTime.Today;
    }
}
