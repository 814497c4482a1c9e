using System;
using System.IO;

namespace g
{
    /// <summary>
    /// 异常记录: 追加到程序目录 logs 下当天的 error 文件
    /// </summary>
    public static class xerr
    {
        public static void save_exception(Exception ex)
        {
            string ls_dir = Jalmevik.NoName.ApplicationPath + "\\logs";
            Directory.CreateDirectory(ls_dir);
            File.AppendAllText(ls_dir + "\\error" + DateTime.Now.ToString("yyyyMMdd") + ".log",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex.Message + "\r\n" + ex.StackTrace + "\r\n");
        }
    }
}
